/*
 * Draws one file row in the picker list: an icon and accent colour chosen from the extension, the
 * name, the last-modified time and the size. A click moves input focus to the row. Gaining focus
 * writes the name into the picker's select bar, tints the background and, for image files, opens
 * the picker's preview, which is closed again when focus is lost. A double-click asks the picker
 * to select a file. The background alpha follows hover and focus: 0.3 when idle, 0.5 when focused,
 * and 0.7 while the pointer is over the row.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.FilePickers;
using NorlaRix.Game.Models.IO;
using File = NorlaRix.Game.Models.IO.File;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.FilePickers.Modules;

public partial class FileSprite : Container, IDirectoryElement
{
    private Box _bg;
    /// <summary>
    /// This is set only by the image group below, so only image rows open and close the picker
    /// preview.
    /// </summary>
    private bool _canPreview = false;
    /// <summary>
    /// The colour is used both for the icon and, darkened, as the background tint while the row has
    /// focus.
    /// </summary>
    private Colour4 _hoverColour;

    public FileSprite(File file)
    {
        File = file;
        RelativeSizeAxes = Axes.X;
        Height = 40;
        Masking = true;
        CornerRadius = 10;
    }

    public override bool AcceptsFocus => true;
    public File File { get; set; }
    public int ID { get; set; }

    string IDirectoryElement.Name => File.Name;
    public FolderFile FileFolder => File;

    public IFilePicker Picker { get; init; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground3,
            Alpha = 0.3f
        });

        IconUsage icon;
        // The switch compares exact strings, so an extension that differs only in case, such as
        // ".PNG", falls to the default case: a generic icon and no preview.
        switch (File.Extension)
        {
            #region Image

            case ".png":
            case ".pjp":
            case ".jpg":
            case ".bmp":
            case ".gif":
            case ".svg":
            case ".jpeg":
            case ".apng":
            case ".jfif":
            case ".avif":
            case ".webp":
            case ".pjpeg":
                icon = FontAwesome.Solid.FileImage;
                _canPreview = true;
                _hoverColour = GameColors.Tertiary;
                break;

            #endregion

            #region Video

            case ".mp4":
            case ".mkv":
            case ".m4v":
            case ".flv":
            case ".f4v":
            case ".f4a":
            case ".f4b":
            case ".ogv":
                icon = FontAwesome.Solid.FileVideo;
                icon = FontAwesome.Solid.FileVideo;
                _hoverColour = GameColors.Primary;
                break;

            #endregion

            #region Sound

            case ".mp3":
            case ".m4a":
            case ".ogg":
            case ".aac":
            case ".wav":
            case ".aiff":
                icon = FontAwesome.Solid.FileAudio;
                _hoverColour = GameColors.PrimaryIntense;
                break;

            #endregion

            #region Archive

            case ".zip":
            case ".rar":
            case ".7z":
                icon = FontAwesome.Solid.FileArchive;
                _hoverColour = GameColors.SecondaryIntense;
                break;

            #endregion

            #region LNK

            case ".lnk":
            case ".url":
                icon = FontAwesome.Solid.FileImport;
                _hoverColour = Colour4.White.Darken(.3f);
                break;

            #endregion

            #region Text

            case ".opt":
            case ".txt":
            case ".doc":
            case ".docx":
                icon = FontAwesome.Solid.FileAlt;
                _hoverColour = Colour4.White;
                break;

            #endregion

            #region Code

            case ".cpp":
            case ".css":
            case ".html":
            case ".java":
            case ".cs":
            case ".py":
            case ".c":
                icon = FontAwesome.Solid.FileCode;
                _hoverColour = Colour4.White;
                break;

            #endregion

            #region DLL Extert

            case ".dll":
                icon = FontAwesome.Solid.Cog;
                _hoverColour = Colour4.DarkSlateGray.Lighten(.5f);
                break;

            #endregion

            default:
                icon = FontAwesome.Solid.File;
                _hoverColour = Colour4.White;
                break;
        }

        AddInternal(new SpriteIcon
        {
            Icon = icon,
            Size = new Vector2(30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = _hoverColour,
            X = 10,
        });

        var fileName = new SpriteText
        {
            Font = new FontUsage(size: 30, family: "Varela"),
            X = 50,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Text = File.Name.Length > 32 ? File.Name[..30] + "..." : File.Name
        };
        AddInternal(fileName);
        AddInternal(new SpriteText
        {
            Font = new FontUsage(size: 20, family: "Varela"),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -200,
            Text = File.LastUpdated.ToString("G", GameBase.EffectiveCulture),
            Colour = Color4.White.Opacity(.5f)
        });
        AddInternal(new SpriteText
        {
            Font = new FontUsage(size: 20, family: "Varela"),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -20,
            Text = IOUtils.GetSizeSuffix(File.Size, 1),
            Colour = Color4.White.Opacity(.5f)
        });
    }

    protected override bool OnDoubleClick(DoubleClickEvent e)
    {
        // No file is passed here; the picker works from its own state, which OnFocus fills with
        // this row's name in the select bar.
        Picker.SelectFile();
        return base.OnDoubleClick(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        // A click does no work itself; it only moves focus, and OnFocus does the rest. Returning
        // true stops the click from reaching elements behind the row.
        GetContainingInputManager().ChangeFocus(this);
        return true;
    }

    protected override void OnFocus(FocusEvent e)
    {
        if (_canPreview)
        {
            Picker.ShowImagePreview(File.FullPath);
        }

        Picker.FileSelectBar.Text = File.Name;
        // Darken(1) gives a deep version of the extension's accent colour as the selected
        // background.
        _bg.FadeColour(_hoverColour.Darken(1), 100);
        // Alpha drops to 0.5 only when the pointer is away, so the brighter 0.7 hover level is
        // kept while the row is under the cursor.
        if (!IsHovered)
        {
            _bg.FadeTo(.5f, 100);
        }

        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        if (_canPreview)
        {
            Picker.CloseImagePreview();
        }

        // This restores the default background colour; the alpha falls back to the idle 0.3 only
        // if the row is not hovered.
        _bg.FadeColour(GameColors.Foreground3, 100);
        if (!IsHovered)
        {
            _bg.FadeTo(.3f, 100);
        }

        base.OnFocusLost(e);
    }

    protected override bool OnHover(HoverEvent e)
    {
        _bg.FadeTo(.7f, 100);
        return base.OnHover(e);
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        // Leaving the row returns it to the resting level that matches its state: 0.5 if it still
        // has focus, otherwise 0.3.
        if (HasFocus)
        {
            _bg.FadeTo(.5f, 100);
        }
        else
        {
            _bg.FadeTo(.3f, 100);
        }

        base.OnHoverLost(e);
    }
}
