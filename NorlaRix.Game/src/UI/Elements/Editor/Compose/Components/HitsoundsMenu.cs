/*
 * An editor panel that lists the hitsound samples a beatmap set provides, grouped by number, and
 * plays each one on click. A collapsed title button sits above the component. Clicking it calls
 * Show, which fades the panel in and lifts the whole component; the chevron close button calls
 * Hide to reverse that. ReloadHitSounds rebuilds the scrollable list: a reference row of built-in
 * game samples, then group 0, then groups 1, 2 and so on for as long as the set folder holds a
 * matching file. Each cell picks its sample by falling back from the group file to the set-wide
 * file to the built-in sample, and colours its background to show which source was used.
 */
#pragma warning disable
using System;
using System.IO;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.IO.Stores;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public partial class HitsoundsMenu : Container
{
    /// <summary>
    /// Collapsed tab shown while the panel is hidden; Show fades it out and Hide fades it back in.
    /// </summary>
    public FlexContainer Button { get; private set; } = null!;
    public Container MainContainer { get; private set; } = null!;
    /// <summary>
    /// ReloadHitSounds clears and refills this flow, so it must be assigned before the first reload
    /// runs.
    /// </summary>
    public FillFlowContainer MainFlowContainer { get; set; } = null!;

    /// <summary>
    /// Raised by the reload button before the rows are rebuilt, so subscribers act before the new
    /// list is built.
    /// </summary>
    public event Action? ReloadHitsoundTrigger;

    /// <summary>
    /// Only its Set.SetPath is read here, as the folder searched for custom hitsound files.
    /// </summary>
    private readonly Beatmap _workingBeatmap;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    [Resolved]
    private NativeStorage Storage { get; set; } = null!;

    public HitsoundsMenu(Beatmap workingBeatmap)
    {
        _workingBeatmap = workingBeatmap;
    }

    /// <summary>
    /// Runs after the [Resolved] audio and storage properties are injected, which matters because
    /// GenerateMainContainer builds the sample rows straight away.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        Width = 400;
        AddInternal(Button = GenerateButton());
        AddInternal(MainContainer = GenerateMainContainer());
    }

    private Container GenerateMainContainer()
    {
        // Starts fully transparent and stays so until Show fades it in.
        Container container = new()
        {
            Width = 400,
            Height = 600,
            Alpha = 0,
            Masking = true,
            CornerRadius = 10,
            X = -25,
            EdgeEffect = new EdgeEffectParameters
            {
                Colour = Colour4.Black.Opacity(0.3f),
                Radius = 20,
                Type = EdgeEffectType.Shadow
            },
            Child = new BlockingBox
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Depth = 1
            },
        };

        container.Add(new SpriteIcon { Icon = FontAwesome.Solid.Music, Size = new Vector2(30), X = 10, Y = 10 });
        container.Add(new SpriteText { Text = EditorStrings.HitSounds, Font = new FontUsage(size: 30, family: GameFonts.Varela), X = 50, Y = 12.5f });
        container.Add(new Box { RelativeSizeAxes = Axes.X, Colour = GameColors.Tertiary, Height = 2, Y = 50 });

        FlexContainer closeButton = new()
        {
            Height = 40,
            Width = 60,
            Masking = true,
            CornerRadius = 10,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 5,
        };

        Box bgBox = new()
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.1f,
            Depth = 1,
        };

        closeButton.Add(new SpriteIcon
        {
            Icon = FontAwesome.Solid.ChevronDown,
            Size = new Vector2(30),
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
        });

        closeButton.Add(bgBox);
        container.Add(closeButton);

        // Hover raises the button tint from 0.1 to 0.2 opacity, and losing hover drops it back.
        closeButton.OnHoverEvent += _ => bgBox.FadeTo(0.2f, 100);
        closeButton.OnHoverLostEvent += _ => bgBox.FadeTo(0.1f, 100);

        closeButton.OnClickEvent += _ => Hide();

        // The section starts at Y 52, just under the 2-high divider at Y 50, and is 500 tall. That
        // leaves 600 - 552 = 48 units at the bottom for the 40-high reload button, which sits 4
        // units above the panel's lower edge.
        ScrollableSection section = new(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.X,
            Height = 500,
            Y = 52,
        };

        FillFlowContainer mainContainer = new()
        {
            Direction = FillDirection.Vertical,
            AutoSizeAxes = Axes.Y,
            Width = 380,
            Spacing = new Vector2(0, 10),
            Margin = new MarginPadding(10)
        };

        MainFlowContainer = mainContainer;
        section.Child = mainContainer;

        container.Add(section);
        // Must come after MainFlowContainer is assigned above, because the reload writes into it.
        ReloadHitSounds();

        container.Add(new UISmallButton(
            EditorStrings.ReloadHitSounds,
            new Vector2(0, -4),
            new Vector2(350, 40),
            GameColors.Tertiary,
            TriggerHitsoundReload,
            Anchor.BottomCentre,
            Anchor.BottomCentre));

        return container;
    }

    /// <summary>
    /// Callback for the reload button: it notifies listeners first, then rescans the set folder.
    /// </summary>
    void TriggerHitsoundReload()
    {
        ReloadHitsoundTrigger?.Invoke();
        ReloadHitSounds();
    }

    public void ReloadHitSounds()
    {
        // Discards the previous rows so that groups whose files were removed disappear.
        MainFlowContainer.Clear();
        // The reference row passes group -1, but the group number is never read when useRef is
        // true.
        MainFlowContainer.Add(GetHitsoundLine("REF", true, -1));
        MainFlowContainer.Add(new Box { Height = 2, Width = 380 });
        MainFlowContainer.Add(GetHitsoundLine("#0", false, 0));

        // The scan stops at the first missing group number. With files for groups 1 and 3 but none
        // for 2, only rows #0 and #1 appear.
        int group = 1;

        while (DoesGroupExists(group))
        {
            MainFlowContainer.Add(GetHitsoundLine($"#{group}", false, group));
            group++;
        }

        // After the loop, group holds the first missing number, so the hint names the files that
        // would add the next group. If groups 1 and 2 exist, it lists one "<name>-3.wav" line per
        // hitsound type.
        MainFlowContainer.Add(new TextFlowContainer(s => s.Font = new FontUsage(size: 20, family: GameFonts.Varela))
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Alpha = 0.5f,
            Width = 380,
            AutoSizeAxes = Axes.Y,
            Text = EditorStrings.AddAnyHitsoundOfGroup.ToString() + "\n\n" + string.Join("\n", Enum.GetValues<NoteHitSound>().Select(s => $"{s.GetFileName()}-{group}.wav")),
            TextAnchor = Anchor.TopCentre,
        });
    }

    /// <summary>
    /// Builds one row: a label, a divider, and one 64-wide cell per NoteHitSound value. Cells start
    /// at x 80 and step 74 apart, which is 64 plus a 10-unit gap.
    /// </summary>
    Container GetHitsoundLine(LocalisableString label, bool useRef, int group)
    {
        Container container = new()
        {
            Width = 380,
            Height = 70,
        };

        container.Add(new SpriteText
        {
            Text = label,
            Font = new FontUsage(size: 40, family: GameFonts.Varela),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            X = 32
        });

        container.Add(new Box
        {
            Height = 64,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            X = 70,
            Width = 2
        });

        float x = 80;

        foreach (NoteHitSound sound in Enum.GetValues<NoteHitSound>())
        {
            Box bg = new()
            {
                RelativeSizeAxes = Axes.Both,
                Alpha = 0.1f,
            };

            FlexContainer soundContainer = new()
            {
                Size = new Vector2(64),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = x,
                Child = bg,
                Masking = true,
                CornerRadius = 10,
            };

            soundContainer.Add(new SpriteIcon
            {
                Icon = sound.GetIcon(),
                Size = new Vector2(40),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
            });

            string fileName = sound.GetFileName();

            Sample hitsound;

            // A new store rooted at the set folder is made for every cell; only the two
            // beatmap-file branches below use it.
            StorageBackedResourceStore beatmapStore = new(Storage.GetStorageForDirectory(Path.Combine(_workingBeatmap.Set.SetPath)));

            // Order of precedence: reference row, then the group-specific file, then the set-wide
            // file, then the built-in sample.
            if (useRef)
            {
                hitsound = AudioManager.GetSampleStore().Get(fileName + ".wav");
                soundContainer.TooltipText = EditorStrings.GameHitsoundNotice;
                soundContainer.TooltipDesc = EditorStrings.HitsoundNamingTutorial($"{fileName}-[x].wav");
                bg.Colour = GameColors.Primary;
            }
            else if (File.Exists(Path.Combine(_workingBeatmap.Set.SetPath, $"{fileName}-{group}.wav")))
            {
                // A group file such as "<name>-2.wav" takes priority over the set-wide file and is
                // marked with the tertiary colour.
                hitsound = AudioManager.GetSampleStore(beatmapStore).Get(Path.Combine(_workingBeatmap.Set.SetPath, $"{fileName}-{group}.wav"));
                soundContainer.TooltipText = EditorStrings.GroupHitsoundNotice;
                soundContainer.TooltipDesc = $"{fileName}-{group}.wav";
                bg.Colour = GameColors.Tertiary;
            }
            else if (File.Exists(Path.Combine(_workingBeatmap.Set.SetPath, fileName + ".wav")))
            {
                // A set-wide file with no group suffix serves every group that lacks its own file,
                // and is marked with the secondary colour.
                hitsound = AudioManager.GetSampleStore(beatmapStore).Get(Path.Combine(_workingBeatmap.Set.SetPath, fileName + ".wav"));
                soundContainer.TooltipText = EditorStrings.GlobalHitsoundNotice;
                soundContainer.TooltipDesc = $"{fileName}.wav";
                bg.Colour = GameColors.Secondary;
            }
            else
            {
                // With no file in the set, the built-in sample is used; unlike the reference row,
                // no naming hint is given in the tooltip.
                hitsound = AudioManager.GetSampleStore().Get(fileName + ".wav");
                soundContainer.TooltipText = EditorStrings.GameHitsoundNotice;
                bg.Colour = GameColors.Primary;
            }

            soundContainer.OnHoverEvent += _ => bg.FadeTo(0.2f, 100);
            soundContainer.OnHoverLostEvent += _ => bg.FadeTo(0.1f, 100);

            soundContainer.OnClickEvent += _ =>
            {
                // Finishes any hover fade still running, so the click flash starts cleanly at full
                // opacity and then settles back to the hover level of 0.2.
                bg.FinishTransforms();
                bg.Alpha = 1;
                bg.FadeTo(0.2f, 300);

                // Each cell captures its own hitsound from this loop pass, so a click plays the
                // sample that was resolved for that cell.
                hitsound.Play();
            };

            container.Add(soundContainer);
            x += 74;
        }

        return container;
    }

    /// <summary>
    /// A group counts as present if at least one hitsound type has a
    /// "&lt;name&gt;-&lt;group&gt;.wav" file; set-wide files do not count.
    /// </summary>
    bool DoesGroupExists(int group)
    {
        return Enum.GetValues<NoteHitSound>().Any(noteHitSound => HitSoundExists(noteHitSound, group));
    }

    bool HitSoundExists(NoteHitSound sound, int group)
    {
        return File.Exists(Path.Combine(_workingBeatmap.Set.SetPath, $"{sound.GetFileName()}-{group}.wav"));
    }

    /// <summary>
    /// With a TopRight anchor, a BottomRight origin and Y -25, the tab sits 25 units above the
    /// component's top edge rather than inside it.
    /// </summary>
    FlexContainer GenerateButton()
    {
        FlexContainer container = new()
        {
            AutoSizeAxes = Axes.X,
            Height = 50,
            Masking = true,
            CornerRadius = 10,
            Anchor = Anchor.TopRight,
            Origin = Anchor.BottomRight,
            X = -25,
            Y = -25,
        };

        FillFlowContainer titleFlowContainer = new()
        {
            AutoSizeAxes = Axes.X,
            Height = 30,
            Direction = FillDirection.Horizontal,
            Margin = new MarginPadding { Horizontal = 10, Vertical = 10 },
            Spacing = new Vector2(10, 0),
        };

        titleFlowContainer.Add(new SpriteText
        {
            Text = EditorStrings.HitSounds,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Font = new FontUsage(family: GameFonts.Varela, size: 30),
        });

        titleFlowContainer.Add(new Box
        {
            Size = new Vector2(2, 30),
            Origin = Anchor.CentreLeft,
            Anchor = Anchor.CentreLeft,
            Alpha = 0.7f,
        });

        titleFlowContainer.Add(new SpriteIcon
        {
            Size = new Vector2(30),
            Icon = FontAwesome.Solid.Music,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Tertiary
        });

        container.Add(titleFlowContainer);

        // Depth 1 keeps the background behind the title flow, which was added earlier.
        Box background = new()
        {
            Depth = 1,
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
        };

        container.Add(background);

        container.OnHoverEvent += _ => background.FadeColour(GameColors.Foreground4, 100);
        container.OnHoverLostEvent += _ => background.FadeColour(GameColors.Background, 100);

        container.OnClickEvent += _ => Show();

        return container;
    }

    /// <summary>
    /// Lifting the component by 625 places the 600-tall panel from -625 to -25 relative to its
    /// resting position. Its bottom edge therefore lands where the tab's bottom edge was.
    /// </summary>
    public override void Show()
    {
        MainContainer.FadeIn(200);
        Button.FadeOut(200);

        this.MoveToY(-625, 200, Easing.Out);
    }

    /// <summary>
    /// Moving back to Y 0 restores the resting position, where only the tab above the top edge
    /// shows.
    /// </summary>
    public override void Hide()
    {
        MainContainer.FadeOut(200);
        Button.FadeIn(200);

        this.MoveToY(0, 200, Easing.Out);
    }
}
