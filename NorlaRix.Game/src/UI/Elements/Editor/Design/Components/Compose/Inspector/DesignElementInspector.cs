/*
 * Builds an editor side panel that shows and edits the properties of the selected design element.
 * Select stores the drawable, clears the panel and rebuilds it through Load; with nothing
 * selected, only a heading and a hint are shown. For non-scenery elements, PopulateSetup adds name
 * and draw-depth fields, plus either a texture picker or a text field, and these write straight
 * into the element model. A CurrentStateManager is added below them for keyframe state. Edits
 * raise OnChangeTrigger, depth edits reorder the drawable in its parent and raise
 * InvalidateDrawOrder, and keyframe invalidations from the state manager are re-raised as
 * InvalidateKeyframes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.Editor.Compose.Components;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector;

public partial class DesignElementInspector : Container
{
    /// <summary>
    /// Re-raised from the CurrentStateManager built in Load, so listeners subscribe once to the
    /// inspector rather than to each new manager.
    /// </summary>
    public event Action? InvalidateKeyframes;
    public event Action? InvalidateDrawOrder;
    public event Action? OnChangeTrigger;

    /// <summary>
    /// Derived from the selected drawable, so it is null whenever nothing is selected.
    /// </summary>
    private DesignableElement? DesignableElement => DesignableDrawable?.Element;

    private DesignableDrawable? DesignableDrawable { get; set; }

    private ScrollableSection? Section { get; set; }

    private CurrentStateManager? CurrentStateManager { get; set; }

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    /// <summary>
    /// The framework first runs Load at load time through BackgroundDependencyLoader; Select runs
    /// it again after clearing, so every selection rebuilds the whole panel from scratch.
    /// </summary>
    public void Select(DesignableDrawable drawable)
    {
        DesignableDrawable = drawable;
        base.Clear();
        Load();
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new SpriteText
        {
            Text = "Inspector",
            Font = new FontUsage("Varela", 30),
            X = -10,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight
        });

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 1,
            Width = 0.99f,
            Y = 35,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre
        });
        // With no selection this returns early, and Section and CurrentStateManager keep whatever
        // a previous build assigned; RefreshKeyframes checks the element for null so it never
        // reaches that stale manager.
        if (DesignableDrawable == null || DesignableElement == null)
        {
            AddInternal(new TextFlowContainer(s => { s.Font = new FontUsage("Varela", 30); })
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AutoSizeAxes = Axes.Y,
                Alpha = 0.4f,
                TextAnchor = Anchor.Centre,
                RelativeSizeAxes = Axes.X,
                Width = 0.8f,
                Text = EditorStrings.DesignCreateObject
            });
            return;
        }

        Section = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre
        };

        // Recomputed every frame so the scroll area fills the space under the 35px heading and its
        // rule; for example, a DrawHeight of 600 gives a section height of 560.
        Section.OnUpdate += _ => { Section.Height = DrawHeight - 40; };

        FillFlowContainer setupElements = new FillFlowContainer
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Direction = FillDirection.Vertical,
            Padding = new MarginPadding(10),
            Spacing = new Vector2(0, 5)
        };

        // Assigned inside the object initializer below so PopulateSetup can fill the inner flow
        // after the tree is built.
        FillFlowContainer setupContent;

        Container setupContainer = new Container
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new SpriteText
                {
                    Text = $"{DesignableElement.Type} Setup",
                    Font = new FontUsage("Varela", 25),
                    Anchor = Anchor.TopRight,
                    Origin = Anchor.TopRight,
                    Colour = GameColors.Secondary
                },
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Y = 30,
                    Anchor = Anchor.TopLeft,
                    Origin = Anchor.TopLeft,
                    Colour = GameColors.Secondary
                },
                new Container
                {
                    Y = 31,
                    AutoSizeAxes = Axes.Y,
                    RelativeSizeAxes = Axes.X,
                    Children =
                    [
                        new Box
                        {
                            // Depth 1 draws this background behind the setup fields, which use the
                            // default depth of 0.
                            RelativeSizeAxes = Axes.Both,
                            Colour = GameColors.Background,
                            Depth = 1,
                        },
                        setupContent = new FillFlowContainer
                        {
                            AutoSizeAxes = Axes.Y,
                            RelativeSizeAxes = Axes.X,
                            Direction = FillDirection.Vertical,
                            Spacing = new Vector2(0, 5),
                            Padding = new MarginPadding(10),
                        }
                    ]
                }
            ]
        };

        // Scenery elements get no setup block, so for them the section holds only the state
        // manager.
        if (DesignableElement is not SceneryDesignElement)
        {
            setupElements.Add(setupContainer);

            PopulateSetup(setupContent);
        }

        Section.Add(setupElements);

        // A new manager is created per selection, and its events are forwarded to this panel's
        // events.
        CurrentStateManager = new CurrentStateManager(DesignableDrawable);

        setupElements.Add(CurrentStateManager);
        CurrentStateManager.InvalidateKeyFrames += () => { InvalidateKeyframes?.Invoke(); };
        CurrentStateManager.OnChangeTriggered += () => { OnChangeTrigger?.Invoke(); };


        AddInternal(Section);
    }

    /// <summary>
    /// Receives the inner content flow from Load, despite the parameter name. The element is
    /// non-null here because Load returns early otherwise.
    /// </summary>
    private void PopulateSetup(FillFlowContainer setupElements)
    {
        NorlaRixTextBox nameBox = new NorlaRixTextBox
        {
            PlaceholderText = "Name",
            Text = DesignableElement!.Name ?? string.Empty,
            RelativeSizeAxes = Axes.X,
            Width = 0.5f,
            CommitOnFocusLost = true
        };

        nameBox.OnCommit += (sender, newText) =>
        {
            // newText is false when a commit brings no text change, so nothing is recorded.
            if (!newText) return;

            OnChangeTrigger?.Invoke();

            // Blank or whitespace-only input clears the name to null instead of storing an empty
            // string.
            if (string.IsNullOrWhiteSpace(sender.Text))
            {
                DesignableElement.Name = null;
                return;
            }

            DesignableElement.Name = sender.Text;
        };

        setupElements.Add(GetPairFor(nameBox, "Name"));
        setupElements.Add(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 1,
            Alpha = 0.3f
        });


        // Uses the invariant culture both here and when parsing, so the displayed value reads back
        // the same on any system locale.
        NorlaRixTextBox drawableDepth = new NorlaRixTextBox
        {
            PlaceholderText = "Depth",
            Text = DesignableElement.DrawDepth.ToString(CultureInfo.InvariantCulture),
            RelativeSizeAxes = Axes.X,
            Width = 0.5f,
            CommitOnFocusLost = true
        };

        drawableDepth.OnCommit += (sender, newText) =>
        {
            if (!newText) return;

            // The change is signalled before the input is checked, so it is raised even when
            // parsing fails.
            OnChangeTrigger?.Invoke();

            if (float.TryParse(sender.Text, CultureInfo.InvariantCulture, out float newDepth))
            {
                DesignableElement.DrawDepth = newDepth;

                // The reorder is deferred with Schedule. Only the two parent types below can
                // reorder; for any other parent an alert is shown and InvalidateDrawOrder is not
                // raised.
                Schedule(() =>
                {
                    if (DesignableDrawable!.Parent is Container<DesignableDrawable> designableDrawable)
                    {
                        designableDrawable.ChangeChildDepth(DesignableDrawable, DesignableElement.DrawDepth);
                    }
                    else if (DesignableDrawable.Parent is DesignableContainerDrawable designable)
                    {
                        designable.ChangeChildDepth(DesignableDrawable, DesignableElement.DrawDepth);
                    }
                    else
                    {
                        Overlays.ShowAlert("Invalid Parent, please contacts the dev", 5000, NotificationType.Error);
                        sender.Text = DesignableElement.DrawDepth.ToString(CultureInfo.InvariantCulture);
                        return;
                    }

                    InvalidateDrawOrder?.Invoke();
                });

                return;
            }

            // Reached when parsing fails, for example for "abc": the model is unchanged and the
            // box shows the stored depth again.
            Overlays.ShowAlert("Invalid Depth", 3000, NotificationType.Error);

            sender.Text = DesignableElement.DrawDepth.ToString(CultureInfo.InvariantCulture);
        };

        setupElements.Add(GetPairFor(drawableDepth, "Draw Depth"));

        if (DesignableElement is DesignableSprite sprite)
        {
            setupElements.Add(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 1,
                Alpha = 0.3f
            });


            // A half-width strip holds the path right-aligned. The gradient box, drawn in front at
            // depth -1, fades from the background colour to transparent, so a long path that
            // overflows to the left fades out.
            Container bar = new Container
            {
                RelativeSizeAxes = Axes.Both,
                Width = 0.5f,
                Child = new Box
                {
                    Colour = ColourInfo.GradientHorizontal(GameColors.Background, GameColors.Background.Opacity(0))
                    , Width = 50, RelativeSizeAxes = Axes.Y, Depth = -1,
                }
            };

            SpriteText textureName = new SpriteText
            {
                Text = string.IsNullOrWhiteSpace(sprite.SpritePath) ? "No Texture" : sprite.SpritePath,
                Font = new FontUsage("Varela", 20),
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight
            };

            bar.Add(textureName);

            // Checks the path relative to the current set's design folder. An empty or null path
            // resolves to the folder itself, which is not a file, so the label turns red.
            if (!File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, DesignMenu.DESIGN_FOLDER, sprite?.SpritePath ?? "")))
            {
                textureName.Colour = Colour4.Red;
            }

            setupElements.Add(GetPairFor(bar, "Texture"));

            // Declared first so the click callback can refer to the button it belongs to.
            UIButton? textureButton = null;

            textureButton = new UIButton("Select Texture", new Vector2(0), new Vector2(1, 30),
                GameColors.Tertiary, () =>
                {
                    // Input is disabled and the button dimmed while the dialog is open. A null
                    // result (cancelled) restores the button and changes nothing.
                    textureButton!.HandleInput = false;
                    textureButton.Alpha = 0.5f;
                    TaskUtils.LongRun(async () =>
                    {
                        var path = await SelectPath();
                        Schedule(() =>
                        {
                            if (path == null)
                            {
                                textureButton.HandleInput = true;
                                textureButton.Alpha = 1;
                                return;
                            }

                            // On success the label, the model and the label colour are updated,
                            // the button is restored, and the drawable is told to reload its
                            // content.
                            textureName.Text = path;
                            sprite.SpritePath = path;
                            textureName.Colour = Colour4.White;
                            textureButton.HandleInput = true;
                            textureButton.Alpha = 1;
                            OnChangeTrigger?.Invoke();
                            DesignableDrawable!.InvalidateContent();
                        });
                    });
                }, Anchor.TopLeft, Anchor.TopLeft)
            {
                RelativeSizeAxes = Axes.X,
            };

            setupElements.Add(textureButton);
        }
        else if (DesignableElement is DesignableText text)
        {
            setupElements.Add(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 1,
                Alpha = 0.3f
            });

            NorlaRixTextBox textBox = new NorlaRixTextBox
            {
                PlaceholderText = "Text",
                Text = text.Text ?? string.Empty,
                RelativeSizeAxes = Axes.X,
                Width = 0.5f,
                CommitOnFocusLost = true
            };

            // Unlike name and depth, text edits apply on every change, not on commit.
            textBox.OnTextChanged += () =>
            {
                text.Text = textBox.Text;
                DesignableDrawable!.InvalidateContent();
                OnChangeTrigger?.Invoke();
            };

            setupElements.Add(GetPairFor(textBox, "Text"));
        }
    }


    /// <summary>
    /// Returns the chosen image path relative to the set's design folder, or null if the dialog is
    /// cancelled.
    /// </summary>
    private async Task<string?> SelectPath()
    {
        var dialog = PlatformProvider.GetFileDialog();

        dialog.Type = "Images";
        dialog.Filters = [".jpg", ".jpeg", ".png"];

        var baseFolder = Path.Combine(MapManager.CurrentSet.SetPath, DesignMenu.DESIGN_FOLDER);

        // The folder is created first so the dialog can open inside it.
        if (!Directory.Exists(baseFolder)) Directory.CreateDirectory(baseFolder);


        dialog.InitialDirectory = baseFolder;

        if (!await dialog.ShowDialog())
            return null;

        var path = dialog.FilePath!;

        var fileUri = new Uri(Path.GetFullPath(path));

        // The trailing separator makes IsBaseOf treat the folder as a directory, so a file inside
        // it such as "sub/a.png" is accepted without copying.
        var baseUri = new Uri(Path.GetFullPath(baseFolder) + Path.DirectorySeparatorChar);

        if (!baseUri.IsBaseOf(fileUri))
        {
            //copy

            var filename = Path.GetFileName(path);

            // Suffixes stack on the current name: "a.png" becomes "a_copy_1.png", and if that also
            // exists, "a_copy_1_copy_2.png". The loop ends once the name is free.
            if (Path.Exists(Path.Combine(baseFolder, filename)))
            {
                int index = 1;
                while (Path.Exists(Path.Combine(baseFolder, filename)))
                {
                    filename =
                        $"{Path.GetFileNameWithoutExtension(filename)}_copy_{index}{Path.GetExtension(filename)}";
                    index++;
                }
            }

            // Shows the source path, a down arrow and the destination path, each on its own line.
            Overlays.ShowMessage($"{path}\n{new string(' ', 10)}\\/\n{Path.Combine(baseFolder, filename)}", GameColors.Secondary);
            File.Copy(path, Path.Combine(baseFolder, filename), true);
            path = Path.Combine(baseFolder, filename);
            // From here the returned path is built from the copy inside the design folder.
            fileUri = new Uri(path);
        }

        // MakeRelativeUri yields a forward-slash path with escaped characters; unescaping turns,
        // for example, "%20" back into a space before the path is stored.
        return Uri.UnescapeDataString(baseUri.MakeRelativeUri(fileUri).ToString());
    }


    /// <summary>
    /// Skipped when nothing is selected; otherwise passed to the manager built in the last Load.
    /// </summary>
    public void RefreshKeyframes()
    {
        if (DesignableElement == null || DesignableDrawable == null) return;
        CurrentStateManager!.RefreshKeyFrames();
    }


    /// <summary>
    /// Changes the given drawable's anchor, origin and X so it sits 10px in from the right,
    /// opposite a left-aligned label.
    /// </summary>
    private Container GetPairFor(Drawable drawable, string label)
    {
        drawable.Anchor = Anchor.CentreRight;
        drawable.Origin = Anchor.CentreRight;
        drawable.X = -10;
        return new Container
        {
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Children =
            [
                new SpriteText
                {
                    Text = label,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 10,
                },
                drawable
            ]
        };
    }
}
