/*
 * Runs the beatmap compose editor. Four EditorTrack lanes, one for each direction/position pair,
 * show the working beatmap's hit objects as short or long note sprites. Mouse and keyboard input
 * becomes selection, box selection, dragging, resizing, creation, deletion, bookmarks and
 * clipboard edits. Screen X maps to time through the shared AudioTime and Zoom bindables, and the
 * horizontal centre stands for the current time. Edits write straight into
 * WorkingBeatmap.HitObjects, then call TriggerChange and usually ReloadNotes so every sprite
 * refreshes. The _noteMoving flag, together with the selector's mode and lock, decides which
 * handlers may act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Components;
using NorlaRix.Game.UI.Elements.Editor.Elements.Compose;
using NorlaRix.Game.UI.Elements.Editor.Elements.Compose.Bookmarks;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Menus;

public partial class ComposeMenu : EditorMenu, IKeyBindingHandler<PlatformAction>
{
    public Models.Beatmap? WorkingBeatmap { get; }
    public BindableDouble AudioTime { get; }
    public BindableInt BeatSnap { get; }
    /// <summary>
    /// Starts in Selecting and is handed to the selector and every track, so all of them read and
    /// write one shared mode.
    /// </summary>
    private Bindable<ComposeSelectorMode> CurrentMode { get; } = new(ComposeSelectorMode.Selecting);
    /// <summary>
    /// Mirrors the selector's lock toggle, and each generated note receives a loose-bound copy of
    /// it.
    /// </summary>
    public BindableBool BindableLock { get; } = new(false);
    public BindableFloat Zoom { get; }
    /// <summary>
    /// Replaced rather than mutated by Select, so callers holding an older list keep the old
    /// contents.
    /// </summary>
    public List<IEditorNote> SelectedNotes { get; private set; } = [];

    /// <summary>
    /// Subscribed to TimingInvalidation in Load, so raising it makes all four tracks invalidate
    /// their timing.
    /// </summary>
    public event Action? InvalidationRequested;

    private EditorTrack _topLeftTrack = null!;
    private EditorTrack _topRightTrack = null!;
    private EditorTrack _bottomRightTrack = null!;
    private EditorTrack _bottomLeftTrack = null!;

    /// <summary>
    /// Maps a hit object's (Direction, Position) pair to the lane that displays it; built in
    /// LoadTracks and used whenever a note must be placed in or moved between tracks.
    /// </summary>
    private Dictionary<(NoteDirection, NotePosition), EditorTrack> _tracks = null!;

    /// <summary>
    /// Time under the cursor when a box selection, note drag or resize began, computed with the
    /// same pixel-to-millisecond formula used throughout.
    /// </summary>
    private double _dragStartTime;
    private double _dragEndTime;
    /// <summary>
    /// True while notes are being dragged or a long note resized; Select, the note conversions and
    /// ResizeLongNoteStart do nothing while it is set.
    /// </summary>
    private bool _noteMoving;
    private Vector2 _dragEndLocalSpace;
    private Vector2 _dragStartLocalSpace;
    /// <summary>
    /// Non-null only between OnDragStart and OnDragEnd of a box selection; Update and
    /// UpdateSelectionTracking use it to tell whether a box drag is active.
    /// </summary>
    private Container? _selectorBox;

    private ComposeSelector _composeStateSelector = null!;

    private InputManager _inputManager = null!;

    /// <summary>
    /// Start time, direction and position of every selected note captured when a note drag begins,
    /// so EndNoteDragging can restore a note's lane after an invalid drop.
    /// </summary>
    private Dictionary<IEditorNote, (int StartTime, NoteDirection Direction, NotePosition Position)> _originStates = null!;
    /// <summary>
    /// Set with _noteMoving by ResizeLongNoteStart; Update uses it to keep resizing while audio
    /// moves under a still cursor.
    /// </summary>
    private bool _resizing;

    private BookmarksMenu _bookmarksMenu = null!;
    private HitsoundsMenu _hitsoundsMenu = null!;

    [Resolved]
    private AudioManager Audio { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    /// <summary>
    /// JSON of the copied hit objects; it is held only by this menu, not the system clipboard.
    /// </summary>
    private string _localClipboard = string.Empty;

    public ComposeMenu(Models.Beatmap beatmap, BindableDouble audioTime, BindableInt beatSnap, BindableFloat zoom)
    {
        WorkingBeatmap = beatmap;
        AudioTime = audioTime;
        BeatSnap = beatSnap;
        Zoom = zoom;

        // Clips the tracks, notes and selection box to this menu's bounds.
        Masking = true;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width = 2,
            Depth = -1,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        });

        // Tracks must exist before LoadNotes, which places notes directly into them.
        LoadTracks();
        LoadNotes();

        AddInternal(_composeStateSelector = new ComposeSelector(CurrentMode)
        {
            Depth = -1
        });
        // Any mode switch clears the selection; forceUnselect skips the Shift-add branch.
        _composeStateSelector.ModeChanged += mode => Select([], true);
        _composeStateSelector.ApplyChangeEvent += ApplyState;

        _composeStateSelector.LockChanged += b => BindableLock.Value = b;

        // The input manager is only obtainable once loaded; Select and Update read keyboard and
        // mouse state from it.
        OnLoadComplete += _ => { _inputManager = GetContainingInputManager(); };

        InvalidationRequested += TimingInvalidation;
        CurrentMode.ValueChanged += e =>
        {
            // Entering Composing from Selecting clears the selection. Select itself returns early
            // outside Selecting mode, so the selection is cleared while still allowed.
            if (e.NewValue == ComposeSelectorMode.Composing && e.OldValue == ComposeSelectorMode.Selecting)
            {
                Select([], true);
            }
        };
    }

    private void LoadTracks()
    {
        // The two lane pairs are centred on the quarter and three-quarter height lines. Each pair
        // leaves a 20-pixel gap: the upper lane's bottom sits 10 px above the line and the lower
        // lane's top 10 px below it.
        var y0 = DrawHeight * 0.25f;
        var y1 = DrawHeight * 0.75f;
        AddInternal(_topLeftTrack =
            new EditorTrack(
                new EditorTrack.TrackConstructionParameters
                {
                    WorkingBeatmap = WorkingBeatmap,
                    AudioTime = AudioTime,
                    BeatSnap = BeatSnap,
                    NotePosition = NotePosition.FIRST,
                    NoteDirection = NoteDirection.DEFAULT,
                    Zoom = Zoom,
                    ComposeSelectorModeBindable = CurrentMode
                })
            {
                Y = y0 - 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.BottomCentre
            });

        AddInternal(_topRightTrack =
            new EditorTrack(
                new EditorTrack.TrackConstructionParameters
                {
                    WorkingBeatmap = WorkingBeatmap,
                    AudioTime = AudioTime,
                    BeatSnap = BeatSnap,
                    NotePosition = NotePosition.FIRST,
                    NoteDirection = NoteDirection.INVERTED,
                    Zoom = Zoom,
                    ComposeSelectorModeBindable = CurrentMode
                })
            {
                Y = y0 + 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre
            });

        AddInternal(_bottomRightTrack = new EditorTrack(
                new EditorTrack.TrackConstructionParameters
                {
                    WorkingBeatmap = WorkingBeatmap,
                    AudioTime = AudioTime,
                    BeatSnap = BeatSnap,
                    NotePosition = NotePosition.SECOND,
                    NoteDirection = NoteDirection.INVERTED,
                    Zoom = Zoom,
                    ComposeSelectorModeBindable = CurrentMode
                })
            {
                Y = y1 - 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.BottomCentre
            }
        );

        AddInternal(_bottomLeftTrack = new EditorTrack(
                new EditorTrack.TrackConstructionParameters
                {
                    WorkingBeatmap = WorkingBeatmap,
                    AudioTime = AudioTime,
                    BeatSnap = BeatSnap,
                    NotePosition = NotePosition.SECOND,
                    NoteDirection = NoteDirection.DEFAULT,
                    Zoom = Zoom,
                    ComposeSelectorModeBindable = CurrentMode
                })
            {
                Y = y1 + 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre
            }
        );

        // Every lane forwards its note-creation request to CreateNote with its own direction and
        // position.
        _topLeftTrack.InvokeNoteEvent += CreateNote;
        _topRightTrack.InvokeNoteEvent += CreateNote;
        _bottomLeftTrack.InvokeNoteEvent += CreateNote;
        _bottomRightTrack.InvokeNoteEvent += CreateNote;

        // Key pairs match the lane layout: DEFAULT/FIRST top-left, INVERTED/FIRST top-right,
        // INVERTED/SECOND bottom-right, DEFAULT/SECOND bottom-left.
        _tracks = new Dictionary<(NoteDirection, NotePosition), EditorTrack>
        {
            { (NoteDirection.DEFAULT, NotePosition.FIRST), _topLeftTrack },
            { (NoteDirection.INVERTED, NotePosition.FIRST), _topRightTrack },
            { (NoteDirection.INVERTED, NotePosition.SECOND), _bottomRightTrack },
            { (NoteDirection.DEFAULT, NotePosition.SECOND), _bottomLeftTrack }
        };

        AddInternal(_bookmarksMenu = new BookmarksMenu(WorkingBeatmap, AudioTime)
        {
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.TopLeft
        });
        // A bookmark change both marks the map changed and raises InvalidationRequested, which
        // reaches TimingInvalidation on every track.
        _bookmarksMenu.TriggerChange += TriggerChange;
        _bookmarksMenu.TriggerChange += () => InvalidationRequested?.Invoke();

        AddInternal(_hitsoundsMenu = new HitsoundsMenu(WorkingBeatmap)
        {
            Anchor = Anchor.BottomRight,
            Origin = Anchor.TopRight
        });
        _hitsoundsMenu.ReloadHitsoundTrigger += ReloadHitsounds;
    }

    /// <summary>
    /// Makes each track reload its hitsounds, then shows a one-second success alert.
    /// </summary>
    private void ReloadHitsounds()
    {
        _topLeftTrack.ReloadHitsounds();
        _topRightTrack.ReloadHitsounds();
        _bottomLeftTrack.ReloadHitsounds();
        _bottomRightTrack.ReloadHitsounds();
        Overlays.ShowAlert(EditorStrings.HitsoundsReloaded, 1000, NotificationType.Success);
    }

    /// <summary>
    /// Begins a box selection with the left button, first forcing Selecting mode so that Select
    /// will accept the result.
    /// </summary>
    protected override bool OnDragStart(DragStartEvent e)
    {
        base.OnDragStart(e);
        if (e.Button != MouseButton.Left) return false;
        if (_composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting)
            _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;

        // A box drag never moves notes, so any leftover move state is cleared before selecting.
        _noteMoving = false;

        float centerX = DrawWidth / 2;

        var localSpaceMousePos = ToLocalSpace(e.ScreenSpaceMousePosition);

        // Pixels become milliseconds at (Zoom.MaxValue + 1 - Zoom.Value) ms per pixel. With
        // MaxValue 10 and Value 8 that is 3 ms/px; at AudioTime 5000 a cursor 100 px right of
        // centre gives 5300.
        _dragStartTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);
        _dragStartLocalSpace = localSpaceMousePos;

        AddInternal(_selectorBox = new Container
        {
            Masking = true,
            CornerRadius = 5,
            Colour = GameColors.Primary,
            BorderColour = Colour4.White,
            BorderThickness = 5,
            Alpha = 0,
            Children = [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Alpha = 0.2f
                }
            ]
        });

        // The box starts at the press point with no size; Update sets its position and size each
        // frame from there.
        _selectorBox.Position = localSpaceMousePos;

        _selectorBox.FadeIn(100);

        return true;
    }

    /// <summary>
    /// Records the cursor end point and its time, then recomputes which notes the box covers.
    /// </summary>
    protected override void OnDrag(DragEvent e)
    {
        _dragEndLocalSpace = ToLocalSpace(e.ScreenSpaceMousePosition);
        float centerX = DrawWidth / 2;
        _dragEndTime = AudioTime.Value + (_dragEndLocalSpace.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);

        UpdateSelectionTracking();

        base.OnDrag(e);
    }

    /// <summary>
    /// Selects every note whose lane centre lies between the box's top and bottom edges and whose
    /// time span meets the box's time range. It runs on each drag move and on every frame while
    /// audio plays, because the covered time moves with AudioTime.
    /// </summary>
    private void UpdateSelectionTracking()
    {
        if (_selectorBox == null) return;
        // The end time is recomputed from the stored pixel position so it follows playback even
        // when the mouse is still.
        _dragEndTime = AudioTime.Value + (_dragEndLocalSpace.X - DrawWidth / 2) * (Zoom.MaxValue + 1 - Zoom.Value);


        // Min/max ordering lets the box be dragged in any direction.
        var yStart = Math.Min(_dragStartLocalSpace.Y, _dragEndLocalSpace.Y);
        var yEnd = Math.Max(_dragStartLocalSpace.Y, _dragEndLocalSpace.Y);

        var startTime = Math.Min(_dragStartTime, _dragEndTime);
        var endTime = Math.Max(_dragStartTime, _dragEndTime);

        var selecteds = new List<IEditorNote>();

        // A lane counts as covered when the Y of its centre, in this menu's space, lies inside the
        // box.
        bool checkLocation(float point) => point >= yStart && point <= yEnd;

        // A note is kept when its start or end lies after startTime and its start or end lies
        // before endTime. The same filter is repeated for each of the four lanes.
        if (checkLocation(ToLocalSpace(_topLeftTrack.ScreenSpaceDrawQuad.Centre).Y))
            selecteds.AddRange(_topLeftTrack.GetNotes()
                                            .Where(s => (s.HitObject.StartTime > startTime
                                                         || s.HitObject.StartTime + s.HitObject.Length > startTime)
                                                        && (s.HitObject.StartTime < endTime
                                                            || s.HitObject.StartTime + s.HitObject.Length < endTime))
        );

        if (checkLocation(ToLocalSpace(_topRightTrack.ScreenSpaceDrawQuad.Centre).Y))
            selecteds.AddRange(_topRightTrack.GetNotes()
                                             .Where(s => (s.HitObject.StartTime > startTime
                                                          || s.HitObject.StartTime + s.HitObject.Length > startTime)
                                                         && (s.HitObject.StartTime < endTime
                                                             || s.HitObject.StartTime + s.HitObject.Length < endTime))
        );

        if (checkLocation(ToLocalSpace(_bottomLeftTrack.ScreenSpaceDrawQuad.Centre).Y))
            selecteds.AddRange(_bottomLeftTrack.GetNotes()
                                               .Where(s => (s.HitObject.StartTime > startTime
                                                            || s.HitObject.StartTime + s.HitObject.Length > startTime)
                                                           && (s.HitObject.StartTime < endTime
                                                               || s.HitObject.StartTime + s.HitObject.Length < endTime))
        );

        if (checkLocation(ToLocalSpace(_bottomRightTrack.ScreenSpaceDrawQuad.Centre).Y))
            selecteds.AddRange(_bottomRightTrack.GetNotes()
                                                .Where(s => (s.HitObject.StartTime > startTime
                                                             || s.HitObject.StartTime + s.HitObject.Length > startTime)
                                                            && (s.HitObject.StartTime < endTime
                                                                || s.HitObject.StartTime + s.HitObject.Length < endTime))
        );

        Select(selecteds);
    }

    /// <summary>
    /// Replaces or extends the selection and marks notes selected. It does nothing while notes are
    /// moving or when the mode is not Selecting. Holding Shift without forceUnselect adds to the
    /// current selection; otherwise it replaces it.
    /// </summary>
    public void Select(IEnumerable<IEditorNote> elements, bool forceUnselect = false)
    {
        if (_noteMoving) return;
        if (_composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting) return;

        // Snapshot of the previous selection, so only newly added notes get Select() called in the
        // Shift branch.
        var chk = SelectedNotes.ToList();

        if (_inputManager.CurrentState.Keyboard.ShiftPressed && forceUnselect is false)
        {
            var currentSelections = SelectedNotes.ToList();
            currentSelections.AddRange(elements);

            // Distinct drops notes chosen twice, keeping the first occurrence's order.
            SelectedNotes = currentSelections.Distinct().ToList();

            SelectedNotes.ForEach(s =>
            {
                if (!chk.Contains(s))
                {
                    s.Select();
                }
            });
        }
        else
        {
            // Old notes are deselected before the list is replaced, so no sprite stays
            // highlighted.
            SelectedNotes.ForEach(s => { s.Deselect(); });

            SelectedNotes = elements.ToList();

            SelectedNotes.ForEach(s => { s.Select(); });

            // Unless locked, the label of the selected note that ends latest is shown, but only
            // when that note is a short note. An empty selection gives null from MaxBy and shows
            // nothing.
            if (!_composeStateSelector.Locked && SelectedNotes.MaxBy(s => s.HitObject.StartTime + s.HitObject.Length)
                    is ShortNoteEditorSprite shortNote)
            {
                shortNote.Label.Show();
            }
        }

        // Lets the selector's controls reflect the state of the new selection.
        _composeStateSelector.GetStateFromSelection(SelectedNotes);
    }

    /// <summary>
    /// Applies a state from the selector to every selected note, and reports a change only when at
    /// least one note was affected.
    /// </summary>
    public void ApplyState(NoteStateApply state)
    {
        foreach (var selectedNote in SelectedNotes)
        {
            selectedNote.ApplyState(state);
        }

        if (SelectedNotes.Count > 0)
            TriggerChange();
    }

    /// <summary>
    /// A plain click on empty space clears the selection and closes both side menus.
    /// </summary>
    protected override bool OnClick(ClickEvent e)
    {
        Select([], true);
        _bookmarksMenu.Hide();
        _hitsoundsMenu.Hide();

        return true;
    }

    protected override void OnDragEnd(DragEndEvent e)
    {
        // The box fades out before it is removed; clearing the field at once ends box tracking in
        // Update.
        _selectorBox?.FadeOut(100d).Expire(false);
        _selectorBox = null;
        base.OnDragEnd(e);
    }

    protected override void Update()
    {
        base.Update();

        // Recomputes the box every frame, inverting the time mapping for its start edge: x =
        // centerX + (startTime - AudioTime) / msPerPixel. The start edge stays fixed to its time
        // while playback scrolls, and the end edge stays at the cursor.
        if (_selectorBox != null)
        {
            float centerX = DrawWidth / 2;
            double offsetStart = _dragStartTime - AudioTime.Value;

            double startPos = centerX + offsetStart / (Zoom.MaxValue + 1 - Zoom.Value);

            var vec = new Vector2((float)startPos, _dragStartLocalSpace.Y);

            var vec2 = _dragEndLocalSpace;

            _selectorBox.Position = new Vector2(Math.Min(vec.X, vec2.X), Math.Min(vec.Y, vec2.Y));
            _selectorBox.Size = new Vector2(Math.Abs(vec.X - vec2.X), Math.Abs(vec.Y - vec2.Y));
        }

        // While audio plays, the box selection is refreshed each frame because the times under the
        // box change.
        if (Audio.IsRunning) UpdateSelectionTracking();

        // During a single long-note resize, a synthetic drag event with the current mouse position
        // as its down position is fed to ResizeLongNote each frame. That is the position
        // ResizeLongNote reads, so the length follows playback.
        if (!_composeStateSelector.Locked && _resizing && _noteMoving && SelectedNotes.Count == 1 &&
            SelectedNotes[0] is LongNoteEditorSprite sprite)
        {
            ResizeLongNote(sprite,
                new DragEvent(_inputManager.CurrentState, MouseButton.Left, _inputManager.CurrentState.Mouse.Position,
                    null));
        }
    }

    /// <summary>
    /// Builds a sprite for each hit object in the lane that matches its direction and position; any
    /// pair not listed falls to the bottom-right lane.
    /// </summary>
    public void LoadNotes()
    {
        foreach (var hitObject in WorkingBeatmap!.HitObjects)
        {
            EditorTrack track;

            if (hitObject.Direction == NoteDirection.DEFAULT && hitObject.Position == NotePosition.FIRST)
                track = _topLeftTrack;
            else if (hitObject.Direction == NoteDirection.INVERTED && hitObject.Position == NotePosition.FIRST)
                track = _topRightTrack;
            else if (hitObject.Direction == NoteDirection.DEFAULT && hitObject.Position == NotePosition.SECOND)
                track = _bottomLeftTrack;
            else
                track = _bottomRightTrack;

            GenerateEditorNoteFromHitObject(hitObject, track);
        }
    }

    /// <summary>
    /// Creates the short or long sprite for a hit object, adds it to the given track and wires its
    /// events back to this menu. Types other than SHORT and LONG throw.
    /// </summary>
    private IEditorNote GenerateEditorNoteFromHitObject(HitObject hitObject, EditorTrack targetTrack)
    {
        IEditorNote note;
        // Each note receives loose-bound bindables for time and lock, so it follows playback and
        // the lock toggle.
        var clonedTime = AudioTime.CreateLooseBound();
        var clonedLock = BindableLock.CreateLooseBound();

        switch (hitObject.Type)
        {
            case NoteType.SHORT:
                var shortEditorSprite = new ShortNoteEditorSprite(WorkingBeatmap!, hitObject, clonedTime, clonedLock);
                targetTrack.AddNote(shortEditorSprite);
                note = shortEditorSprite;

                if (note is ShortNoteEditorSprite sNote)
                    sNote.ConvertToLongNoteEvent += ShortNoteToLongNote;

                break;
            case NoteType.LONG:
                var longEditorSprite = new LongNoteEditorSprite(WorkingBeatmap!, hitObject, clonedTime, clonedLock);
                targetTrack.AddNote(longEditorSprite);
                note = longEditorSprite;

                // Long notes report resize start, move and end, which drive ResizeLongNoteStart,
                // ResizeLongNote and ResizeLongNoteEnd.
                longEditorSprite.ResizeStartEvent += ResizeLongNoteStart;
                longEditorSprite.ResizeEndEvent += ResizeLongNoteEnd;
                longEditorSprite.ResizeEvent += ResizeLongNote;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Clicking a note forces Selecting mode first, because Select ignores calls in any other
        // mode.
        note.TriggerSelect += el =>
        {
            if (_composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting)
                _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;

            Select([el]);
        };

        note.StartNoteDragging += StartNoteDragging;
        note.NoteDragging += NoteDragging;
        note.EndDragging += EndNoteDragging;

        // A note's global reload request refreshes every sprite and also marks the map changed.
        note.TriggerGlobalReload += ReloadNotes;
        note.TriggerGlobalReload += TriggerChange;

        return note;
    }

    /// <summary>
    /// Default scrolling snaps to the current beat subdivision.
    /// </summary>
    public override void OnScrollBehaviour(float scroll)
    {
        OnScrollBehaviour(scroll, false);
    }

    /// <summary>
    /// Rebuilds all sprites from WorkingBeatmap after outside changes. Mode is forced to Selecting
    /// and the selection cleared first, so no stale sprite stays selected.
    /// </summary>
    public override void RefreshMapFromSource()
    {
        _composeStateSelector.BindableComposeMode.Value = ComposeSelectorMode.Selecting;
        Select([], true);
        foreach (var track in _tracks.Values)
            track.ClearNotes();

        foreach (var hitObject in WorkingBeatmap!.HitObjects)
        {
            _ = GenerateEditorNoteFromHitObject(hitObject, _tracks[(hitObject.Direction, hitObject.Position)]);
        }

        _bookmarksMenu.ReloadBookmarks();
    }

    /// <summary>
    /// Seeks the track by whole snap steps. BeatSnap 9 and 10 stand for 12 and 16 subdivisions, and
    /// ignoreSubBeat uses whole beats.
    /// </summary>
    public void OnScrollBehaviour(float scroll, bool ignoreSubBeat)
    {
        var bpm = WorkingBeatmap!.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);
        int subDivision = ignoreSubBeat ? 1 : BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        };

        // Milliseconds per step. At 120 BPM with snap 4 this is 60000 / 120 / 4 = 125, so one
        // scroll unit moves 125 ms before snapping; with ignoreSubBeat it moves 500 ms.
        var mspf = 60000f / bpm.BPM / subDivision;

        // The target is snapped to the nearest subdivision of the BPM section active at the
        // current time.
        var value = bpm.FindNearestSubBeat(AudioTime.Value + scroll * mspf, subDivision);

        Audio.CurrentTrack!.Seek(value);
    }

    /// <summary>
    /// Handles the editor's single-key shortcuts. Keys that break out of the switch fall through to
    /// the selector's own shortcuts, which run only in Selecting mode.
    /// </summary>
    protected override bool OnKeyDown(KeyDownEvent e)
    {
        base.OnKeyDown(e);

        switch (e.Key)
        {
            case Key.Right:
            case Key.D:
                // Right/D and Left/A seek forward or back; Shift moves whole beats, and with Ctrl
                // held the key is consumed without seeking.
                if(!e.ControlPressed)
                    OnScrollBehaviour(1, e.ShiftPressed);
                return true;

            case Key.Left:
            case Key.A:
                if(!e.ControlPressed)
                    OnScrollBehaviour(-1, e.ShiftPressed);
                return true;

            case Key.C:
                if (!e.ControlPressed)
                {
                    // C clears the selection while still in Selecting mode, then switches to
                    // Composing.
                    Select([], true);
                    _composeStateSelector.CurrentMode = ComposeSelectorMode.Composing;
                    return true;
                }

                break;

            case Key.S:
                if (e.ControlPressed)
                    return false;
                _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;
                return true;

            case Key.H:
                if (e.ControlPressed)
                {
                    // The side menu's visibility is judged by its main container's alpha: Ctrl+H
                    // opens it unless it is fully shown, and closes it when it is.
                    if (_hitsoundsMenu.MainContainer.Alpha < 1)
                    {
                        _hitsoundsMenu.Show();
                    }
                    else
                    {
                        _hitsoundsMenu.Hide();
                    }

                    return true;
                }

                // H alone reloads the hitsound menu's data and then every track's hitsounds.
                _hitsoundsMenu.ReloadHitSounds();
                ReloadHitsounds();
                return true;

            case Key.B:
                // Held-down repeats are swallowed so one press adds at most one bookmark.
                if (e.Repeat) return true;
                if (e.ControlPressed)
                {
                    if (_bookmarksMenu.MainContainer.Alpha < 1)
                    {
                        _bookmarksMenu.Show();
                    }
                    else
                    {
                        _bookmarksMenu.Hide();
                    }

                    return true;
                }


                // Bookmarks are stored in whole milliseconds; the current time is added only if
                // not already present, and the list is kept sorted.
                if (!WorkingBeatmap!.Bookmarks.Contains((int)AudioTime.Value))
                    WorkingBeatmap.Bookmarks.Add((int)AudioTime.Value);

                WorkingBeatmap.Bookmarks.Sort();

                _bookmarksMenu.ReloadBookmarks();

                InvalidationRequested?.Invoke();
                break;
        }

        return CurrentMode.Value == ComposeSelectorMode.Selecting && _composeStateSelector.KeyShortcuts(e);
    }

    /// <summary>
    /// Handles platform actions. Delete is consumed here; select-all, copy, paste and cut return
    /// false so the event is not marked handled.
    /// </summary>
    public bool OnPressed(KeyBindingPressEvent<PlatformAction> e)
    {
        var action = e.Action;
        switch (action)
        {
            case PlatformAction.Delete:

                // When locked, delete is consumed but changes nothing.
                if (_composeStateSelector.Locked) return true;

                // Iterates over a copy because the loop removes items from the beatmap's list.
                foreach (var note in SelectedNotes.ToArray())
                {
                    WorkingBeatmap!.HitObjects.Remove(note.HitObject);
                    note.Expire(false);
                }

                TriggerChange();
                ReloadNotes();
                return true;

            case PlatformAction.SelectAll:
                // Selection still goes through Select, so Shift adds all notes to the current
                // selection.
                Select(AllElements);
                break;

            case PlatformAction.Copy:
                Copy();
                break;

            case PlatformAction.Paste:
                Paste();
                break;

            case PlatformAction.Cut:
                Cut();
                break;
        }

        return false;
    }

    /// <summary>
    /// Start time of the earliest copied note, used by Paste to keep relative offsets.
    /// </summary>
    private int _copyStart;

    /// <summary>
    /// Stores the selected hit objects as JSON and records the earliest start. An empty selection
    /// leaves the previous clipboard untouched.
    /// </summary>
    public void Copy()
    {
        if (SelectedNotes.Count == 0)
            return;

        _copyStart = SelectedNotes.OrderBy(s => s.HitObject.StartTime).First().HitObject.StartTime;

        _localClipboard = JsonConvert.SerializeObject(SelectedNotes.Select(s => s.HitObject).ToArray());
    }

    /// <summary>
    /// Deserialises fresh hit objects from the clipboard and shifts them so the earliest copied
    /// note lands on the current time. Notes copied at 1000 and 1500 and pasted at 4000 go to 4000
    /// and 4500.
    /// </summary>
    public void Paste()
    {
        var data = JsonConvert.DeserializeObject<HitObject[]>(_localClipboard);
        if (data == null) return;
        var selectedNotes = new List<IEditorNote>();

        foreach (var hitObject in data)
        {
            hitObject.StartTime -= _copyStart;
            hitObject.StartTime += (int)AudioTime.Value;

            // A pasted note that collides with existing notes on its lane is skipped, while the
            // others are still added.
            if (!EditorUtils.CheckNotePosition(WorkingBeatmap!.HitObjects, hitObject.StartTime,
                    hitObject.StartTime + hitObject.Length, hitObject.Position, hitObject.Direction)) continue;

            WorkingBeatmap!.HitObjects.Add(hitObject);
            selectedNotes.Add(GenerateEditorNoteFromHitObject(hitObject, _tracks[(hitObject.Direction, hitObject.Position)]));
        }

        // The pasted notes become the selection, subject to Select's mode and Shift rules.
        Select(selectedNotes);
        TriggerChange();
        ReloadNotes();
    }

    /// <summary>
    /// Asks every note sprite in all four lanes to refresh itself after the beatmap changed.
    /// </summary>
    private void ReloadNotes()
    {
        foreach (var editorNote in AllElements)
            editorNote.Reload();
    }

    /// <summary>
    /// Copies the selection first so the clipboard holds it, then removes those hit objects from
    /// the beatmap and expires their sprites.
    /// </summary>
    public void Cut()
    {
        Copy();

        foreach (var editorNote in SelectedNotes)
        {
            WorkingBeatmap!.HitObjects.Remove(editorNote.HitObject);
            editorNote.Expire();
        }

        TriggerChange();
    }

    /// <summary>
    /// All note sprites from the four lanes, read lazily each time it is enumerated.
    /// </summary>
    private IEnumerable<IEditorNote> AllElements => _bottomLeftTrack.GetNotes()
                                                                    .Concat(_bottomRightTrack.GetNotes())
                                                                    .Concat(_topLeftTrack.GetNotes())
                                                                    .Concat(_topRightTrack.GetNotes());

    public void OnReleased(KeyBindingReleaseEvent<PlatformAction> e)
    {
    }

    /// <summary>
    /// Tells all four lanes that timing data changed, for example after a bookmark change.
    /// </summary>
    public void TimingInvalidation()
    {
        _bottomLeftTrack.InvalidateTiming();
        _topLeftTrack.InvalidateTiming();
        _bottomRightTrack.InvalidateTiming();
        _topRightTrack.InvalidateTiming();
    }

    /// <summary>
    /// Begins moving notes. Unless locked, a note outside the selection becomes the sole selection,
    /// and the origin time and lane of every selected note are recorded.
    /// </summary>
    public void StartNoteDragging(IEditorNote note, Vector2 screenSpace)
    {
        if (_composeStateSelector.Locked) return;

        if (!SelectedNotes.Contains(note))
        {
            Select([note]);
        }

        float centerX = DrawWidth / 2;

        Vector2 localSpaceMousePos = ToLocalSpace(screenSpace);

        // Same pixel-to-millisecond mapping as OnDragStart, taken at the grab point.
        _dragStartTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);
        _dragStartLocalSpace = localSpaceMousePos;

        _noteMoving = true;
        _originStates = SelectedNotes
                        .ToDictionary(s => s,
                            s => (s.HitObject.StartTime, s.HitObject.Direction, s.HitObject.Position));
    }

    /// <summary>
    /// Previews a note drag. Each selected note is shifted by the time moved since the grab and
    /// snapped, and a single note may also switch lanes by vertical position. Collisions turn notes
    /// red without changing the beatmap.
    /// </summary>
    public void NoteDragging(IEditorNote note, Vector2 screenSpace)
    {
        if (!_noteMoving || CurrentMode.Value == ComposeSelectorMode.Composing) return;

        float centerX = DrawWidth / 2;

        var localSpaceMousePos = ToLocalSpace(screenSpace);

        _dragEndTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);

        var mspDifference = _dragEndTime - _dragStartTime;

        _dragEndLocalSpace = localSpaceMousePos;

        foreach (var selectedNote in SelectedNotes)
        {
            // Example: a note at 2000 dragged 90 ms right is snapped from 2090 to the nearest
            // subdivision of the BPM section active at 2090.
            var startTime = selectedNote.HitObject.StartTime + mspDifference;

            double nearest = EditorExtensions.FindNearestSubBeat(
                WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(startTime), startTime, BeatSnap.Value);

            var chk = selectedNote as Drawable;
            // Only the sprite is moved, to the snapped time as a fraction of AudioTime.MaxValue;
            // StartTime is written in EndNoteDragging.
            chk!.MoveToX((float)(nearest / AudioTime.MaxValue), 100, Easing.OutQuint);

            if (SelectedNotes.Count == 1)
            {
                (NoteDirection, NotePosition) curr = (note.HitObject.Direction, note.HitObject.Position);
                (NoteDirection, NotePosition) old = (_originStates[note].Direction, _originStates[note].Position);

                (NoteDirection, NotePosition) notePos;
                // Height is split into four bands matching the lanes, top to bottom. With
                // DrawHeight 400 and cursor Y 250, 250 / 100 = 2.5 falls in the third band,
                // INVERTED/SECOND.
                switch (localSpaceMousePos.Y / (DrawHeight / 4))
                {
                    case < 1:
                        notePos = (NoteDirection.DEFAULT, NotePosition.FIRST);
                        break;
                    case < 2:
                        notePos = (NoteDirection.INVERTED, NotePosition.FIRST);
                        break;
                    case < 3:
                        notePos = (NoteDirection.INVERTED, NotePosition.SECOND);
                        break;
                    default:
                        notePos = (NoteDirection.DEFAULT, NotePosition.SECOND);
                        break;
                }

                if (curr.Item1 != notePos.Item1 || curr.Item2 != notePos.Item2)
                {
                    foreach (var track in _tracks.Values)
                    {
                        // The note still belongs to its original track, so that track gets depth 0
                        // and the others 1, drawing it in front while the note hovers over another
                        // lane.
                        ChangeChildDepth(track, _tracks[old] == track ? 0 : 1);
                    }

                    // Y is an offset from the original track's centre to the target lane's centre,
                    // because the sprite is still a child of the original track.
                    chk.MoveToY(ToLocalSpace(_tracks[notePos].ScreenSpaceDrawQuad.Centre).Y -
                                ToLocalSpace(_tracks[old].ScreenSpaceDrawQuad.Centre).Y, 100, Easing.None);
                    // The hit object's lane is updated now so the collision check and
                    // EndNoteDragging see the target lane.
                    note.HitObject.Direction = notePos.Item1;
                    note.HitObject.Position = notePos.Item2;
                }
            }

            // The check is given every selected hit object, passed in the overload that also takes
            // the selection, so moving notes are judged against the rest of the map.
            if (!EditorUtils.CheckNotePosition(WorkingBeatmap!.HitObjects, nearest,
                    nearest + selectedNote.HitObject.Length, selectedNote.HitObject.Position,
                    selectedNote.HitObject.Direction, SelectedNotes.Select(s => s.HitObject)))
                chk.FadeColour(Colour4.Red, 100, Easing.OutQuint);
            else chk.FadeColour(Colour4.White, 100, Easing.OutQuint);
        }
    }

    /// <summary>
    /// Commits or reverts a note drag. Notes whose snapped target collides return to their stored
    /// time and lane; the others take the snapped time, and a single note that changed lanes is
    /// moved to its new track.
    /// </summary>
    public void EndNoteDragging(IEditorNote note, Vector2 screenSpace)
    {
        if(!_noteMoving) return;
        
        _noteMoving = false;

        // Uses the last end time recorded by NoteDragging, so the commit matches the final
        // preview.
        var mspDifference = _dragEndTime - _dragStartTime;

        foreach (var selectedNote in SelectedNotes)
        {
            var startTime = selectedNote.HitObject.StartTime + mspDifference;

            double nearest = EditorExtensions.FindNearestSubBeat(
                WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(startTime), startTime, BeatSnap.Value);

            var chk = selectedNote as Drawable;

            if (!EditorUtils.CheckNotePosition(WorkingBeatmap!.HitObjects, nearest,
                    nearest + selectedNote.HitObject.Length, selectedNote.HitObject.Position,
                    selectedNote.HitObject.Direction, SelectedNotes.Select(s => s.HitObject)))
            {
                chk!.MoveToY(0, 100, Easing.OutQuint);

                if (SelectedNotes.Count == 1)
                {
                    // A single note's lane was changed during the preview, so the recorded origin
                    // lane is restored.
                    var val = _originStates[selectedNote];
                    note.HitObject.Direction = val.Direction;
                    note.HitObject.Position = val.Position;
                }

                chk.FadeColour(Colour4.White, 100, Easing.OutQuint);
                // StartTime is still the original, so this slides the sprite back to where it
                // began.
                chk.MoveToX((float)(selectedNote.HitObject.StartTime / AudioTime.MaxValue), 100, Easing.None);
            }
            else
            {
                chk!.MoveToX((float)(nearest / AudioTime.MaxValue), 100, Easing.OutQuint);
                // StartTime is an int, so the snapped time is rounded.
                selectedNote.HitObject.StartTime = (int)Math.Round(nearest);
                if (SelectedNotes.Count == 1)
                {
                    var input = (note.HitObject.Direction, note.HitObject.Position);
                    var orgState = _originStates[selectedNote];
                    var states = (orgState.Direction, orgState.Position);
                    var chkData = (note.HitObject.Direction, note.HitObject.Position);

                    if (states != chkData)
                    {
                        // The note is re-parented only if removing it from its origin track
                        // succeeds; Y resets to 0 because it now sits at its own track's centre.
                        if (_tracks[states].RemoveNote(note, false))
                            _tracks[input].AddNote(note);

                        chk.Y = 0;
                        note.HitObject.Direction = input.Item1;
                        note.HitObject.Position = input.Item2;
                    }
                }
            }
        }

        TriggerChange();
        ReloadNotes();
    }

    /// <summary>
    /// Extends a short note into a long one lasting one snap step. If that length would collide,
    /// the type is restored and an error alert shown.
    /// </summary>
    public void ShortNoteToLongNote(ShortNoteEditorSprite shortNote)
    {
        if (_composeStateSelector.Locked || _noteMoving) return;
        
        var hitObject = shortNote.HitObject;
        hitObject.Type = NoteType.LONG;

        var bpm = WorkingBeatmap!.GetBPMChanges().GetBPMChangeAt(hitObject.StartTime).BPM;

        var stepType = BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        };
        
        // Length is one snap step: at 120 BPM and snap 4, 60000 / (120 * 4) = 125 ms; BeatSnap 9
        // and 10 count as 12 and 16 steps.
        int length = (int)(60000f / (bpm * stepType));
        
        if (!EditorUtils.CheckNotePosition(WorkingBeatmap!.HitObjects, hitObject.StartTime,
                hitObject.StartTime + length, hitObject.Position, hitObject.Direction, [hitObject]))
        {
            hitObject.Type = NoteType.SHORT;
            Overlays.ShowAlert(EditorStrings.CannotExpend, 5000, NotificationType.Error);
            return;
        }
        
        hitObject.Length = length;

        var track = _tracks[(hitObject.Direction, hitObject.Position)];

        // The short sprite is removed, and a new long sprite is built for the same hit object so
        // it gets the long-note resize hooks.
        track.RemoveNote(shortNote, true);

        var note = GenerateEditorNoteFromHitObject(hitObject, track);
        
        Select([note]);

        TriggerChange();
        ReloadNotes();
    }

    /// <summary>
    /// Turns a long note back into a short one by clearing its length and rebuilding its sprite. It
    /// is reached when a resize ends at zero or negative length.
    /// </summary>
    public void LongNoteToShortNote(LongNoteEditorSprite longNote)
    {
        if (_composeStateSelector.Locked || _noteMoving) return;
        
        var hitObject = longNote.HitObject;
        hitObject.Length = 0;
        hitObject.Type = NoteType.SHORT;

        var track = _tracks[(hitObject.Direction, hitObject.Position)];

        track.RemoveNote(longNote, true);

        var note = GenerateEditorNoteFromHitObject(hitObject, track);
        
        Select([note]);

        TriggerChange();
        ReloadNotes();
    }

    /// <summary>
    /// Begins resizing a long note's end; it shares _noteMoving with note dragging so the two
    /// cannot run at once.
    /// </summary>
    public void ResizeLongNoteStart(LongNoteEditorSprite sprite, DragStartEvent e)
    {
        if (_noteMoving || _composeStateSelector.Locked) return;
        
        _noteMoving = true;
        _resizing = true;

        float centerX = DrawWidth / 2;

        Vector2 localSpaceMousePos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);

        _dragStartTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);

        _dragStartLocalSpace = localSpaceMousePos;
    }

    /// <summary>
    /// Previews a resize. The new end is the cursor time, clamped to not precede the start and
    /// snapped to the BPM section active there, and the width follows it. A collision turns the
    /// sprite red, checked against the map without this note.
    /// </summary>
    public void ResizeLongNote(LongNoteEditorSprite sprite, DragEvent e)
    {
        if (_composeStateSelector.Locked) return;
        
        float centerX = DrawWidth / 2;

        Vector2 localSpaceMousePos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);

        _dragEndTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);

        _dragEndLocalSpace = localSpaceMousePos;

        // A cursor left of the note's start clamps to zero extra length.
        double timeDifference = Math.Max(_dragEndTime - sprite.HitObject.StartTime, 0);

        // Example: start 1000, cursor time 1310, 120 BPM and snap 4 snap the end to 1375, giving a
        // length of 375.
        double nearest = WorkingBeatmap!.GetBPMChanges()
                                        .GetBPMChangeAt(sprite.HitObject.StartTime + timeDifference)
                                        .FindNearestSubBeat(sprite.HitObject.StartTime + timeDifference,
                                            BeatSnap.Value) - sprite.HitObject.StartTime;

        sprite.Width = (float)(nearest / AudioTime.MaxValue);
        if (!EditorUtils.CheckNotePosition(WorkingBeatmap.HitObjects, sprite.HitObject.StartTime,
                sprite.HitObject.StartTime + nearest, sprite.HitObject.Position, sprite.HitObject.Direction,
                [sprite.HitObject]))
            sprite.FadeColour(Colour4.Red, 100);
        else
            sprite.FadeColour(Colour4.White, 100);
    }

    /// <summary>
    /// Finishes a resize. A snapped length of zero or less converts the note to a short note; a
    /// colliding end restores the stored length's width; otherwise the new length is saved.
    /// </summary>
    public void ResizeLongNoteEnd(LongNoteEditorSprite sprite, DragEndEvent e)
    {
        if (_composeStateSelector.Locked) return;
        
        _noteMoving = false;
        _resizing = false;

        float centerX = DrawWidth / 2;

        Vector2 localSpaceMousePos = ToLocalSpace(e.ScreenSpaceMousePosition);

        _dragEndTime = AudioTime.Value + (localSpaceMousePos.X - centerX) * (Zoom.MaxValue + 1 - Zoom.Value);

        _dragEndLocalSpace = localSpaceMousePos;

        double timeDifference = Math.Max(_dragEndTime - sprite.HitObject.StartTime, 0);

        double nearest = WorkingBeatmap!.GetBPMChanges()
                                        .GetBPMChangeAt(sprite.HitObject.StartTime + timeDifference)
                                        .FindNearestSubBeat(sprite.HitObject.StartTime + timeDifference,
                                            BeatSnap.Value) - sprite.HitObject.StartTime;

        if (nearest <= 0)
        {
            LongNoteToShortNote(sprite);
            
            return;
        }

        sprite.FadeColour(Colour4.White, 100);

        // On collision the stored Length is unchanged, so only the width is reset.
        if (!EditorUtils.CheckNotePosition(WorkingBeatmap.HitObjects, sprite.HitObject.StartTime,
                sprite.HitObject.StartTime + nearest, sprite.HitObject.Position, sprite.HitObject.Direction,
                [sprite.HitObject]))
            sprite.Width = (float)(sprite.HitObject.Length / AudioTime.MaxValue);
        else
        {
            sprite.HitObject.Length = (int)nearest;
            sprite.Width = (float)(nearest / AudioTime.MaxValue);
        }
        
        ReloadNotes();
        TriggerChange();
    }

    /// <summary>
    /// Creates a hit object from a lane's request using the selector's current hitsound, group,
    /// volume and velocity for both ends, then shows it in that lane.
    /// </summary>
    private void CreateNote(int start, int length, NoteDirection direction, NotePosition position)
    {
        var hitObject = new HitObject
        {
            StartTime = start,
            Length = length <= 20 ? 0 : length,
            Position = position,
            Type = length < 20 ? NoteType.SHORT : NoteType.LONG,
            Direction = direction,

            StartHitSound = _composeStateSelector.CurrentState.HitSound,
            StartHitSoundGroup = _composeStateSelector.CurrentState.HitSoundGroup,
            StartHitSoundVolume = _composeStateSelector.CurrentState.HitSoundVolume,

            EndHitSound = _composeStateSelector.CurrentState.HitSound,
            EndHitSoundVolume = _composeStateSelector.CurrentState.HitSoundVolume,
            EndHitSoundGroup = _composeStateSelector.CurrentState.HitSoundGroup,

            Speed = _composeStateSelector.CurrentState.Velocity
        };

        WorkingBeatmap!.HitObjects.Add(hitObject);
        // The beatmap's hit objects are kept ordered by start time after each insertion.
        WorkingBeatmap.HitObjects.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));

        GenerateEditorNoteFromHitObject(hitObject, _tracks[(direction, position)]);
        TriggerChange();
        ReloadNotes();
    }
}
