/*
 * Draws one folder row in the picker list with a folder icon, the name and an item count that
 * fades in once it is known. Focus and hover work as in the file rows: a click focuses the row,
 * focus writes the name into the picker's select bar and tints the background, and alpha moves
 * between 0.3, 0.5 and 0.7. A double-click opens the folder by asking the picker to search its
 * full path.
 */
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.FilePickers;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models.IO;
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

public partial class FolderSprite : Container, IDirectoryElement
{
    private Box _bg;

    public FolderSprite(Folder folder)
    {
        Folder = folder;
        RelativeSizeAxes = Axes.X;
        Height = 40;
        Masking = true;
        CornerRadius = 10;
    }

    public override bool AcceptsFocus => true;
    string IDirectoryElement.Name => Folder.Name;
    public Folder Folder { get; set; }
    public int ID { get; set; }
    public FolderFile FileFolder => Folder;

    public IFilePicker Picker { get; init; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground3,
            Alpha = 0.3f
        });
        AddInternal(new SpriteIcon
        {
            Icon = FontAwesome.Solid.Folder,
            Size = new Vector2(30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Secondary,
            X = 10,
        });
        var folderName = new SpriteText
        {
            Font = new FontUsage(size: 30, family: "Varela"),
            X = 50,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Text = Folder.Name.Length > 45 ? Folder.Name[..43] + "..." : Folder.Name
        };
        AddInternal(folderName);

        // Counting the folder's items may be slow, so it runs on a worker task. The label is
        // created hidden, and its text is set once the count arrives.
        Task.Run(async () =>
        {
            var fileCount = new SpriteText
            {
                Font = new FontUsage(size: 20, family: "Varela"),
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight,
                Alpha = 0,
                X = -20,
                Colour = Color4.White.Opacity(.5f)
            };
            int elementCount = await Folder.FileCountAsync();
            fileCount.Text = PlatformStrings.ElementCount(elementCount);
            // Adding the child and starting the one-second fade are handed to this drawable's
            // Schedule queue instead of being done on the worker task.
            Schedule(() =>
            {
                AddInternal(fileCount);
                fileCount.FadeIn(1_000);
            });
        });
    }

    protected override bool OnDoubleClick(DoubleClickEvent e)
    {
        // The full path and true are passed to the picker's search, which moves the listing into
        // this folder.
        Picker.Search(Folder.FullPath, true);
        return base.OnDoubleClick(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        GetContainingInputManager().ChangeFocus(this);
        return true;
    }

    protected override void OnFocus(FocusEvent e)
    {
        Picker.FileSelectBar.Text = Folder.Name;
        // The focus tint is the icon's Secondary colour, fully darkened.
        _bg.FadeColour(GameColors.Secondary.Darken(1), 100);
        if (!IsHovered)
        {
            _bg.FadeTo(.5f, 100);
        }

        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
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
        // Leaving the row returns it to the level that matches its state: 0.5 if it still has
        // focus, otherwise 0.3.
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
