/*
 * Load builds a padded panel of rows at fixed heights. AddTextField, AddSlider and AddFileRow each
 * add one row to _content and hook its edit event to a callback that writes one property of
 * WorkingBeatmap and then calls TriggerChange. File rows open the platform's file dialog through
 * PickFile, and the chosen path comes back through Schedule to SetFile, which copies the file into
 * the set folder. RefreshMapFromSource writes the map back into the kept fields with _refreshing
 * set, so the handlers skip writing and TriggerChange.
 */
using System;
using System.IO;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Setup;

/// <summary>
/// The editor's setup tab: the map's metadata, its health and sensitivity, and the images and
/// video of the set. Every edit is written to the working map and raises ChangeTrigger.
/// </summary>
public partial class SetupMenu : EditorMenu
{
    /// <summary>
    /// The map every row reads at load and writes on edit; the setters write into this object
    /// itself, so the caller's map takes each edit.
    /// </summary>
    public Beatmap WorkingBeatmap { get; }

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; } = null!;

    /// <summary>
    /// Holds every row, each placed by absolute Y inside a 25-pixel padding; it must be assigned
    /// before the helpers in Load run.
    /// </summary>
    private Container _content = null!;

    /// <summary>
    /// Kept so RefreshMapFromSource and ShowFileNames can write new values into them after load.
    /// </summary>
    private PairTextBox _title = null!;
    private PairTextBox _artist = null!;
    private PairTextBox _creator = null!;
    private PairTextBox _difficultyName = null!;
    private DDSliderBar<float> _health = null!;
    private DDSliderBar<float> _sensitivity = null!;
    private SpriteText _backgroundFile = null!;
    private SpriteText _thumbnailFile = null!;
    private SpriteText _videoFile = null!;

    /// <summary>
    /// Set while the fields are refilled from the map, so that refilling is not an edit.
    /// </summary>
    private bool _refreshing;

    public SetupMenu(Beatmap workingBeatmap)
    {
        WorkingBeatmap = workingBeatmap;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Container
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Width = 1200,
            Height = 800,
            Masking = true,
            CornerRadius = 5f,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                    Depth = 1
                },
                _content = new Container
                {
                    RelativeSizeAxes = Axes.Both,
                    Padding = new MarginPadding(25)
                }
            ]
        });

        // Text rows sit 70 apart, from 0 to 210.
        _title = AddTextField(GlobalStrings.Title, WorkingBeatmap.Title, 0, s => WorkingBeatmap.Title = s);
        _artist = AddTextField(GlobalStrings.Artist, WorkingBeatmap.Artist, 70, s => WorkingBeatmap.Artist = s);
        _creator = AddTextField(GlobalStrings.Mapper, WorkingBeatmap.Creator, 140, s => WorkingBeatmap.Creator = s);
        _difficultyName = AddTextField(GlobalStrings.Difficulty, WorkingBeatmap.DifficultyName, 210, s => WorkingBeatmap.DifficultyName = s);

        // A slider row has its title at y, the description at y + 35 and the 30-high slider at y +
        // 65, ending at y + 95, so these rows are 110 apart.
        _health = AddSlider(GlobalStrings.Health, EditorStrings.HealthDesc, WorkingBeatmap.Health, 300, v => WorkingBeatmap.Health = v);
        _sensitivity = AddSlider(GlobalStrings.Sensivity, EditorStrings.SensivityDesc, WorkingBeatmap.Sensitivity, 410, v => WorkingBeatmap.Sensitivity = v);

        // Image rows take .png, .jpg or .jpeg and the video row four video extensions; the rows
        // sit 70 apart below the sliders.
        _backgroundFile = AddFileRow(EditorStrings.ChangeBackground, 540, [".png", ".jpg", ".jpeg"], f => WorkingBeatmap.BackgroundFile = f);
        _thumbnailFile = AddFileRow(EditorStrings.ChangeThumb, 610, [".png", ".jpg", ".jpeg"], f => WorkingBeatmap.ThumbnailFile = f);
        _videoFile = AddFileRow(EditorStrings.AddVideo, 680, [".mp4", ".webm", ".mkv", ".avi"], f => WorkingBeatmap.VideoFile = f);

        // AddFileRow leaves the name texts empty, so they are filled here from the map.
        ShowFileNames();
    }

    private PairTextBox AddTextField(LocalisableString title, string text, float y, Action<string> apply)
    {
        var field = new PairTextBox
        {
            RelativeSizeAxes = Axes.X,
            Title = title,
            Text = text,
            Y = y
        };

        // The map takes the text on commit; an unchanged text is no edit.
        field.OnCommit += () =>
        {
            if (_refreshing)
                return;

            // The text is read at commit time, not the one captured when the field was made.
            apply(field.TextBox.Text);
            TriggerChange();
        };

        _content.Add(field);
        return field;
    }

    /// <summary>
    /// The bindable holds the value between 0 and 10; the text on the right shows it to one
    /// decimal.
    /// </summary>
    private DDSliderBar<float> AddSlider(LocalisableString title, LocalisableString description, float value, float y, Action<float> apply)
    {
        var valueText = new SpriteText
        {
            Font = new FontUsage("Varela", 30),
            Colour = GameColors.PrimarySubtle,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Y = y
        };

        // Health and sensitivity go from 0 to 10, the range the song selection shows.
        var slider = new DDSliderBar<float>
        {
            RelativeSizeAxes = Axes.X,
            Height = 30,
            Y = y + 65,
            Current = new BindableFloat(value)
            {
                MinValue = 0,
                MaxValue = 10
            }
        };

        // The text is updated before the _refreshing check, so a refilled value is still shown;
        // e.g. 3.14 shows as 3.1 and is stored as 3.1.
        slider.Current.ValueChanged += e =>
        {
            valueText.Text = e.NewValue.ToString("0.0");

            if (_refreshing)
                return;

            // Stored to one decimal, as shown.
            apply((float)Math.Round(e.NewValue, 1));
            TriggerChange();
        };
        // ValueChanged runs only on later changes, so the starting value is written out once here.
        valueText.Text = slider.Current.Value.ToString("0.0");

        _content.AddRange(
        [
            new SpriteText
            {
                Text = title,
                Font = new FontUsage("Varela", 30),
                Colour = GameColors.PrimarySubtle,
                Y = y
            },
            new SpriteText
            {
                Text = description,
                Font = new FontUsage("Varela", 20),
                Alpha = 0.6f,
                Y = y + 35
            },
            valueText,
            slider
        ]);

        return slider;
    }

    /// <summary>
    /// The name text sits right of the 300-wide button at X 320, centred on the 50-high row by its
    /// CentreLeft origin at y + 25.
    /// </summary>
    private SpriteText AddFileRow(LocalisableString buttonText, float y, string[] filters, Action<string> apply)
    {
        var fileName = new SpriteText
        {
            Font = new FontUsage("Varela", 25),
            Anchor = Anchor.TopLeft,
            Origin = Anchor.CentreLeft,
            X = 320,
            Y = y + 25,
            Alpha = 0.8f
        };

        _content.Add(new UIButton(buttonText, new Vector2(0, y), new Vector2(300, 50), GameColors.Secondary,
            () => PickFile(filters, apply), Anchor.TopLeft, Anchor.TopLeft));
        _content.Add(fileName);

        return fileName;
    }

    /// <summary>
    /// Asks for a file and copies it into the set folder; the map keeps its file name.
    /// </summary>
    private void PickFile(string[] filters, Action<string> apply)
    {
        // The dialog opens in the set folder and offers only files matching this row's filters.
        var dialog = PlatformProvider.GetFileDialog();
        dialog.Filters = filters;
        dialog.InitialDirectory = WorkingBeatmap.Set.SetPath;

        // The dialog is awaited inside TaskUtils.LongRun and its path handed back with Schedule,
        // so SetFile and the texts it changes run on this drawable's update thread; when
        // ShowDialog returns false nothing changes.
        _ = TaskUtils.LongRun(async () =>
        {
            if (await dialog.ShowDialog())
                Schedule(() => SetFile(dialog.FilePath, apply));
        });
    }

    /// <summary>
    /// The map stores only the file name, so the file is copied into the set folder, overwriting
    /// one of the same name; e.g. picking C:\pics\bg.png copies it there as bg.png and stores
    /// "bg.png".
    /// </summary>
    public void SetFile(string path, Action<string> apply)
    {
        var name = Path.GetFileName(path);
        var destination = Path.Combine(WorkingBeatmap.Set.SetPath, name);

        // A file picked from the set folder is already in place, so copying it onto itself is
        // skipped.
        if (Path.GetFullPath(path) != Path.GetFullPath(destination))
            File.Copy(path, destination, true);

        apply(name);
        ShowFileNames();
        TriggerChange();
    }

    private void ShowFileNames()
    {
        _backgroundFile.Text = WorkingBeatmap.BackgroundFile ?? "-";
        _thumbnailFile.Text = WorkingBeatmap.ThumbnailFile ?? "-";
        _videoFile.Text = WorkingBeatmap.VideoFile ?? "-";
    }

    /// <summary>
    /// Scrolling has no effect on this tab.
    /// </summary>
    public override void OnScrollBehaviour(float scroll)
    {
    }

    /// <summary>
    /// Each field and slider is rewritten from the map; a slider whose value changes raises
    /// ValueChanged, which with _refreshing set only updates its text, so neither the map nor
    /// TriggerChange is touched.
    /// </summary>
    public override void RefreshMapFromSource()
    {
        _refreshing = true;

        _title.TextBox.Text = WorkingBeatmap.Title;
        _artist.TextBox.Text = WorkingBeatmap.Artist;
        _creator.TextBox.Text = WorkingBeatmap.Creator;
        _difficultyName.TextBox.Text = WorkingBeatmap.DifficultyName;
        _health.Current.Value = WorkingBeatmap.Health;
        _sensitivity.Current.Value = WorkingBeatmap.Sensitivity;
        ShowFileNames();

        _refreshing = false;
    }
}
