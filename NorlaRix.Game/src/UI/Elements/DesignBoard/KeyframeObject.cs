/*
 * Draws one keyframe of the selected design as a tile on the editor's keyframe timeline, labelled
 * with its time. A first click opens the keyframe in the inspector, and a click on the already
 * selected keyframe seeks the track to it. Its menu actions change Editor.SelectedDesign's
 * keyframe list, keep it ordered by Offset and reload the timeline and inspector.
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
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

internal class KeyframeObject : Container
{
    public Keyframe Attach;
    /// <summary>
    /// The position passed to the keyframe inspector on click; it defaults to 0 unless the code
    /// that creates the tile sets it.
    /// </summary>
    public int Index = 0;
    private Box BG;
    public Screens.Editor Editor;

    public KeyframeObject(Keyframe attach, Screens.Editor editor)
    {
        Masking = true;

        Attach = attach;
        Height = 60;
        Width = 130;

        Masking = true;
        CornerRadius = 5;
        Editor = editor;
    }

    [BackgroundDependencyLoader]
    private void load()
    {
        AddInternal(BG = new Box
        {
            Colour = GameColors.Secondary,
            RelativeSizeAxes = Axes.Both,
        });

        var time = TimeSpan.FromMilliseconds(Attach.Offset);

        // Offset is in milliseconds. For example, 83456 ms shows as "1 : 23.456". Only the minutes
        // component of the TimeSpan is used, so hours are not shown.
        var timestamp = $"{time.Minutes} : {time.Seconds:D2}.{time.Milliseconds:D3}";

        AddInternal(new SpriteText
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Colour = Colour4.Black,
            Font = new FontUsage("Varela", 30),
            Text = timestamp
        });
    }

    protected override bool OnHover(HoverEvent e)
    {
        BG.FadeColour(Colour4.White, 300);
        return base.OnHover(e);
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        BG.FadeColour(GameColors.Secondary, 300);
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Seeking happens only when this keyframe is already the selected frame; otherwise the
        // click selects it by opening it in the inspector.
        if (Editor.SelectedDesignFrame.Equals(Attach))
        {
            Editor.CurrentMap!.Set!.Track.Seek(Attach.Offset);
        }
        else
        {
            Editor.ReloadKeyframeInspector(Attach, Index);
        }
        return true;
    }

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
        var clone = Attach.Clone();
        // The copy is placed 100 ms after the original. The list is then re-sorted by Offset so
        // the timeline stays in time order.
        clone.Offset += 100;
        Editor.SelectedDesign.KeyFrames.Add(clone);
        Editor.SelectedDesign.KeyFrames =
            Editor.SelectedDesign.KeyFrames.OrderBy(s => s.Offset).ToList();
        Editor.SelectedDesignFrame = clone;
        Editor.ReloadKeyframeTimeline(Editor.SelectedDesign);
        // The clone's index is looked up after sorting. For example, frames at 0 and 500 with a
        // copy of the 0 ms frame become [0, 100, 500], so the inspector opens index 1.
        Editor.ReloadKeyframeInspector(clone,
            Editor.SelectedDesign.KeyFrames.IndexOf(clone));
    }

    public void Delete()
    {
        // Works on the selected design's list; the inspector is cleared only when the deleted
        // frame is the one shown there.
        Editor.SelectedDesign.KeyFrames.Remove(Attach);

        if (Editor.SelectedDesignFrame != null && Attach.Equals(Editor.SelectedDesignFrame.Value))
        {
            Editor.ReloadKeyframeInspector(null, 0);
        }

        Editor.ReloadKeyframeTimeline(Editor.SelectedDesign);
    }

    protected override void Update()
    {
        base.Update();
    }
}
