/*
 * Draws one editor lane for a single note position and direction, and turns mouse clicks and drags
 * on it into note-placement requests. A wide inner container holds the beat grid, placed notes and
 * the cursor and drag highlights. Each frame, Update shifts that container so the current audio
 * time sits at the lane's centre. Mouse input maps an x position to a time using the same zoom
 * scale, then snaps it to the nearest sub-beat of the BPM section in effect. Valid picks are
 * raised through InvokeNoteEvent, and notes are added or removed by callers through AddNote,
 * RemoveNote and ClearNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.UI.Elements.Editor.Elements.Shared;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public partial class EditorTrack : Container
{
    /// <summary>
    /// Holds the beat grid, cursor, drag highlight and notes. Its width is the song length in
    /// pixels at the current zoom, so a child's relative X equals time divided by
    /// AudioTime.MaxValue.
    /// </summary>
    private Container _movableCont = null!;
    private BeatSnapIndicator _beatsIndicator = null!;
    private Box _composeCursorIndicator = null!;
    private Box _composeDraggingIndicator = null!;
    /// <summary>
    /// Snapped times from the drag press and the latest drag position; OnDragEnd orders them, so
    /// the drag may run either way.
    /// </summary>
    private double _dragStartTime = 0;
    private double _dragEndTime = 0;

    public NotePosition NotePosition { get; }
    public NoteDirection NoteDirection { get; }
    public BindableInt BeatSnap { get; }
    public BindableDouble AudioTime { get; }
    public CommonBeatmap WorkingBeatmap { get; }
    public BindableFloat Zoom { get; }

    public Bindable<ComposeSelectorMode> ComposeSelectorModeBindable { get; }
    
    public ComposeSelectorMode CurrentMode => ComposeSelectorModeBindable.Value;

    /// <summary>
    /// Arguments are start time in ms, duration in ms (0 for a click), then direction and position.
    /// </summary>
    public event Action<int, int /* Duration */, NoteDirection, NotePosition> InvokeNoteEvent; 

    public readonly struct TrackConstructionParameters
    {
        public required CommonBeatmap WorkingBeatmap { get; init; }
        public required BindableDouble AudioTime { get; init; }
        public required BindableInt BeatSnap { get; init; }
        public required NotePosition NotePosition { get; init; }
        public required NoteDirection NoteDirection { get; init; }
        public required BindableFloat Zoom { get; init; }
        
        public required Bindable<ComposeSelectorMode> ComposeSelectorModeBindable { get; init; }
        
    }

    /// <summary>
    /// AudioTime and BeatSnap go through CreateLooseBound, while Zoom and the mode bindable keep
    /// the caller's instances.
    /// </summary>
    public EditorTrack(TrackConstructionParameters parameters)
    {
        WorkingBeatmap = parameters.WorkingBeatmap;
        AudioTime = parameters.AudioTime.CreateLooseBound();
        BeatSnap = parameters.BeatSnap.CreateLooseBound();
        NotePosition = parameters.NotePosition;
        NoteDirection = parameters.NoteDirection;
        Zoom = parameters.Zoom;
        ComposeSelectorModeBindable = parameters.ComposeSelectorModeBindable;
    }
    
    /// <summary>
    /// Stays null until load completes; Update skips the cursor until it is set.
    /// </summary>
    private InputManager? _input;

    /// <summary>
    /// Lets hover and click reach this lane regardless of what it contains.
    /// </summary>
    public sealed override bool HandlePositionalInput => true;
    Colour4 _baseColour;

    [BackgroundDependencyLoader]
    private void Load()
    {
        Height = 100;
        RelativeSizeAxes = Axes.X;
        
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1,
            Colour = GameColors.Background
        });

        // Zoom.MaxValue + 1 - Zoom.Value is the ms-per-pixel scale used throughout, and it is at
        // least 1 when Value is at most MaxValue. Example: MaxValue 10 and Value 8 give 3 ms per
        // pixel, so 120000 ms makes a 40000 px wide container. Origin CentreLeft at Anchor Centre
        // puts time 0 at the lane's middle when X is 0.
        AddInternal(_movableCont = new Container
        {
            RelativeSizeAxes = Axes.Y,
            Width = (float)(AudioTime.MaxValue / (Zoom.MaxValue + 1 - Zoom.Value)),
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreLeft,
            Depth = 0,
        });
        
        _movableCont.Add(_beatsIndicator = new BeatSnapIndicator(WorkingBeatmap, BeatSnap, AudioTime)
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.15f,
            BarWidth= 2,
            Depth = 1,
        });

        // Keeps the width in step with zoom; Update handles the scroll offset for the new scale.
        Zoom.ValueChanged += _ =>
        {
            _movableCont.Width = (float)(AudioTime.MaxValue / (Zoom.MaxValue + 1 - Zoom.Value));
        };
        
        var indicatorSprite = new EditorIndicatorSprite(NoteDirection, NotePosition)
        {
            Size = new Vector2(200,80),
        };
        
        
        
        // If no pair below matches, these stay Centre and _baseColour keeps its default.
        Anchor notePosAnchor = Anchor.Centre;
        Anchor noteDirAnchor = Anchor.Centre;
        Anchor boxAnchor = Anchor.Centre;
        Anchor boxOrigin = Anchor.Centre;
            
        
        // Left lanes use the tertiary colour and right lanes the primary one. Up-left and
        // down-right put the stripe on the top edge, with the sprite hanging below the top; the
        // other two pairs mirror this on the bottom edge.
        if (NoteDirection == NoteDirection.Up && NotePosition == NotePosition.Left) {
            notePosAnchor = Anchor.TopCentre;
            noteDirAnchor = Anchor.BottomCentre;
            _baseColour = GameColors.Tertiary;

            boxAnchor = Anchor.TopCentre;
            boxOrigin = Anchor.BottomCentre;

        } else if (NoteDirection == NoteDirection.Up && NotePosition == NotePosition.Right) {
                notePosAnchor = Anchor.BottomCentre;
                noteDirAnchor = Anchor.TopCentre;
                _baseColour = GameColors.Primary;

                boxAnchor = Anchor.BottomCentre;
                boxOrigin = Anchor.TopCentre;

        } else if (NoteDirection == NoteDirection.Down && NotePosition == NotePosition.Left) {
                notePosAnchor = Anchor.BottomCentre;
                noteDirAnchor = Anchor.TopCentre;
                _baseColour = GameColors.Tertiary;

                boxAnchor = Anchor.BottomCentre;
                boxOrigin = Anchor.TopCentre;

        } else if (NoteDirection == NoteDirection.Down && NotePosition == NotePosition.Right) {
                notePosAnchor = Anchor.TopCentre;
                noteDirAnchor = Anchor.BottomCentre;
                _baseColour = GameColors.Primary;

                boxAnchor = Anchor.TopCentre;
                boxOrigin = Anchor.BottomCentre;
        }

        indicatorSprite.Anchor = notePosAnchor;
        indicatorSprite.Origin = noteDirAnchor;
        
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 5,
            Anchor = boxAnchor,
            Origin = boxOrigin,
            Colour = _baseColour
        });
        
        AddInternal(indicatorSprite);

        // Snapped-time cursor, shown only while composing and hovering.
        _movableCont.Add(_composeCursorIndicator = new Box
        {
            Width = 10,
            RelativeSizeAxes = Axes.Y,
            RelativePositionAxes = Axes.X,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            Alpha = 0f,
            Colour = _baseColour,
            Depth = 0.5f
        });
        
        // Range highlight for a drag. Its X and Width are fractions of the song length, like the
        // cursor's.
        _movableCont.Add(_composeDraggingIndicator = new Box
        {
            RelativeSizeAxes = Axes.Both,
            RelativePositionAxes = Axes.X,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Alpha = 0f,
            Colour = _baseColour.Opacity(0.5f)
        });

        void assignParentInput()
        {
            _input = this.GetContainingInputManager();
        }

        // Deferred to load completion because the input manager is found through the parent
        // hierarchy.
        OnLoadComplete += _ => assignParentInput();
    }

    /// <summary>
    /// Returning false in Waiting mode refuses the drag, so OnDrag and OnDragEnd are not called.
    /// </summary>
    protected override bool OnDragStart(DragStartEvent e)
    {
        if (CurrentMode == ComposeSelectorMode.Waiting)
            return false;
        
        var halfWidth = DrawWidth / 2;
        var localPos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);
        // Converts pixels from the lane centre into ms. Example: AudioTime 5000, scale 3, and the
        // press 50 px right of centre give 5150 ms.
        var positionAt = AudioTime.Value + (localPos.X - halfWidth) * (Zoom.MaxValue + 1 - Zoom.Value);

        // A snap setting of 9 is treated as 12 divisions and 10 as 16; any other value is passed
        // through as is.
        var resultTime = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(positionAt).FindNearestSubBeat(positionAt, BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        });
        
        _dragStartTime = resultTime;
        _composeDraggingIndicator.X = (float)(resultTime / AudioTime.MaxValue);
        base.OnDragStart(e);

        return true;
    }

    public void ReloadHitsounds()
    {
        foreach (var note in _movableCont.Children.Where(s => s is IEditorNote).Cast<IEditorNote>())
        {
            note.ReloadHitSounds();
        }
    }
    
    /// <summary>
    /// Runs after OnDragStart has accepted the drag, so _dragStartTime is already set.
    /// </summary>
    protected override void OnDrag(DragEvent e)
    {
        _composeDraggingIndicator.Alpha = 1f;
        
        var halfWidth = DrawWidth / 2;
        var localPos = ToLocalSpace(e.ScreenSpaceMousePosition);
        var positionAt = AudioTime.Value + (localPos.X - halfWidth) * (Zoom.MaxValue + 1 - Zoom.Value);

        var beatsnap = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(positionAt).FindNearestSubBeat(positionAt, BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        });
        
        _dragEndTime = beatsnap;
        
        
        // endTime receives the smaller time and startTime the larger. Example: a drag from 2000
        // back to 1500 gives X at 1500 and a width covering 500 ms.
        var endTime = (float)Math.Min(_dragStartTime, _dragEndTime);
        var startTime = (float)Math.Max(_dragStartTime, _dragEndTime);

        _composeDraggingIndicator.X = (float)(endTime / AudioTime.MaxValue);
        _composeDraggingIndicator.Width = (float)((startTime - endTime) / AudioTime.MaxValue);

        // Turns the highlight red when CheckNotePosition rejects the range.
        if (WorkingBeatmap.HitObjects.CheckNotePosition(endTime, startTime, NotePosition, NoteDirection))
        {
            _composeDraggingIndicator.Colour = _baseColour.Opacity(0.5f);
        }
        else
        {
            _composeDraggingIndicator.Colour = Colour4.Red.Opacity(0.5f);
        }
        
        base.OnDrag(e);
    }

    /// <summary>
    /// Clears the highlight and reuses the last snapped times from OnDrag.
    /// </summary>
    protected override void OnDragEnd(DragEndEvent e)
    {
            var endTime = (float)Math.Min(_dragStartTime, _dragEndTime);
            var startTime = (float)Math.Max(_dragStartTime, _dragEndTime);
            
            _composeDraggingIndicator.Alpha = 0;
            _composeDraggingIndicator.Colour = _baseColour;
            
            // Raises the event only for ranges that pass the check, with the earlier time first
            // and the span as the duration.
            if (WorkingBeatmap.HitObjects.CheckNotePosition(endTime, startTime, NotePosition, NoteDirection))
            {
                InvokeNoteEvent?.Invoke((int)endTime, (int)(startTime - endTime), NoteDirection, NotePosition);
            }
            
        base.OnDragEnd(e);
    }
    
    /// <summary>
    /// Waiting mode returns false, leaving the click unhandled.
    /// </summary>
    protected override bool OnClick(ClickEvent e)
    {
        base.OnClick(e);
        
        if (CurrentMode == ComposeSelectorMode.Waiting)
            return false;
        
        var halfWidth = DrawWidth / 2;
        var localPos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);
        var positionAt = AudioTime.Value + (localPos.X - halfWidth) * (Zoom.MaxValue + 1 - Zoom.Value);

        var resultTime = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(positionAt).FindNearestSubBeat(positionAt, BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        });


        _composeDraggingIndicator.Alpha = 0f;
        
        // Checks a 10 ms window on each side of the snapped time, then requests a note with
        // duration 0.
        if (WorkingBeatmap.HitObjects.CheckNotePosition(resultTime - 10, resultTime + 10, NotePosition, NoteDirection))
        {
            InvokeNoteEvent?.Invoke((int)resultTime, 0, NoteDirection, NotePosition);
        }
        
        
        return true;
    }

    /// <summary>
    /// The scroll offset is applied every frame, whatever the mode, so the lane follows playback.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Dividing by the scale turns ms into pixels. Example: AudioTime 6000 at scale 3 shifts
        // the container 2000 px left, which brings 6000 ms to the centre.
        _movableCont.X = (float)-AudioTime.Value / (Zoom.MaxValue + 1 - Zoom.Value);
        
        var show = CurrentMode == ComposeSelectorMode.Composing && IsHovered;

        _composeCursorIndicator.Alpha = show ? 1 : 0;
        
        if (!show)
            return;

        var inputState = _input?.CurrentState;
        if (inputState is null)
            return;
        
        var halfWidth = DrawWidth / 2;
        var localPos = ToLocalSpace(inputState.Mouse.Position);
        var positionAt = AudioTime.Value + (localPos.X - halfWidth) * (Zoom.MaxValue + 1 - Zoom.Value);

        var resultTime = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(positionAt).FindNearestSubBeat(positionAt, BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        });

        // Same pixel-to-time mapping and snapping as clicks, so the cursor shows where a click
        // would place a note.
        _composeCursorIndicator.X = (float)(resultTime / AudioTime.MaxValue);
    }


    /// <summary>
    /// The note must be a Drawable for the container to accept it.
    /// </summary>
    public void AddNote(IEditorNote shortNoteEditorSprite)
    {
        _movableCont.Add((shortNoteEditorSprite as Drawable)!);
    }

    public void InvalidateTiming()
    {
        _beatsIndicator.InvalidateTiming();
    }

    /// <summary>
    /// Returns false without removing anything when the note is not a child of this lane.
    /// </summary>
    public bool RemoveNote(IEditorNote shortNoteEditorSprite, bool dispose)
    {
        return _movableCont.Contains((shortNoteEditorSprite as Drawable)!) &&
               _movableCont.Remove((shortNoteEditorSprite as Drawable)!, dispose);
    }

    public IEnumerable<IEditorNote> GetNotes()
    {
        return _movableCont.Children.OfType<IEditorNote>();
    }

    /// <summary>
    /// Expire removes the notes on a later frame instead of removing them at once.
    /// </summary>
    public void ClearNotes()
    {
        foreach (var note in _movableCont.Children.OfType<IEditorNote>().Cast<Drawable>())
        {
            note.Expire();
        }
    }
}
