/*
 * Draws one row in the editor's hierarchy list for a single design element. The row shows a colour
 * swatch, a title and a position/size line. Update keeps the row in step with the element and the
 * editor's selection every frame. A click opens the element in the object inspector. The
 * right-click menu duplicates or deletes the element in Editor.DesignEngine, reloads the hierarchy
 * and records the editor state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Platform;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Track;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

internal class HierarchyObject : Container
{
    public IDesignableDrawable Attach;
    public CircularContainer ColourBox;
    public CircularContainer ColourBoxOuter;
    public SpriteText PositionSizeText;
    public Box BG;
    public Screens.Editor Editor;

    public HierarchyObject(IDesignableDrawable attach, Screens.Editor editor)
    {
        Masking = true;

        Attach = attach;
        Height = 50;

        Masking = true;
        CornerRadius = 5;
        Editor = editor;
        BorderColour = GameColors.Primary;
    }

    [BackgroundDependencyLoader]
    private void load()
    {
        AddInternal(BG = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });

        // An outlined swatch drawn underneath ColourBox. It keeps a white ring visible when the
        // inner swatch's alpha drops because the element is transparent.
        AddInternal(ColourBoxOuter = new CircularContainer
        {
            Height = 40,
            Width = 40,
            Masking = true,
            Colour = Attach.Colour,
            BorderThickness = 3,
            BorderColour = Colour4.White,
            X = 5,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Child = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.Transparent
            }
        });

        AddInternal(ColourBox = new CircularContainer
        {
            Height = 40,
            Width = 40,
            X = 5,
            Masking = true,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = Attach.Colour,
            Child = new Box()
            {
                RelativeSizeAxes = Axes.Both,
            }
        });

        // The title takes the second word of the split type name, so the split must give at least
        // two words. Sprites and text then replace or extend this default.
        var title = new SpriteText
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 50,
            Font = new FontUsage("Varela", 30),
            Text = StringHelper.SplitCamelCase(Attach.GetType().Name).Split(" ")[1]
        };
        if (Attach is DesignableSprite ab)
        {
            title.Text += $" ({ab.Path})";
        }

        if (Attach is DesignableText vb)
        {
            var text = vb.Text;
            // Long text is cut to 10 characters plus "...". For example, "Hello wonderful world"
            // becomes "Hello wond...", while text of 11 or 12 characters is kept whole.
            if (text.Length > 12)
                text = text[..10] + "...";
            title.Text = $"{text} (Text)";
        }

        AddInternal(title);

        AddInternal(PositionSizeText = new SpriteText
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 50,
            Y = 2.5f,
            Font = new FontUsage("Varela", 16.5f),
            Text = $"({Attach.X}, {Attach.Y}) {Attach.Width}x{Attach.Height}",
            Colour = GameColors.PrimarySubtle,
            Alpha = 0.7f
        });

        // The title's width is known only once it has loaded. The size line is then moved to
        // title.Width + 55, which is 5 px past the title's end because the title starts at X = 50.
        title.OnLoadComplete += a => { PositionSizeText.X = title.Width + 55; };
    }


    protected override bool OnHover(HoverEvent e)
    {
        BG.FadeColour(GameColors.Foreground3, 300);
        return base.OnHover(e);
    }

    /// <summary>
    /// Returns true for every button, so mouse-down events stop at this row.
    /// </summary>
    protected override bool OnMouseDown(MouseDownEvent e)
    {
        if (e.Button == MouseButton.Right)
        {
            ContextMenu.ShowContextMenu(new List<IContextableItem>
            {
                new ContextableTitle("Keyframe"),
                new ContextableButton("Duplicate", Duplicate, true, FontAwesome.Solid.Copy),
                new ContextableButton("Delete", Delete, true, FontAwesome.Solid.Dumpster) { Colour = Colour4.Red }
            }, e.ScreenSpaceMousePosition);
        }

        return true;
    }

    public void Duplicate()
    {
        // Only sprites and boxes are matched below; for any other type, clone stays null and the
        // method returns without changing anything.
        IDesignableDrawable clone = null!;
        // Only sprites and boxes get a clone; for any other type clone stays null and nothing is
        // duplicated.
        switch (Attach.GetType().Name)
        {
            case "DesignableSprite":
                clone = new DesignableSprite(
                    Editor.DesignEngine.Children.Max(s => ((IDesignableDrawable)s).ID) + 1,
                    ((DesignableSprite)Attach).Path);
                break;
            case "DesignableBox":
                clone = new DesignableBox(Editor.DesignEngine.Children.Max(s => ((IDesignableDrawable)s).ID) + 1);
                break;
        }

        if (clone == null)
            return;

        clone.KeyFrames = new(Attach.KeyFrames);
        // The new ID is one more than the highest ID in DesignEngine. The clone isn't added yet,
        // so this gives the same value as the constructor call. For example, IDs 1, 2 and 5 give
        // 6.
        clone.ID = Editor.DesignEngine.Children.Max(s => ((IDesignableDrawable)s).ID) + 1;
        ((Drawable)clone).Anchor = Anchor.Centre;
        ((Drawable)clone).Origin = Anchor.Centre;
        // The clone is added, selected and shown in the hierarchy before the state is recorded, so
        // the recorded state includes it.
        Editor.DesignEngine.Add((Drawable)clone);
        Editor.SelectedDesign = clone;
        Editor.ReloadHierarchy();
        Editor.RecordCurrentState();
    }

    public void Delete()
    {
        // The element is removed and disposed. If it was selected, the selection and the inspector
        // are cleared, so neither keeps pointing at a disposed element.
        Editor.DesignEngine.Remove((Drawable)Attach, true);

        if (Attach == Editor.SelectedDesign)
        {
            Editor.SelectedDesign = null;
            Editor.ReloadObjectInspector(null);
        }

        Editor.ReloadHierarchy();
        Editor.RecordCurrentState();
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        BG.FadeColour(GameColors.Foreground1, 300);
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        Editor.ReloadObjectInspector(Attach);

        return true;
    }

    protected override void Update()
    {
        ColourBoxOuter.Colour = Attach.Colour;
        ColourBox.Colour = Attach.Colour;
        ColourBox.Alpha = Attach.Alpha;
        // Rows for fully transparent elements are dimmed to half opacity instead of being hidden.
        Alpha = Attach.Alpha > 0 ? 1 : 0.5f;
        // Position is scaled by DesignScale and rounded; for example, X = 100 at a scale of 1.5
        // shows as 150. Size is rounded but not scaled.
        PositionSizeText.Text =
            $"({Math.Round(Attach.X * Editor.DesignEngine.DesignScale)}, {Math.Round(Attach.Y * Editor.DesignEngine.DesignScale)}) {Math.Round(Attach.Width)}x{Math.Round(Attach.Height)}";
        // The border appears only on the row of the currently selected design.
        BorderThickness = Editor.SelectedDesign == Attach ? 3 : 0;

        base.Update();
    }
}
