/*
 * Scrolls content larger than its masked frame back and forth along one axis, pausing at each end.
 * Children given through Add, Child, Remove or Clear go into the inner ScrollContent, which sizes
 * itself to them. Each frame, Update moves ScrollContent by speed times elapsed time. GoingForward
 * and WaitTimeLeft hold the shared state: reaching an end clamps the position, flips the direction
 * and starts a WaitTime pause. DoScroll and ResetScrolling put the content back at its start.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Localisation;
using NorlaRix.Game.Interfaces;

namespace NorlaRix.Game.UI.Elements;

public partial class AutoScrollContainer : Container, IHasTooltip
{
    public Direction Direction { get; }
    public Container ScrollContent { get; }
    /// <summary>
    /// True while the content moves toward its far end (negative X or Y); Update flips it at each
    /// end.
    /// </summary>
    public bool GoingForward { get; private set; } = true;
    public float ScrollSpeed { get; init; } = 0.2f;
    public float WaitTime { get; init; } = 3000f;
    /// <summary>
    /// Milliseconds left to pause before moving; it starts at 0, so the first scroll begins with no
    /// wait.
    /// </summary>
    public float WaitTimeLeft { get; private set; }
    private bool _doScroll = true;
    public Func<Drawable>? GetTooltipTask { get; set; }
    public Drawable? CustomTooltipDrawable { get; set; }
    // content
    public new Drawable Child { get => ScrollContent.Child; set => ScrollContent.Child = value; }
    public bool Center { get; set; }
    public Anchor ScrollAnchor { get => ScrollContent.Anchor; set => ScrollContent.Anchor = value; }
    public Anchor ScrollOrigin { get => ScrollContent.Origin; set => ScrollContent.Origin = value; }

    public bool DoScroll
    {
        get => _doScroll; set
        {
            // Turning scrolling off rewinds to the start with only half of WaitTime queued, so
            // scrolling resumes sooner than after ResetScrolling.
            if (!value && ResetOnDoScroll)
            {
                ScrollContent.Position = new osuTK.Vector2(0);
                WaitTimeLeft = WaitTime / 2;
                GoingForward = true;
            }
            this._doScroll = value;
        }
    }

    public bool ResetOnDoScroll { get; set; } = true;


    /// <param name="direction">The direction to scroll</param>
    public AutoScrollContainer(Direction direction = Direction.Horizontal)
    {
        Direction = direction;
        // Clips the parts of ScrollContent that lie outside this frame.
        Masking = true;

        ScrollContent = new() { AutoSizeAxes = Axes.Both };

        AddInternal(ScrollContent);
    }

    public LocalisableString? TooltipText { get; set; }

    public LocalisableString? TooltipDesc { get; set; }

    /// <summary>
    /// A set GetTooltipTask wins over CustomTooltipDrawable and is invoked on every read.
    /// </summary>
    public Drawable? CustomTooltip => GetTooltipTask == null ? CustomTooltipDrawable : GetTooltipTask.Invoke();

    protected override void Update()
    {
        base.Update();
        if (!_doScroll)
            return;

        // ScrollSpeed is in units per millisecond: at 0.2 with a 16 ms frame the content moves 3.2
        // units, negative while going forward.
        float velocity = ScrollSpeed * (float)Clock!.ElapsedFrameTime * (GoingForward ? -1 : 1);
        // Content that already fits is pinned at 0 on that axis. Update only stops for the scroll
        // axis, so a vertical scroller still pins a narrow X and carries on.
        if (ScrollContent.DrawWidth < DrawWidth)
        {
            ScrollContent.X = 0;
            if (Direction == Direction.Horizontal)
                return;
        }
        if (ScrollContent.DrawHeight < DrawHeight)
        {
            ScrollContent.Y = 0;
            if (Direction == Direction.Vertical)
                return;
        }

        if (WaitTimeLeft > 0)
        {
            WaitTimeLeft -= (float)Clock!.ElapsedFrameTime;
            return;
        }

        if (Direction == Direction.Horizontal)
        {
            ScrollContent.X += velocity;
            if (GoingForward)
            {
                // The forward limit lines up the content's far edge with the frame's: a 100-wide
                // frame holding 250-wide content stops at X = -150, then turns back after
                // WaitTime.
                if (ScrollContent.X < DrawWidth - ScrollContent.DrawWidth)
                {
                    ScrollContent.X = DrawWidth - ScrollContent.DrawWidth;
                    GoingForward = false;
                    WaitTimeLeft = WaitTime;
                }
            }
            else
            {
                if (ScrollContent.X >= 0)
                {
                    ScrollContent.X = 0;
                    GoingForward = true;
                    WaitTimeLeft = WaitTime;
                }
            }
        }
        else
        {
            ScrollContent.Y += velocity;
            if (GoingForward)
            {
                if (ScrollContent.Y < DrawHeight - ScrollContent.DrawHeight)
                {
                    ScrollContent.Y = DrawHeight - ScrollContent.DrawHeight;
                    GoingForward = false;
                    WaitTimeLeft = WaitTime;
                }
            }
            else
            {
                if (ScrollContent.Y >= 0)
                {
                    ScrollContent.Y = 0;
                    GoingForward = true;
                    WaitTimeLeft = WaitTime;
                }
            }
        }
    }

    public override void Add(Drawable drawable)
    {
        ScrollContent.Add(drawable);
    }

    public override bool Remove(Drawable drawable, bool disposeImmediately)
    {
        return ScrollContent.Remove(drawable, disposeImmediately);
    }

    public override void Clear(bool disposeChildren)
    {
        ScrollContent.Clear(disposeChildren);
    }

    /// <summary>
    /// Unlike turning DoScroll off, this waits the full WaitTime before moving again.
    /// </summary>
    public void ResetScrolling()
    {
        GoingForward = true;
        ScrollContent.Position = new osuTK.Vector2(0);
        WaitTimeLeft = WaitTime;
    }
}
