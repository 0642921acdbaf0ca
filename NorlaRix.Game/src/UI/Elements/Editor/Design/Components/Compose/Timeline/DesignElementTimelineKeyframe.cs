/*
 * Draws one keyframe marker on a design timeline and places it by the keyframe's audio time within
 * the StartTime–EndTime window, hiding it when that time falls outside the window. Its handle lets
 * the user drag the keyframe with snapping to playback time, click to seek, double-click to open
 * an inspector in the nearest ComposeDesignEditor, right-click for an easing and delete menu, and
 * middle-click to delete. Drags and deletes are reported to the owner through OnChangeTrigger and
 * TriggerDelete, while easing choices are written straight onto the keyframe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;

public class DesignElementTimelineKeyframe : Container
{
    private ComposeDesignEditor _editor;

    public DesignElementTimelineKeyframe(DesignKeyframe keyframe)
    {
        Keyframe = keyframe;

        // This keeps the marker present while Alpha is 0, so Update still repositions it when the
        // window moves back over its time.
        AlwaysPresent = true;
    }

    public event Action<DesignKeyframe> TriggerDelete;
    public event Action OnChangeTrigger;

    public double StartTime { get; set; }
    public double EndTime { get; set; } = 1;
    public DesignKeyframe Keyframe { get; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    /// <summary>
    /// The editor is found lazily and cached. While no ancestor exists, the lookup is retried on
    /// every access.
    /// </summary>
    private ComposeDesignEditor Editor => _editor ?? (_editor = this.FindClosestParent<ComposeDesignEditor>());

    [BackgroundDependencyLoader]
    private void Load(AudioManager audio)
    {
        Colour = GameColors.Secondary;

        // With a top-centre origin and relative X, X is a 0–1 fraction of the parent width, and
        // the marker is centred on that point.
        Origin = Anchor.TopCentre;

        RelativeSizeAxes = Axes.Y;
        RelativePositionAxes = Axes.X;

        Width = 15;

        var frame1 = new FlexContainer
        {
            Width = 15,
            Height = 30
        };

        // The tooltip is refreshed every frame, so it follows drags and easing changes.
        frame1.OnUpdate += _ =>
        {
            frame1.TooltipText = Keyframe.AudioTime.ToString("F2");
            frame1.TooltipDesc = $"{Keyframe.Value:F2}\n{Keyframe.Easing}\n{EditorStrings.ClickToChangeEasing}";
        };
        
        frame1.OnDragStartEvent += _ => {};

        frame1.OnDragEvent += e =>
        {
            // Pointer positions outside the parent's screen-space bounds are ignored, so a drag
            // cannot move the keyframe past the visible window.
            if (e.ScreenSpaceLastMousePosition.X > Parent.ScreenSpaceDrawQuad.TopRight.X || e.ScreenSpaceLastMousePosition.X < Parent.ScreenSpaceDrawQuad.TopLeft.X)
                return;
            
            // Example: with a window of 1000–5000 and the pointer at 25% of the width, time = 1000
            // + 0.25 × 4000 = 2000.
            float mousePos = Parent.ToLocalSpace(e.ScreenSpaceMousePosition).X / Parent.DrawWidth;
            double diff = EndTime - StartTime;
            double time = StartTime + mousePos * diff;
            // The tolerance is the track length covered by one parent pixel. For example, a length
            // of 120000 over 600 px gives 200, so a drop within 200 of playback time snaps to it.
            double tolerance = 1f / Parent.DrawWidth * AudioManager.CurrentTrack.Length;
            if (Math.Abs(AudioManager.AudioTime - time) < tolerance) // get close to snap
                time = AudioManager.AudioTime;

            Keyframe.AudioTime = time;
            OnChangeTrigger?.Invoke();
        };
        
        AddInternal(frame1);
        
        frame1.Add(new Box
        {
            Width = 15,
            Height = 20
        });

        frame1.OnHoverEvent += _ => this.FadeColour(Colour4.White, 100);

        frame1.OnHoverLostEvent += _ => this.FadeColour(GameColors.Secondary, 100);

        // The last two quad corners coincide at the bottom middle, which draws a downward triangle
        // under the 20-px box.
        frame1.Add(new QuadrilaterSprite(new Quad(Vector2.Zero, new Vector2(1, 0), new Vector2(0.5f, 1), new Vector2(0.5f, 1)))
        {
            Width = 15,
            Height = 10,
            Y = 20
        });

        frame1.OnRightClickEvent += _ =>
        {
            TriggerContextualMenu(frame1.ScreenSpaceDrawQuad.Centre);
        };
        
        frame1.OnMiddleClickEvent += _ =>
        {
            TriggerDelete?.Invoke(Keyframe);
        };

        frame1.OnClickEvent += _ => { audio.CurrentTrack.Seek(Keyframe.AudioTime); };

        frame1.OnDoubleClickEvent += _ =>
        {
            // Nothing happens when the marker has no ComposeDesignEditor ancestor.
            if (Editor is null)
                return;

            // Setting the inspector also makes Update tint this marker white while that inspector
            // is alive.
            Editor.KeyframeInspector = new DesignElementKeyframeInspector(Keyframe);
        };

        // A thin, half-transparent line runs the full height and marks the exact time under the
        // handle.
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width = 1,
            Anchor = Anchor.TopCentre,
            Alpha = .5f,
            Origin = Anchor.TopCentre
        });
    }

    private void TriggerContextualMenu(Vector2 centre)
    {
        var items = new List<IContextableItem>
        {
            new ContextableTitle("Easing")
            {
                Colour = GameColors.Secondary
            }
        };

        var easings = new Dictionary<string, Easing>
        {
            ["Linear"] = Easing.None,
            ["Out"] = Easing.OutCubic,
            ["In"] = Easing.InCubic,
            ["In Out"] = Easing.InOutCubic,
            ["Bounce In"] = Easing.InBounce,
            ["Bounce Out"] = Easing.OutBounce,
            ["Bounce In Out"] = Easing.InOutBounce
        };

        // Elastic easings, which overshoot their end value, are added only when the transformation
        // is not one of these three colour types.
        if (!new[]
            {
                DesignableTransformationType.Colour,
                DesignableTransformationType.ShadowColour,
                DesignableTransformationType.BorderColour
            }.Contains(Keyframe.Transformation))
        {
            easings.Add("In Elastic", Easing.InElastic);
            easings.Add("Out Elastic", Easing.OutElastic);
            easings.Add("In Out Elastic", Easing.InOutElastic);
        }

        // Choosing an item sets the easing without raising OnChangeTrigger. The current easing
        // gets a chevron and the secondary colour.
        items.AddRange(easings.Select(e => new ContextableButton(e.Key, () => { Keyframe.Easing = e.Value; }, true,
            Keyframe.Easing == e.Value ? FontAwesome.Solid.ChevronRight : null)
        {
            Colour = Keyframe.Easing == e.Value ? GameColors.Secondary : Colour4.White
        }));
        
        // The empty title separates the easing list from the delete entry.
        items.Add(new ContextableTitle(string.Empty));

        items.Add(new ContextableButton(GlobalStrings.Delete, () => { TriggerDelete?.Invoke(Keyframe); }, true,
            FontAwesome.Solid.TrashAlt)
        {
            Colour = Colour4.Red
        });
        
        GameBase.ShowContextMenu(items, centre);
    }

    protected override void Update()
    {
        // Example: AudioTime 3000 in a window of 1000–5000 gives 0.5. A zero-width window with
        // AudioTime equal to it gives 0/0, which is NaN and treated as 0; any other zero-width
        // case gives an infinity and is hidden.
        var time = (Keyframe.AudioTime - StartTime) / (EndTime - StartTime);

        if (double.IsNaN(time))
            time = 0;

        if (time is < 0 or > 1)
        {
            Alpha = 0;
            // Because X is relative, -50 places the marker fifty parent widths to the left.
            X = -50;
        }
        else
        {
            Alpha = 1;
            X = (float)time;
        }

        // Colour is reset every frame, so the white highlight lasts only while the live inspector
        // shows this keyframe.
        Colour = GameColors.Secondary;

        if (Editor?.KeyframeInspector is { IsAlive: true } && Editor.KeyframeInspector.Keyframe == Keyframe)
            Colour = Colour4.White;

        base.Update();
    }
}
