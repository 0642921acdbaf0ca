/*
 * Shows beatmap sets as a horizontal, scrollable carousel of song buttons and creates only the
 * buttons near the visible area. Search and GroupFilters decide the list that Viewing exposes, and
 * Invalidate rebuilds the children and scroll bar whenever that list changes. Each Update moves
 * ViewOffset toward a target set by wheel, drag fling, the scroll bar or a selection change, then
 * places, scales and removes buttons. Selection comes in from MapManager.OnBeatmapSetChanged; when
 * it is missing from the list, the middle entry is chosen and sent out through OnSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Primitives;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.SongSelection;

public partial class SongsArea : Container
{
    private List<BeatmapSet> _groupFilters = new();
    private bool _introAnim = true;
    private string _lastSearch = string.Empty;

    public List<SongButton> ActiveButtons { get; } = [];

    public List<BeatmapSet> Filters { get; private set; } = [];

    /// <summary>
    /// Width of one slot in pixels: the item at index i sits at i * 150 before ViewOffset and the
    /// lean offset are applied.
    /// </summary>
    private int Spacing => 150;

    public List<BeatmapSet> GroupFilters
    {
        get => _groupFilters;
        // Setting the groups reruns the last search with force set, so the result changes even
        // though the search text is the same.
        set
        {
            _groupFilters = value;
            Search(_lastSearch, true);
        }
    }

    /// <summary>
    /// With no search text and an empty Filters, every loaded set is shown. When a search matched
    /// nothing, _filtered keeps the empty result instead of falling back to all sets.
    /// </summary>
    public List<BeatmapSet> Viewing => Filters.Count == 0 && !_filtered ? MapManager.BeatmapSets : Filters;


    public int SelectedIndex { get; private set; }

    public float ViewOffset { get; private set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    public event Action<BeatmapSet> OnSelect;

    [BackgroundDependencyLoader]
    private void Load()
    {
        // The initial selection is scheduled rather than applied here, so it runs on a later frame
        // after Invalidate has built the scroll bar.
        MapManager.OnBeatmapSetChanged += CtxOnOnBeatmapSetChanged;
        Invalidate();
        Schedule(() => { CtxOnOnBeatmapSetChanged(MapManager.CurrentSet); });
    }

    private void CtxOnOnBeatmapSetChanged(BeatmapSet obj)
    {
        // IndexOf gives -1 when the set is not in the current list; Update then replaces that with
        // the middle entry.
        SelectedIndex = Viewing.IndexOf(obj);
        // Centres the selected slot: index 10 with DrawWidth 1500 gives 10 * 150 - 750 = 750. Only
        // the target moves, so Update eases toward it.
        _target = SelectedIndex * Spacing - DrawWidth / 2f;
        ActiveButtons.ForEach(s => { s.SetSelectedIndex(SelectedIndex, 300); });
    }

    public void Invalidate()
    {
        // Removes every child, the scroll bar included, which is why the scroll bar is rebuilt
        // below.
        Clear();
        ActiveButtons.Clear();
        SelectedIndex = Viewing.IndexOf(MapManager.CurrentSet);
        ViewOffset = 0f;
        // -1 can never equal the reset ViewOffset of 0, so the next Update always regenerates and
        // repositions buttons.
        _lastOffsetRefresh = -1f;

        _scrollBar = new FlexContainer
        {
            Height = 10f, Anchor = Anchor.BottomLeft, Origin = Anchor.Centre, Masking = true, CornerRadius = 5f
        };

        _scrollBar.Add
        (
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White,
                Alpha = 0.6f
            }
        );

        // Hover styling is skipped during a drag so it cannot cut into the drag styling.
        _scrollBar.OnHoverEvent += s =>
        {
            if (_scrollBar.IsDragged)
            {
                return;
            }

            _scrollBar.FadeColour(GameColors.Secondary, 100, Easing.Out);
            _scrollBar.Child.FadeTo(1f, 100, Easing.Out);
            _scrollBar.ResizeHeightTo(15f, 100, Easing.Out);
            _scrollBar.TransformTo("CornerRadius", 7.5f, 100, Easing.Out);
        };

        _scrollBar.OnHoverLostEvent += s =>
        {
            if (_scrollBar.IsDragged)
            {
                return;
            }

            _scrollBar.FadeColour(Colour4.White, 100, Easing.Out);
            _scrollBar.Child.FadeTo(0.6f, 100, Easing.Out);
            _scrollBar.ResizeHeightTo(10f, 100, Easing.Out);
            _scrollBar.TransformTo("CornerRadius", 5f, 100, Easing.Out);
        };

        _scrollBar.OnDragStartEvent += e =>
        {
            _scrollBar.FadeColour(GameColors.SecondaryIntense, 100, Easing.Out);
            _scrollBar.Child.FadeTo(1f, 100, Easing.Out);
            _scrollBar.ResizeHeightTo(15f, 100, Easing.Out);
            _scrollBar.TransformTo("CornerRadius", 7.5f, 100, Easing.Out);

            _dragStartOffset = ViewOffset;
            _dragStartX = e.ScreenSpaceMousePosition.X;
        };

        _scrollBar.OnDragEvent += e =>
        {
            // Maps pointer travel to content travel: with DrawWidth 1500 and 20 sets (3000 px),
            // moving 150 px scrolls 150 / 1500 * 1500 = 150 px.
            var offset = (e.ScreenSpaceMousePosition.X - _dragStartX) / DrawWidth *
                         (Viewing.Count * Spacing - DrawWidth);

            // Target and offset are set together, so the easing in Update does not lag behind the
            // bar.
            _target = _dragStartOffset + offset;
            ViewOffset = _dragStartOffset + offset;
        };

        _scrollBar.OnDragEndEvent += e =>
        {
            if (_scrollBar.IsHovered)
            {
                _scrollBar.FadeColour(GameColors.Secondary, 100, Easing.Out);
            }
            else
            {
                _scrollBar.FadeColour(Colour4.White, 100, Easing.Out);
                _scrollBar.Child.FadeTo(0.6f, 100, Easing.Out);
                _scrollBar.ResizeHeightTo(10f, 100, Easing.Out);
                _scrollBar.TransformTo("CornerRadius", 5f, 100, Easing.Out);
            }
        };

        Add(_scrollBar);

        // When every slot fits on screen, the bar keeps its default width.
        if (Viewing.Count * Spacing <= DrawWidth)
        {
            return;
        }

        _scrollBar.Alpha = 1f;
        // Bar width is the visible share of the content: 1500 / 3000 * 1500 = 750 px.
        _scrollBar.Width = DrawWidth / (Viewing.Count * Spacing) * DrawWidth;
    }

    private void GenerateNewElements()
    {
        Dictionary<int, BeatmapSet> pendingGeneration = new();

        // Index of the slot nearest the screen centre: ViewOffset 750 with DrawWidth 1500 gives
        // round(1500 / 150) = 10.
        var currentQueued = (int)Math.Round((ViewOffset + DrawWidth / 2f) / Spacing);
        // Slots per side plus one spare: 750 / 150 = 5, so 6 passes cover indices 5 to 15 around
        // index 10.
        var generateAmountPerDir = (int)Math.Ceiling(DrawWidth / 2f / Spacing) + 1;

        for (var i = 0; i < generateAmountPerDir; i++)
        {
            if (currentQueued - i >= 0 && currentQueued - i < Viewing.Count)
            {
                // The dictionary collapses the duplicate key that both branches add when i is 0.
                pendingGeneration[currentQueued - i] = Viewing[currentQueued - i];
            }

            if (currentQueued + i >= 0 && currentQueued + i < Viewing.Count)
            {
                pendingGeneration[currentQueued + i] = Viewing[currentQueued + i];
            }
        }

        foreach (var kvp in pendingGeneration)
        {
            //check if we already have a SongButton with Attach equal to kvp.Value
            if (ActiveButtons.Any(b => b.Attach == kvp.Value))
            {
                continue;
            }

            var xPos = kvp.Key * Spacing - ViewOffset;

            // Uses the same one-slot margin beyond each edge as the removal check in Update, so a
            // button is not created only to expire at once.
            if (xPos < -Spacing || xPos > Spacing + DrawWidth)
            {
                continue;
            }

            var songButton = new SongButton
                (kvp.Value.Thumbnail, () => { OnSelect.Invoke(kvp.Value); })
                {
                    Attach = kvp.Value,
                    OriginPos = kvp.Key,

                    Origin = Anchor.Centre,
                    Anchor = Anchor.CentreLeft,

                    IntroAnim = _introAnim
                };

            songButton.SetSelectedIndex(SelectedIndex, 0);

            ActiveButtons.Add(songButton);
            Add(songButton);
        }
    }

    protected override bool OnScroll(ScrollEvent e)
    {
        base.OnScroll(e);
        if (e.AltPressed)
        {
            // Returning false with Alt held leaves the wheel to other handlers.
            return false;
        }

        // Wheel up (positive Y) moves the view left by 200 px per notch. The amount is added to
        // the target on the next Update.
        _scrollVelocity -= e.ScrollDelta.Y * 200;
        return true;
    }

    protected override void Update()
    {
        base.Update();

        if (!IsDragged)
        {
            // Lets the first or last slot reach the screen centre but no further; beyond that, the
            // target is pulled back.
            if (ViewOffset < -DrawWidth / 2f)
            {
                _target = -DrawWidth / 2f;
            }

            if (ViewOffset > Spacing * Viewing.Count - DrawWidth / 2f)
            {
                _target = Spacing * Viewing.Count - DrawWidth / 2f;
            }

            if (_scrollVelocity != 0)
            {
                _target += _scrollVelocity;
                _scrollVelocity = 0f;
            }

            if (MathF.Abs(_dragVelocity) > 0.001f)
            {
                // Fling decay scales with frame time: at 16 ms per frame the speed drops to about
                // 0.99^16 ≈ 0.85 each frame.
                _dragVelocity *= MathF.Pow(0.99f, (float)Clock.ElapsedFrameTime);
                _target -= _dragVelocity * (float)Clock.ElapsedFrameTime;
                _dragVelocityPdt = _dragVelocity;

                if (MathF.Abs(_dragVelocity) < 0.01f)
                {
                    _dragVelocity = 0f;
                    _dragVelocityPdt = 0f;
                }
            }

            if (_target != ViewOffset)
            {
                var diff = _target - ViewOffset;

                // Moves a fiftieth of the remaining gap per millisecond: a 100 px gap over a 16 ms
                // frame moves 32 px.
                var amount = diff / 50;

                ViewOffset += amount * (float)Clock.ElapsedFrameTime;

                if (Math.Abs(diff) < 0.001f)
                {
                    ViewOffset = _target;
                }
            }

            if (SelectedIndex == -1)
            {
                // Falls back to the middle entry, for example index 5 of 11, and announces it. An
                // empty list leaves the index at 0 without selecting anything.
                SelectedIndex = Viewing.Count > 0 ? Viewing.Count / 2 : 0;

                if (Viewing.Count > 0)
                {
                    OnSelect?.Invoke(Viewing[SelectedIndex]);
                }
            }

            if (ActiveButtons.Count == 0)
            {
                // Before any button exists, the view jumps straight to the selection instead of
                // easing.
                ViewOffset = SelectedIndex * Spacing - DrawWidth / 2f;
            }
        }

        // Layout work runs only when ViewOffset changed since the last pass.
        if (ViewOffset == _lastOffsetRefresh)
        {
            return;
        }

        _lastOffsetRefresh = ViewOffset;

        GenerateNewElements();

        var pendingRemove = new List<SongButton>();

        foreach (var button in ActiveButtons)
        {
            var basePos = button.OriginPos * Spacing - ViewOffset;

            //The shit done here is to give a leaning effect to the buttons (to make them follow a curve)
            var relative = Math.Clamp(button.OriginPos - SelectedIndex, -1f, 1f);
            var position = basePos + relative * 140;

            var offsetFromCentre = Math.Abs((position - DrawWidth / 2f) / (DrawWidth / 2f));

            // Scale shrinks toward the edges and gets a bonus near the selection, limited to
            // 0.5..1. The centred selected button gives 1.3, clamped to 1. A neighbour halfway to
            // the edge gives 0.75.
            var realAmount = Math.Clamp(1f - offsetFromCentre * 0.5f + (1f - Math.Abs(relative)) * 0.3f, 0.5f, 1f);

            button.X = position;
            button.Scale = new Vector2(realAmount);

            //Intro animation, for some reason when is looking at x we need to force alpha to 1, otherwise mask belongs only to the ones that are not being looked at
            if (_introAnim)
            {
                button.Mask.Alpha = 0.99f;
                // Masks fade later the farther a button is from the centre (100 to 300 ms), so the
                // reveal spreads outward from the middle.
                Scheduler.AddDelayed(() => { button.Mask.FadeOut(300, Easing.None); }, 100 + offsetFromCentre * 200);
            }

            if (button.X < -Spacing || button.X > DrawWidth + Spacing)
            {
                button.Expire();
                pendingRemove.Add(button);
            }
        }

        _introAnim = false;

        foreach (var button in pendingRemove)
        {
            ActiveButtons.Remove(button);
        }

        if (Viewing.Count * Spacing > DrawWidth)
        {
            _scrollBar.Alpha = 1f;

            var refWidth = DrawWidth / (Viewing.Count * Spacing) * DrawWidth;
            _scrollBar.Width = refWidth;

            // Maps the content position of the screen centre onto the bar's free track. Half the
            // width is added because the bar's origin is its centre.
            var refX = (DrawWidth / 2f + ViewOffset) / (Viewing.Count * Spacing) * (DrawWidth - refWidth);
            _scrollBar.X = refX + refWidth / 2f;
        }
        else
        {
            _scrollBar.Alpha = 0f;
        }
    }

    protected override void OnDrag(DragEvent e)
    {
        var delta = e.MousePosition.X - _dragStartX;

        // Dragging right lowers the offset, so the content follows the pointer.
        ViewOffset = _dragStartOffset - delta;
        // Keeps the latest per-event movement as the fling speed to use on release.
        _dragVelocityPdt = e.Delta.X;

        base.OnDrag(e);
    }

    protected override void OnDragEnd(DragEndEvent e)
    {
        // Holds the view where it was released; the fling then moves the target from there.
        _target = ViewOffset;
        _dragVelocity = _dragVelocityPdt;
    }

    protected override bool OnDragStart(DragStartEvent e)
    {
        _dragStartX = e.MousePosition.X;
        _dragStartOffset = ViewOffset;
        _dragLastOffset = _dragStartOffset;

        base.OnDragStart(e);
        return true;
    }

    public void Search(string searchTerms, bool force = false)
    {
        // Repeated identical text is ignored unless forced, for example by a group change.
        if (_lastSearch == searchTerms && !force)
        {
            return;
        }

        _lastSearch = searchTerms;

        _filtered = !string.IsNullOrEmpty(searchTerms);

        var toFilter = GroupFilters;

        // An empty group list means searching all loaded sets.
        if (toFilter.Count == 0)
        {
            toFilter = MapManager.BeatmapSets;
        }

        var exactMatches = ExactFilter(searchTerms, toFilter).ToList();

        // Key=value terms win when they narrow the list; otherwise the whole text is matched
        // case-insensitively against artist, title, creator and difficulty names.
        if (exactMatches.Count > 0)
        {
            Filters = exactMatches;
        }
        else
        {
            Filters = toFilter.FindAll(x =>
                x.Artist.ToLower().Contains(searchTerms.ToLower()) ||
                x.Title.ToLower().Contains(searchTerms.ToLower()) ||
                x.Creator.ToLower().Contains(searchTerms.ToLower()) ||
                x.Beatmaps.Any(s => s.DifficultyName.ToLower().Contains(searchTerms.ToLower()))
            );
        }

        Invalidate();
    }

    public IEnumerable<BeatmapSet> ExactFilter(string searchTerms, IEnumerable<BeatmapSet> toFilter)
    {
        var regex = new Regex(@"([A-za-z]*)=([^,]*)");
        // Each key=value pair ends at a comma, so "artist=foo,title=bar" applies both filters in
        // order.
        var match = regex.Matches(searchTerms.ToLower());

        var filtered = toFilter.ToList();

        foreach (Match m in match)
        {
            var key = m.Groups[1].Value;
            var value = m.Groups[2].Value;

            filtered = key switch
            {
                "artist" => filtered.Where(x => x.Artist.ToLower().Contains(value)).ToList(),
                "title" => filtered.Where(x => x.Title.ToLower().Contains(value)).ToList(),
                "mapper" => filtered.Where(x => x.Creator.ToLower().Contains(value)).ToList(),
                "diffname" => filtered
                    .Where(x => x.Beatmaps.Any(s => s.DifficultyName.ToLower().Contains(value))).ToList(),
                _ => new List<BeatmapSet>()
            };
        }

        // A result as large as the input, including text with no key=value pairs, counts as no
        // match and returns empty, so Search falls back to plain text matching.
        return filtered.Count == toFilter.Count() ? new List<BeatmapSet>() : filtered;
    }

    private float _dragStartOffset, _dragStartX;

    /// <summary>
    /// True while search text is present; Viewing then shows Filters even when it is empty.
    /// </summary>
    private bool _filtered;
    private float _lastOffsetRefresh;

    private FlexContainer _scrollBar;

    private float _scrollVelocity;

    /// <summary>
    /// _dragVelocityPdt is the pending speed captured during a drag; _dragVelocity is the fling
    /// speed that decays in Update after release.
    /// </summary>
    private float _dragVelocityPdt, _dragVelocity, _dragLastOffset;

    /// <summary>
    /// Offset that ViewOffset eases toward in Update.
    /// </summary>
    private float _target;
}
