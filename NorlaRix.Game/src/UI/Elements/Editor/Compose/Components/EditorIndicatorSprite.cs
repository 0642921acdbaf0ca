/*
 * Draws an editor marker from layered shapes built once, in the load step, from the sprite's
 * current size, anchor and origin. These layers are a coloured trapezoid with an inset dark copy,
 * and a masked panel that shows part of an offset ring plus a highlighted half of that ring. The
 * Down position selects the primary colour and any other position the tertiary one. All sizes are
 * read from DrawWidth and DrawHeight during loading, so the size must be set before the sprite
 * loads, and later resizes do not rescale the children.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public partial class EditorIndicatorSprite : Container
{
    public NoteDirection NoteDirection { get; }

    public NotePosition NotePosition { get; }

    /// <summary>
    /// Stores the direction and position only; nothing is drawn until the load step runs.
    /// </summary>
    public EditorIndicatorSprite(NoteDirection noteDirection, NotePosition notePosition)
    {
        NoteDirection = noteDirection;
        NotePosition  = notePosition;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Clips every layer, including the overhanging ring circles, to the sprite's bounds.
        Masking = true;

        // Unit corner coordinates: a full-width top edge narrowing to 0.2–0.8 at the bottom,
        // giving a trapezoid that each sprite scales to its own size.
        Quad quad = new Quad(new osuTK.Vector2(0f, 0f), new osuTK.Vector2(1f, 0f), new osuTK.Vector2(0.2f, 1f), new osuTK.Vector2(0.8f, 1f));

        // The lower Depth places this inset background-coloured trapezoid above the full-size one
        // added next, so a coloured rim about 5 units wide stays visible. Both trapezoids flip
        // upside down when the sprite is anchored at TopCentre.
        AddInternal(new QuadrilaterSprite(quad)
                    {
                        Anchor   = Origin,
                        Origin   = Anchor.TopCentre,
                        Size     = new osuTK.Vector2(DrawWidth - 10f, DrawHeight - 5f),
                        Depth    = 0.8f,
                        Rotation = Anchor == Anchor.TopCentre ? 180 : 0,
                        Colour   = GameColors.Background,
                    }
        );

        Colour4 mainColor = NotePosition == NotePosition.Down ? GameColors.Primary : GameColors.Tertiary;

        AddInternal(new QuadrilaterSprite(quad)
                    {
                        Depth          = 1f,
                        Rotation       = Anchor == Anchor.TopCentre ? 180 : 0,
                        RelativeSizeAxes = Axes.Both,
                        Anchor         = Origin,
                        Origin         = Anchor.TopCentre,
                        Colour         = mainColor
                    }
        );

        // Clipping panel at 60% of the width; its edges cut the ring circles down to arcs.
        var mainContainer = new Container
                            {
                                Masking = true,
                                Width   = DrawWidth * 0.6f,
                                Height  = DrawHeight - 20f,
                                Anchor  = Origin,
                                Origin  = Origin
                            };
        AddInternal(mainContainer);

        // With DrawWidth 100, the circle has a diameter of 120 and is shifted 55 down for Down, so
        // its top edge sits 5 above the panel centre and only an arc shows.
        mainContainer.Add(new CircularContainer
                          {
                              Size            = new osuTK.Vector2(DrawWidth * 1.2f),
                              Y               = (NotePosition == NotePosition.Down ? 1 : -1) * DrawWidth * 0.55f,
                              Anchor          = Anchor.Centre,
                              Origin          = Anchor.Centre,
                              Child           = new Box { RelativeSizeAxes = Axes.Both, Colour = Colour4.Transparent },
                              Masking         = true,
                              BorderColour    = GameColors.Foreground2,
                              BorderThickness = 5
                          }
        );

        // Half-width clip anchored at the panel's top centre. For Left it extends rightwards from
        // the centre, otherwise leftwards, so only one half of the arc is recoloured.
        var bg = new Container
                 {
                     Masking       = true,
                     RelativeSizeAxes = Axes.Both,
                     Width         = 0.5f,
                     Anchor        = Anchor.TopCentre,
                     Origin        = NoteDirection == NoteDirection.Left ? Anchor.TopLeft : Anchor.TopRight,
                     Children      = new Drawable[]
                                     {
                                         new CircularContainer
                                         {
                                             // Anchored at the inner edge, which is the panel's
                                             // centre, so this circle lines up with the first one
                                             // while Colour tints its white border to the main
                                             // colour.
                                             Size          = new osuTK.Vector2(DrawWidth * 1.2f),
                                             Anchor        = NoteDirection == NoteDirection.Left ? Anchor.CentreLeft : Anchor.CentreRight,
                                             Origin        = Anchor.Centre,
                                             Y             = (NotePosition == NotePosition.Down ? 1 : -1) * DrawWidth * 0.55f,
                                             Child         = new Box { RelativeSizeAxes = Axes.Both, Colour = Colour4.Transparent },
                                             Masking       = true,
                                             Colour        = mainColor,
                                             BorderColour  = Colour4.White,
                                             BorderThickness = 5f
                                         }
                                     }
                 };

        // Added after the grey ring, so the highlighted half is drawn over it.
        mainContainer.Add(bg);
    }
}
