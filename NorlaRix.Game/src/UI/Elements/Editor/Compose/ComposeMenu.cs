/*
 * Hosts the beat-map compose editor: four note tracks, box selection, note dragging between
 * tracks, long-note resizing, clipboard actions, bookmarks and keyboard shortcuts, all acting on
 * the shared WorkingBeatmap. Each user action changes the beatmap's HitObjects list first and then
 * rebuilds or reloads the matching editor sprites, finishing with TriggerChange and usually
 * ReloadNotes. Screen X is turned into time from the current AudioTime, the half-width centre line
 * and the zoom factor, and that same formula is used by selection, dragging and resizing. The drag
 * start and end times, the _noteMoving and _resizing flags and _originStates are shared across
 * these gestures, so only one of them can be in progress at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.Editor.Compose.Bookmarks;
using NorlaRix.Game.UI.Elements.Editor.Compose.Components;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Compose
{
    public partial class ComposeMenu : EditorMenu, IKeyBindingHandler<PlatformAction>
    {
        /// <summary>
        /// Raised when bookmarks change; Load subscribes TimingInvalidation, so each raise makes
        /// all four tracks invalidate their timing.
        /// </summary>
        public event Action? InvalidationRequested;
        
        private EditorTrack _topLeftTrack = null!;
        private EditorTrack _topRightTrack = null!;
        private EditorTrack _bottomRightTrack = null!;
        private EditorTrack _bottomLeftTrack = null!;

        /// <summary>
        /// Maps a (direction, position) pair to its track, so a hit object can be routed straight
        /// to its track from its own Direction and Position fields; it holds exactly the four
        /// tracks built in LoadTracks.
        /// </summary>
        private Dictionary<(NoteDirection NoteDirection, NotePosition Position), EditorTrack> _tracks = null!;
        
        /// <summary>
        /// Drag times in milliseconds, derived from screen X; they are shared by box selection,
        /// note moving and long-note resizing, and each gesture overwrites them when it starts.
        /// </summary>
        private double _dragStartTime;
        private double _dragEndTime;
        /// <summary>
        /// True while notes are being moved or a long note resized; Select, ShortNoteToLongNote,
        /// LongNoteToShortNote and ResizeLongNoteStart all do nothing while it is set.
        /// </summary>
        private bool _noteMoving;
        private Vector2 _dragEndLocalSpace;
        private Vector2 _dragStartLocalSpace;
        
        /// <summary>
        /// Non-null only between OnDragStart and OnDragEnd; Update and UpdateSelectionTracking use
        /// that null check to know whether a box selection is active.
        /// </summary>
        private Container? _selectorBox;
        
        public Beatmap WorkingBeatmap { get; }
        
        public BindableDouble AudioTime { get; }
        public BindableInt BeatSnap { get; }
        
        public BindableFloat Zoom { get; }
        
        /// <summary>
        /// Starts in Selecting mode; it is passed to the selector and to every track, so they all
        /// see the same mode.
        /// </summary>
        private Bindable<ComposeSelectorMode> CurrentMode { get; } = new(ComposeSelectorMode.Selecting);
        /// <summary>
        /// Each note sprite gets a bound copy of this flag, so toggling the selector lock reaches
        /// every note.
        /// </summary>
        public BindableBool BindableLock { get; } = new(false);
        
        private ComposeSelector _composeStateSelector = null!;
        private InputManager _inputManager = null!;

        /// <summary>
        /// Replaced with a new list on every selection change instead of being edited in place;
        /// Copy, Cut, delete, drag and state application all work on its current contents.
        /// </summary>
        public List<IEditorNote> SelectedNotes { get; private set; } = [];

        [Resolved]
        private AudioManager Audio { get; set; } = null!;
        
        /// <summary>
        /// JSON of the last copied hit objects; empty until the first Copy.
        /// </summary>
        private string _localClipboard = string.Empty;
        /// <summary>
        /// Start time, direction and position of each selected note, captured when a drag begins so
        /// a rejected single-note move can be put back.
        /// </summary>
        private Dictionary<IEditorNote, (int start, NoteDirection noteDirection, NotePosition notePosition)>?
            _originStates;
        /// <summary>
        /// Set together with _noteMoving while a long note is being resized; Update keeps resizing
        /// every frame while both are set.
        /// </summary>
        private bool _resizing;
        [Resolved]
        private OverlayManager Overlays { get; set; } = null!;
        private BookmarksMenu _bookmarksMenu = null!;
        private HitsoundsMenu _hitsoundsMenu = null!;
        
        public ComposeMenu(Beatmap beatmap, BindableDouble audioTime, BindableInt beatSnap, BindableFloat zoom)
        {
            WorkingBeatmap = beatmap;
            AudioTime = audioTime;
            BeatSnap = beatSnap;
            Zoom = zoom;
            
            Masking = true;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // A 2-pixel vertical line at the centre, drawn in front of the tracks; the centre is
            // the current AudioTime in every X-to-time conversion below.
            AddInternal(new Box { RelativeSizeAxes = Axes.Y, Width = 2, Depth = -1, Anchor = Anchor.Centre, Origin = Anchor.Centre });
            // Tracks must exist before LoadNotes, which places each note into one of them.
            LoadTracks();
            LoadNotes();

            AddInternal(_composeStateSelector = new ComposeSelector(CurrentMode) { Depth = -1 });
            
            // Any mode change clears the selection.
            _composeStateSelector.ModeChanged += _ => { Select([], true); };
            _composeStateSelector.ApplyChangeEvent += ApplyState;
            _composeStateSelector.LockChanged += b => { BindableLock.Value = b; };
            // The input manager is only available once the drawable is in the tree; Select reads
            // the Shift state from it, so selection cannot work before load completes.
            OnLoadComplete += _ =>
            {
                _inputManager = GetContainingInputManager();
            };
            InvalidationRequested += TimingInvalidation;

            CurrentMode.ValueChanged += e =>
            {
                // Entering Composing from Selecting also clears the selection, so notes picked
                // while selecting are not left highlighted.
                if (e.NewValue == ComposeSelectorMode.Composing && e.OldValue == ComposeSelectorMode.Selecting)
                {
                    Select([], true);
                }
            };
        }

        private void LoadTracks()
        {
            // Quarter and three-quarter heights; each pair of tracks is placed 10 pixels either
            // side of one of these lines, leaving a 20-pixel gap.
            var bottom = DrawHeight * 0.25f;
            var top = DrawHeight * 0.75f;

            var container = new Container
            {
                Height = 840,
                RelativeSizeAxes = Axes.X,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
            };
            AddInternal(container);
            // Top-left track ends 10 pixels above the quarter line (bottom-centre origin); with
            // the other three this gives the top-to-bottom order top-left, top-right,
            // bottom-right, bottom-left, the same order NoteDragging uses when it maps a Y
            // position to a track.
            container.Add(_topLeftTrack = new EditorTrack(new EditorTrack.TrackConstructionParameters
            {
                WorkingBeatmap = WorkingBeatmap,
                AudioTime = AudioTime,
                BeatSnap = BeatSnap,
                NotePosition = NotePosition.TopTracks,
                NoteDirection = NoteDirection.Left,
                Zoom = Zoom,
                ComposeSelectorModeBindable = CurrentMode
            })
            {
                Y = bottom - 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.BottomCentre
            });
            
            container.Add(_topRightTrack = new EditorTrack(new EditorTrack.TrackConstructionParameters
            {
                WorkingBeatmap = WorkingBeatmap,
                AudioTime = AudioTime,
                BeatSnap = BeatSnap,
                NotePosition = NotePosition.TopTracks,
                NoteDirection = NoteDirection.Right,
                Zoom = Zoom,
                ComposeSelectorModeBindable = CurrentMode
            })
            {
                Y = bottom + 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre
            });
            
            container.Add(_bottomRightTrack = new EditorTrack(new EditorTrack.TrackConstructionParameters
            {
                WorkingBeatmap = WorkingBeatmap,
                AudioTime = AudioTime,
                BeatSnap = BeatSnap,
                NotePosition = NotePosition.BottomTracks,
                NoteDirection = NoteDirection.Right,
                Zoom = Zoom,
                ComposeSelectorModeBindable = CurrentMode
            })
            {
                Y = top - 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.BottomCentre
            });

            container.Add(_bottomLeftTrack = new EditorTrack(new EditorTrack.TrackConstructionParameters
            {
                WorkingBeatmap = WorkingBeatmap,
                AudioTime = AudioTime,
                BeatSnap = BeatSnap,
                NotePosition = NotePosition.BottomTracks,
                NoteDirection = NoteDirection.Left,
                Zoom = Zoom,
                ComposeSelectorModeBindable = CurrentMode
            })
            {
                Y = top + 10,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre
            });

            // Each track reports a note drawn in Composing mode through this event, and CreateNote
            // adds it to the beatmap.
            _topLeftTrack.InvokeNoteEvent += CreateNote;
            _topRightTrack.InvokeNoteEvent += CreateNote;
            _bottomLeftTrack.InvokeNoteEvent += CreateNote;
            _bottomRightTrack.InvokeNoteEvent += CreateNote;
            
            _tracks = new()
            {
                {(NoteDirection.Left, NotePosition.TopTracks), _topLeftTrack},
                {(NoteDirection.Right, NotePosition.TopTracks), _topRightTrack},
                {(NoteDirection.Right, NotePosition.BottomTracks), _bottomRightTrack},
                {(NoteDirection.Left, NotePosition.BottomTracks), _bottomLeftTrack}
            };

            AddInternal(_bookmarksMenu = new BookmarksMenu(WorkingBeatmap, AudioTime)
            {
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.TopLeft
            });

            // A bookmark change both marks the map as changed and refreshes track timing.
            _bookmarksMenu.TriggerChange += TriggerChange;
            _bookmarksMenu.TriggerChange += () => InvalidationRequested?.Invoke();

            AddInternal(_hitsoundsMenu = new HitsoundsMenu(WorkingBeatmap)
            {
                Anchor = Anchor.BottomRight,
                Origin = Anchor.TopRight
            });
            // The hitsounds menu asks for a reload after it changes, and ReloadHitsounds reloads
            // all four tracks and shows a short success alert.
            _hitsoundsMenu.ReloadHitsoundTrigger += ReloadHitsounds;
        }

        private void ReloadHitsounds()
        {
            _topLeftTrack.ReloadHitsounds();
            _topRightTrack.ReloadHitsounds();
            _bottomLeftTrack.ReloadHitsounds();
            _bottomRightTrack.ReloadHitsounds();

            Overlays.ShowAlert(EditorStrings.HitsoundsReloaded, 1000, NotificationType.Success);
        }

        protected override bool OnDragStart(DragStartEvent e)
        {
            base.OnDragStart(e);

            // Only a left-button drag starts a box selection; other buttons return false so the
            // drag is not handled here.
            if (e.Button != MouseButton.Left)
            {
                return false;
            }
            
            // Starting a box drag forces Selecting mode, because Select ignores calls in any other
            // mode.
            if (_composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting)
            {
                _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;
            }

            _noteMoving = false;
            
            var maxDepth = DrawWidth / 2;
            var pos = ToLocalSpace(e.ScreenSpaceMousePosition);
            // Time under the pointer = AudioTime + (x − half width) × (Zoom.MaxValue + 1 −
            // Zoom.Value). For example, with width 1000, x = 700, Zoom.MaxValue 10 and Zoom.Value
            // 6, this gives AudioTime + 200 × 5 = AudioTime + 1000 ms, so higher zoom means fewer
            // milliseconds per pixel.
            _dragStartTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            _dragStartLocalSpace = pos;

            // The box starts fully transparent and fades in; Update sets its position and size
            // every frame from the stored drag points.
            AddInternal(_selectorBox = new Container()
            {
                Masking = true,
                CornerRadius = 5,
                Colour = GameColors.Primary,
                BorderColour = Colour4.White,
                BorderThickness = 5,
                Alpha = 0,
                Children = new[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Alpha = 0.2f
                    }
                }
            });

            _selectorBox.Position = pos;
            _selectorBox.FadeIn(100);

            return true;
        }

        protected override void OnDrag(DragEvent e)
        {
            _dragEndLocalSpace = ToLocalSpace(e.ScreenSpaceMousePosition);

            var maxDepth = DrawWidth / 2;
            _dragEndTime = AudioTime.Value + (_dragEndLocalSpace.X - maxDepth) *
                (Zoom.MaxValue + 1 - Zoom.Value);
            
            // Selection is recomputed on every drag event, so the highlighted notes follow the box
            // live.
            UpdateSelectionTracking();

            base.OnDrag(e);
        }

        private void UpdateSelectionTracking()
        {
            if (_selectorBox == null)
            {
                return;
            }
                
            var maxDepth = DrawWidth / 2;
            // End time is recomputed here, not just taken from OnDrag, because Update calls this
            // while audio plays and AudioTime has moved since the last drag event.
            _dragEndTime = AudioTime.Value + (_dragEndLocalSpace.X - maxDepth) *
                (Zoom.MaxValue + 1 - Zoom.Value);
                
            // The start and end points are sorted so a box dragged up or leftwards works the same
            // as one dragged down or rightwards.
            var yStart = Math.Min(_dragStartLocalSpace.Y, _dragEndLocalSpace.Y);
            var yEnd = Math.Max(_dragStartLocalSpace.Y, _dragEndLocalSpace.Y);
                
            var startTime = Math.Min(_dragStartTime, _dragEndTime);
            var endTime = Math.Max(_dragStartTime, _dragEndTime);
                
            List<IEditorNote> toSelect = [];

            // A track is included only when its vertical centre lies inside the box's Y span.
            // Within it, a note is taken when its span from StartTime to StartTime + Length
            // reaches past the box's start time and begins before its end time. For example, a
            // note from 900 to 1300 is picked by a box spanning 1000 to 2000, because its end is
            // past 1000 and its start is before 2000.
            if (IsPointBetweenYBounds(ToLocalSpace(_topLeftTrack.ScreenSpaceDrawQuad.Centre).Y))
            {
                toSelect.AddRange(_topLeftTrack.GetNotes().Where(s => (s.HitObject.StartTime > startTime || s.HitObject.StartTime + s.HitObject.Length > startTime) && (s.HitObject.StartTime < endTime || s.HitObject.StartTime + s.HitObject.Length < endTime)));
            }
                
            if (IsPointBetweenYBounds(ToLocalSpace(_topRightTrack.ScreenSpaceDrawQuad.Centre).Y))
            {
                toSelect.AddRange(_topRightTrack.GetNotes().Where(s => (s.HitObject.StartTime > startTime || s.HitObject.StartTime + s.HitObject.Length > startTime) && (s.HitObject.StartTime < endTime || s.HitObject.StartTime + s.HitObject.Length < endTime)));
            }
                
            if (IsPointBetweenYBounds(ToLocalSpace(_bottomLeftTrack.ScreenSpaceDrawQuad.Centre).Y))
            {
                toSelect.AddRange(_bottomLeftTrack.GetNotes().Where(s => (s.HitObject.StartTime > startTime || s.HitObject.StartTime + s.HitObject.Length > startTime) && (s.HitObject.StartTime < endTime || s.HitObject.StartTime + s.HitObject.Length < endTime)));
            }
            
            if (IsPointBetweenYBounds(ToLocalSpace(_bottomRightTrack.ScreenSpaceDrawQuad.Centre).Y))
            {
                toSelect.AddRange(_bottomRightTrack.GetNotes().Where(s => (s.HitObject.StartTime > startTime || s.HitObject.StartTime + s.HitObject.Length > startTime) && (s.HitObject.StartTime < endTime || s.HitObject.StartTime + s.HitObject.Length < endTime)));
            }

            // Select applies the Shift rule, so holding Shift while dragging adds to the existing
            // selection rather than replacing it.
            Select(toSelect);

            return;
            bool IsPointBetweenYBounds(float point) => point >= yStart && point <= yEnd;
        }
        
        public void Select(IEnumerable<IEditorNote> elements, bool forceUnselect = false)
        {
            // Ignored while notes are being moved or when not in Selecting mode, so a drag cannot
            // reshuffle the selection it is moving.
            if (_noteMoving || _composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting)
            {
                return;
            }
            // Snapshot of the old selection, used to select only the notes that are new in the
            // Shift case.
            var chk = SelectedNotes.ToList();

            // With Shift held and no forced clear, the new elements are joined with the current
            // ones and duplicates dropped; only notes not already selected get Select() called on
            // them again.
            if (_inputManager.CurrentState.Keyboard.ShiftPressed && !forceUnselect)
            {
                var adding = SelectedNotes.ToList();
                adding.AddRange(elements);
                SelectedNotes = adding.Distinct().ToList();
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
                // Otherwise the old selection is deselected and replaced; passing an empty list
                // with forceUnselect is how the rest of the class clears the selection.
                SelectedNotes.ForEach(s => { s.Deselect(); });
                SelectedNotes = elements.ToList();
                SelectedNotes.ForEach(s => { s.Select(); });

                if (!_composeStateSelector.Locked)
                {
                    // When unlocked, the note that ends latest gets its label shown, but only if
                    // it is a short note; MaxBy gives null on an empty list, so the type check
                    // also covers the cleared case.
                    if (SelectedNotes.MaxBy(s => s.HitObject.StartTime + s.HitObject.Length) is ShortNoteEditorSprite shortNoteEditorSprite)
                    {
                        shortNoteEditorSprite.Label.Show();
                    }
                }
            }
            
            // Keeps the selector panel showing the state of the current selection.
            _composeStateSelector.GetStateFromSelection(SelectedNotes);
        }
        
        public void ApplyState(NoteStateApply state)
        {
            foreach (var note in SelectedNotes)
            {
                note.ApplyState(state);
            }

            // The change is only reported when at least one note received the state.
            if (SelectedNotes.Count > 0)
            {
                TriggerChange();
            }
        }

        protected override bool OnClick(ClickEvent e)
        {
            // A plain click on empty space clears the selection and closes both side menus.
            Select([], true);
            _bookmarksMenu.Hide();
            _hitsoundsMenu.Hide();

            return true;
        }

        protected override void OnDragEnd(DragEndEvent e)
        {
            // Fades the selection box out and drops the reference so Update and
            // UpdateSelectionTracking stop tracking it.
            _selectorBox.FadeOut(100).Expire();
            _selectorBox = null;
            
            base.OnDragEnd(e);
        }

        protected override void Update()
        {
            base.Update();

            if (_selectorBox != null)
            {
                var halfDrawWidth = DrawWidth / 2;

                // Inverse of the X-to-time formula: x = half width + (time − AudioTime) / factor.
                // This moves the box's start edge as playback moves the timeline, while the end
                // stays at the pointer.
                var t1 = _dragStartTime - AudioTime.Value;
                var tx1 = halfDrawWidth + t1 / (Zoom.MaxValue + 1 - Zoom.Value);

                var p1 = new Vector2((float)tx1, _dragStartLocalSpace.Y);
                var p2 = _dragEndLocalSpace;
                
                _selectorBox.Position = new Vector2(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
                _selectorBox.Size = new Vector2(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
            }

            // While audio plays, the timeline scrolls under a still pointer, so the selection is
            // refreshed every frame.
            if (Audio.IsRunning)
            {
                UpdateSelectionTracking();
            }

            // While a single long note is being resized it is updated every frame, so the resize
            // keeps up when the timeline moves without any mouse event; the current mouse position
            // is passed as the event's press position, the value ResizeLongNote reads.
            if (!_composeStateSelector.Locked && _resizing && _noteMoving && SelectedNotes.Count == 1 && SelectedNotes[0] is LongNoteEditorSprite longNoteEditorSprite)
            {
                ResizeLongNote(longNoteEditorSprite, new DragEvent(_inputManager.CurrentState, MouseButton.Left, _inputManager.CurrentState.Mouse.Position));
            }
        }

        public void LoadNotes()
        {
            foreach (var hitObject in WorkingBeatmap.HitObjects)
            {
                // Any Direction and Position pair that is not listed goes to the bottom-right
                // track.
                var targetTrack = hitObject.Direction switch
                {
                    NoteDirection.Left when hitObject.Position == NotePosition.TopTracks => _topLeftTrack,
                    NoteDirection.Left when hitObject.Position == NotePosition.BottomTracks => _bottomLeftTrack,
                    NoteDirection.Right when hitObject.Position == NotePosition.TopTracks => _topRightTrack,

                    _ => _bottomRightTrack
                };

                GenerateEditorNoteFromHitObject(hitObject, targetTrack);
            }
        }
        
        /// <summary>
        /// Builds the sprite matching the hit object's type, adds it to the given track and hooks
        /// all its events to this menu; types other than Normal and Long throw.
        /// </summary>
        private IEditorNote GenerateEditorNoteFromHitObject(HitObject hitObject, EditorTrack targetTrack)
        {
            IEditorNote editorNoteSprite;
            
            // Each sprite gets loosely bound copies of the shared time and lock, so it follows
            // changes to both.
            var clonedTime = AudioTime.CreateLooseBound();
            var clonedLock = BindableLock.CreateLooseBound();
            LongNoteEditorSprite longNoteEditorSprite;
            
            switch (hitObject.Type)
            {
                case NoteType.Normal:
                    // Short notes can ask to become long notes through ShortNoteToLongNote.
                    targetTrack.AddNote(editorNoteSprite = new ShortNoteEditorSprite(WorkingBeatmap, hitObject, clonedTime, clonedLock));
                    ((ShortNoteEditorSprite)editorNoteSprite).ConvertToLongNoteEvent += ShortNoteToLongNote;
                    break;

                case NoteType.Long:
                    targetTrack.AddNote(editorNoteSprite = longNoteEditorSprite = new LongNoteEditorSprite(WorkingBeatmap, hitObject, clonedTime, clonedLock));
                    // Long notes report the start, progress and end of a resize drag to the three
                    // resize handlers below.
                    longNoteEditorSprite.ResizeStartEvent += ResizeLongNoteStart;
                    longNoteEditorSprite.ResizeEndEvent += ResizeLongNoteEnd;
                    longNoteEditorSprite.ResizeEvent += ResizeLongNote;
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Clicking a note switches to Selecting mode if needed and selects just that note, or
            // adds it when Shift is held, as decided in Select.
            editorNoteSprite.TriggerSelect += el =>
            {
                if (_composeStateSelector.CurrentMode != ComposeSelectorMode.Selecting)
                {
                    _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;
                }
                
                Select([el]);
            };
            
            editorNoteSprite.StartNoteDragging += StartNoteDragging;
            editorNoteSprite.NoteDragging += NoteDragging;
            editorNoteSprite.EndDragging += EndNoteDragging;
            // A reload requested by one note reloads every note and marks the map as changed.
            editorNoteSprite.TriggerGlobalReload += ReloadNotes;
            editorNoteSprite.TriggerGlobalReload += TriggerChange;

            return editorNoteSprite;
        }

        public override void OnScrollBehaviour(float scroll)
        {
            // Plain scrolling always snaps to the current beat-snap division.
            OnScrollBehaviour(scroll, false);
        }

        public override void RefreshMapFromSource()
        {
            // Selecting mode is forced first, because Select is ignored in any other mode and the
            // selection must be cleared before the sprites it refers to are dropped.
            _composeStateSelector.BindableComposeMode.Value = ComposeSelectorMode.Selecting;
            Select([], true);
            
            // Remove all notes loaded
            foreach (var editorTrack in _tracks.Values)
            {
                editorTrack.ClearNotes();
            }
            
            // Load again
            foreach (var hitObject in WorkingBeatmap.HitObjects)
            {
                // Unlike LoadNotes, this looks the track up directly from the hit object's own
                // Direction and Position.
                GenerateEditorNoteFromHitObject(hitObject, _tracks[(hitObject.Direction, hitObject.Position)]);
            }
            
            // Reload bookmarks
            _bookmarksMenu.ReloadBookmarks();
        }

        public void OnScrollBehaviour(float scroll, bool ignoreSubBeat)
        {
            var currentBpmChange = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);
            // Beat snap values 9 and 10 stand for 12 and 16 divisions; other values are used as
            // given, and ignoreSubBeat steps whole beats. For example, at 120 BPM with snap 4, one
            // step is 60000 / 120 / 4 = 125 ms.
            var subbeat = ignoreSubBeat ? 1 : BeatSnap.Value == 9 ? 12 : BeatSnap.Value == 10 ? 16 : BeatSnap.Value;
            var time = 60_000 / currentBpmChange.BPM / subbeat;

            // The target is moved by scroll steps and then snapped to the nearest sub-beat of the
            // BPM section active at the current time, before seeking the track.
            Audio.CurrentTrack.Seek(
                currentBpmChange.FindNearestSubBeat(AudioTime.Value + scroll * time, subbeat)
            );
        }

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.Right:
                case Key.D:
                {
                    // Arrow or A/D keys step one snap division; Shift steps a whole beat and
                    // Control turns the step off, although the key is still reported as handled.
                    if (!e.ControlPressed)
                    {
                        OnScrollBehaviour(1, e.ShiftPressed);
                    }

                    return true;
                }

                case Key.Left:
                case Key.A:
                {
                    if (!e.ControlPressed)
                    {
                        OnScrollBehaviour(-1, e.ShiftPressed);
                    }

                    return true;
                }

                case Key.C:
                {
                    if (!e.ControlPressed)
                    {
                        // C without Control clears the selection and switches to Composing; with
                        // Control it falls through to the selector shortcuts at the end.
                        Select([], true);
                        _composeStateSelector.CurrentMode = ComposeSelectorMode.Composing;

                        return true;
                    }

                    break;
                }
                
                case Key.S:
                {
                    // Control+S is left unhandled here so it can reach other handlers.
                    if (e.ControlPressed)
                    {
                        return false;
                    }
                    
                    _composeStateSelector.CurrentMode = ComposeSelectorMode.Selecting;
                    return true;
                }

                case Key.H:
                {
                    if (e.ControlPressed)
                    {
                        // Control+H toggles the hitsounds menu, using its container's alpha to
                        // tell whether it is shown; H alone reloads hitsounds in both the menu and
                        // the tracks.
                        if(_hitsoundsMenu.MainContainer.Alpha < 1)
                            _hitsoundsMenu.Show();
                        else
                            _hitsoundsMenu.Hide();
                        
                        return true;
                    }
                    
                    _hitsoundsMenu.ReloadHitSounds();
                    ReloadHitsounds();
                    return true;
                }
                
                case Key.B:
                {
                    // Key repeat is ignored so holding B adds only one bookmark.
                    if (e.Repeat)
                    {
                        return true;
                    }
                    
                    if (e.ControlPressed)
                    {
                        if(_bookmarksMenu.MainContainer.Alpha < 1)
                            _bookmarksMenu.Show();
                        else
                            _bookmarksMenu.Hide();
                        
                        return true;
                    }

                    // Adds a bookmark at the current time in whole milliseconds, skipping an exact
                    // duplicate, and keeps the list sorted before the bookmarks menu reloads it.
                    if (WorkingBeatmap.Bookmarks.Contains((int)AudioTime.Value) == false)
                    {
                        WorkingBeatmap.Bookmarks.Add((int)AudioTime.Value);
                    }
                    WorkingBeatmap.Bookmarks.Sort();
                    _bookmarksMenu.ReloadBookmarks();
                    InvalidationRequested?.Invoke();
                    TriggerChange();
                    break;
                }
            }

            // Keys not handled above, plus B and Control+C, go to the selector's shortcuts, but
            // only in Selecting mode.
            return CurrentMode.Value == ComposeSelectorMode.Selecting && _composeStateSelector.KeyShortcuts(e);
        }

        public bool OnPressed(KeyBindingPressEvent<PlatformAction> e)
        {
            switch (e.Action)
            {
                case PlatformAction.Delete:
                {
                    // While locked, delete is swallowed without removing anything.
                    if (_composeStateSelector.Locked)
                    {
                        return true;
                    }
                    
                    foreach (var note in SelectedNotes)
                    {
                        // Removal comes in two steps: the hit object leaves the beatmap and the
                        // sprite is expired, after which the rest are reloaded.
                        WorkingBeatmap.HitObjects.Remove(note.HitObject);
                        note.Expire(false);
                    }
                    
                    ReloadNotes();
                    TriggerChange();
                
                    return true;
                }

                case PlatformAction.SelectAll:
                {
                    // Select-all goes through Select, so it has no effect outside Selecting mode
                    // or during a move, and it adds to the selection when Shift is held.
                    Select(AllElements);
                    break;
                }

                case PlatformAction.Copy:
                {
                    Copy();
                    break;
                }

                case PlatformAction.Paste:
                {
                    Paste();
                    break;
                }

                case PlatformAction.Cut:
                {
                    Cut();
                    break;
                }
            }

            // Select all, copy, paste and cut all report the action as unhandled.
            return false;
        }

        /// <summary>
        /// Earliest start time among the copied notes; Paste subtracts it so the copied group is
        /// placed relative to the current time.
        /// </summary>
        private int _copyStart;

        public void Copy()
        {
            if (SelectedNotes.Count == 0)
            {
                return;
            }

            // The earliest start is stored before serialising, so Paste can keep the notes'
            // spacing relative to one another.
            _copyStart = SelectedNotes.OrderBy(s => s.HitObject.StartTime).First().HitObject.StartTime;
            
            // The hit objects are stored as JSON, so each paste deserialises fresh objects and
            // pasting more than once does not share instances.
            _localClipboard = JsonConvert.SerializeObject(SelectedNotes.Select(s => s.HitObject).ToArray());
        }

        public void Paste()
        {
            // An empty clipboard deserialises to null and Paste then does nothing.
            var copyObjects = JsonConvert.DeserializeObject<HitObject[]>(_localClipboard);

            if (copyObjects == null)
            {
                return;
            }

            List<IEditorNote> toSelect = [];

            foreach (var n in copyObjects)
            {
                // Each note is shifted so the earliest copied note lands at the current time. For
                // example, notes copied at 1000 and 1500 ms pasted at 4000 ms land at 4000 and
                // 4500 ms.
                n.StartTime -= _copyStart;
                n.StartTime += (int)AudioTime.Value;
                
                // Notes whose span does not pass the beatmap's position check at the new time are
                // skipped; the others are still pasted.
                if (!WorkingBeatmap.HitObjects.CheckNotePosition(n.StartTime, n.StartTime + n.Length, n.Position, n.Direction))
                {
                    continue;
                }
                
                WorkingBeatmap.HitObjects.Add(n);
                toSelect.Add(GenerateEditorNoteFromHitObject(n, _tracks[(n.Direction, n.Position)]));
            }
            
            // Only the pasted notes are selected, which under Select's rules means added when
            // Shift is held.
            Select(toSelect);
            TriggerChange();
            ReloadNotes();
        }

        private void ReloadNotes()
        {
            foreach (var element in AllElements)
            {
                element.Reload();
            }
        }

        public void Cut()
        {
            // Cut is a copy followed by the same removal used by delete, but it does not check the
            // lock.
            Copy();

            foreach (var note in SelectedNotes)
            {
                WorkingBeatmap.HitObjects.Remove(note.HitObject);
                note.Expire(false);
            }
            
            TriggerChange();
        }

        /// <summary>
        /// Enumerated lazily, so each use reflects the tracks' current notes.
        /// </summary>
        private IEnumerable<IEditorNote> AllElements => _bottomLeftTrack.GetNotes().Concat(_bottomRightTrack.GetNotes()).Concat(
            _topLeftTrack.GetNotes()).Concat(_topRightTrack.GetNotes());

        public void OnReleased(KeyBindingReleaseEvent<PlatformAction> e) { }

        public void TimingInvalidation()
        {
            _bottomLeftTrack.InvalidateTiming();
            _topLeftTrack.InvalidateTiming();
            _bottomRightTrack.InvalidateTiming();
            _topRightTrack.InvalidateTiming();
        }
        
        public void StartNoteDragging(IEditorNote note, Vector2 screenSpace)
        {
            if (_composeStateSelector.Locked)
            {
                return;
            }
            
            if (!SelectedNotes.Contains(note))
            {
                Select([note]);
            }

            // Records the time and point under the pointer where the move starts; NoteDragging and
            // EndNoteDragging measure the offset from here.
            var maxDepth = DrawWidth / 2;
            var pos = ToLocalSpace(screenSpace);
            _dragStartTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            _dragStartLocalSpace = pos;
            
            _noteMoving = true;

            // Snapshot of every selected note's origin, taken after the selection is settled so a
            // note grabbed outside the selection is included.
            _originStates = SelectedNotes.ToDictionary(s => s, s => (s.HitObject.StartTime, s.HitObject.Direction, s.HitObject.Position));
        }
        
        public void NoteDragging(IEditorNote note, Vector2 screenSpace)
        {
            // Ignored unless StartNoteDragging began a move, and in Composing mode.
            if (!_noteMoving || CurrentMode.Value == ComposeSelectorMode.Composing)
            {
                return;
            }
            
            var maxDepth = DrawWidth / 2;
            var pos = ToLocalSpace(screenSpace);
            _dragEndTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            // Time offset of the pointer from the drag start, applied to every selected note's
            // stored start time; the hit objects themselves are only changed in EndNoteDragging.
            var length = _dragEndTime - _dragStartTime;
            
            _dragEndLocalSpace = pos;

            foreach (var selectedNote in SelectedNotes)
            {
                var targetTime = selectedNote.HitObject.StartTime + length;
                // Each note's target is snapped within the BPM section at its own target time, so
                // notes in different BPM sections snap to their own grids.
                var subBeat = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(targetTime).FindNearestSubBeat(targetTime, BeatSnap.Value);

                var d = selectedNote as Drawable;
                // X is set as a fraction of the full audio length, which is how note sprites are
                // placed along the track.
                d.MoveToX((float)(subBeat / AudioTime.MaxValue), 100, Easing.OutQuint);
                
                // Moving to another track is only allowed for a single selected note.
                if (SelectedNotes.Count == 1)
                {
                    var startGroup = (note.HitObject.Direction, note.HitObject.Position);

                    // The pointer's Y is divided into four equal bands, top to bottom matching the
                    // track layout. For example, with height 800 and y = 450, 450 / 200 = 2.25
                    // gives the bottom-right track.
                    var trackIndex = pos.Y / (DrawHeight / 4);
                    (NoteDirection Direction, NotePosition Position) targetGroup = trackIndex switch
                    {
                        < 1 => (NoteDirection.Left, NotePosition.TopTracks),
                        < 2 => (NoteDirection.Right, NotePosition.TopTracks),
                        < 3 => (NoteDirection.Right, NotePosition.BottomTracks),
                        _ => (NoteDirection.Left, NotePosition.BottomTracks)
                    };

                    if (startGroup != targetGroup)
                    {
                        foreach (var track in _tracks.Values)
                        {
                            // The note's original track is given depth 0 and the others depth 1,
                            // so it draws in front and the sprite it holds stays visible while
                            // shown over another track.
                            ChangeChildDepth(track, _tracks[(_originStates![note].noteDirection, _originStates[note].notePosition)] == track ? 0 : 1);
                        }
                        // The sprite is moved by the distance between the two tracks' centres,
                        // measured from its original track, because it is still a child of that
                        // track.
                        d.MoveToY(ToLocalSpace(_tracks[targetGroup].ScreenSpaceDrawQuad.Centre).Y - ToLocalSpace(_tracks[(_originStates![note].noteDirection, _originStates[note].notePosition)].ScreenSpaceDrawQuad.Centre).Y, 100);

                        note.HitObject.Direction = targetGroup.Direction;
                        note.HitObject.Position = targetGroup.Position;
                    }
                }
                
                // A note whose snapped span fails the beatmap's position check is tinted red;
                // otherwise it is tinted white. The selection's own hit objects are passed along
                // as well.
                if (!WorkingBeatmap.HitObjects.CheckNotePosition(subBeat, subBeat + selectedNote.HitObject.Length, selectedNote.HitObject.Position, selectedNote.HitObject.Direction, SelectedNotes.Select(s => s.HitObject)))
                {
                    d?.FadeColour(Colour4.Red, 100, Easing.OutQuint);
                }
                else
                {
                    d?.FadeColour(Colour4.White, 100, Easing.OutQuint);
                }
            }
        }

        public void EndNoteDragging(IEditorNote note, Vector2 screenSpace)
        {
            if (!_noteMoving)
            {
                return;
            }
            
            _noteMoving = false;
            // Uses the end time stored by the last NoteDragging call, so the drop matches the
            // preview that was last shown.
            var diff = _dragEndTime - _dragStartTime;
            
            foreach (var selectedNote in SelectedNotes)
            {
                var targetTime = selectedNote.HitObject.StartTime + diff;
                var subBeat = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(targetTime).FindNearestSubBeat(targetTime, BeatSnap.Value);

                if (selectedNote is not Drawable sprite)
                {
                    continue;
                }

                // A note whose target does not pass the position check goes back to its stored
                // start time and original row, and the other selected notes are still moved.
                if (!WorkingBeatmap.HitObjects.CheckNotePosition(subBeat, subBeat + selectedNote.HitObject.Length,
                        selectedNote.HitObject.Position, selectedNote.HitObject.Direction, SelectedNotes.Select(s => s.HitObject)))
                {
                    sprite.MoveToY(0, 100, Easing.OutQuint);
                    
                    if (SelectedNotes.Count == 1)
                    {
                        var origins = _originStates![selectedNote];

                        note.HitObject.Direction = origins.noteDirection;
                        note.HitObject.Position = origins.notePosition;
                    }
                    sprite.FadeColour(Colour4.White, 100, Easing.OutQuint);
                    sprite.MoveToX((float)(selectedNote.HitObject.StartTime / AudioTime.MaxValue), 100);
                    continue;
                }
                
                sprite.MoveToX((float)(subBeat / AudioTime.MaxValue), 100, Easing.OutQuint);
                // Only here does the hit object's start time change, rounded to whole
                // milliseconds.
                selectedNote.HitObject.StartTime = (int)Math.Round(subBeat);
                
                if (SelectedNotes.Count == 1)
                {
                    (NoteDirection Direction, NotePosition Position) newGroup = (note.HitObject.Direction, note.HitObject.Position);
                    var prevGroup = _originStates![selectedNote];

                    if (newGroup != (prevGroup.noteDirection, prevGroup.notePosition))
                    {
                        // The sprite is moved into the track matching the group NoteDragging wrote
                        // into the hit object, and its Y offset is reset because it is now placed
                        // in its new track.
                        if (_tracks[(prevGroup.noteDirection, prevGroup.notePosition)].RemoveNote(note, false))
                        {
                            _tracks[newGroup].AddNote(note);
                        }
                        
                        sprite.Y = 0;
                        
                        note.HitObject.Direction = newGroup.Direction;
                        note.HitObject.Position = newGroup.Position;
                    }
                }
            }
            
            TriggerChange();
            ReloadNotes();
        }
        
        public void ShortNoteToLongNote(ShortNoteEditorSprite shortNote)
        {
            if (_composeStateSelector.Locked || _noteMoving)
            {
                return;
            }
            
            var hitObject = shortNote.HitObject;
            
            // Type is set to Long before the check and put back if the check fails, so the hit
            // object is left unchanged on failure.
            hitObject.Type = NoteType.Long;
            var currentBpmChange = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(hitObject.StartTime);
            var subbeat = BeatSnap.Value == 9 ? 12 : BeatSnap.Value == 10 ? 16 : BeatSnap.Value;
            // The new long note is one snap step long. For example, at 120 BPM with snap 4 it
            // lasts 60000 / (120 × 4) = 125 ms.
            var time = (int)(60_000 / (currentBpmChange.BPM * subbeat));
            
            if (!WorkingBeatmap.HitObjects.CheckNotePosition(hitObject.StartTime, hitObject.StartTime + time, hitObject.Position, hitObject.Direction, [hitObject]))
            {
                hitObject.Type = NoteType.Normal;
                Overlays.ShowAlert(EditorStrings.CannotExpend, 5000, NotificationType.Warning);
                return;
            }
            
            hitObject.Length = time;
            
            var targetTrack = _tracks[(hitObject.Direction, hitObject.Position)];
            // The short sprite is removed and a long sprite is built for the same hit object,
            // which is then selected.
            targetTrack.RemoveNote(shortNote, true);

            var longNote = GenerateEditorNoteFromHitObject(hitObject, targetTrack);
            Select([longNote]);
 
            TriggerChange();
            ReloadNotes();
        }

        public void LongNoteToShortNote(LongNoteEditorSprite longNote)
        {
            if (_composeStateSelector.Locked || _noteMoving)
            {
                return;
            }
            
            var hitObject = longNote.HitObject;
            
            // Length and type are reset on the same hit object before the short sprite is built,
            // so the beatmap entry stays in place.
            hitObject.Length = 0;
            hitObject.Type = NoteType.Normal;
            
            var targetTrack = _tracks[(hitObject.Direction, hitObject.Position)];
            targetTrack.RemoveNote(longNote, true);

            var retyped = GenerateEditorNoteFromHitObject(hitObject, targetTrack);
            
            Select([retyped]);

            TriggerChange();
            ReloadNotes();
        }

        public void ResizeLongNoteStart(LongNoteEditorSprite sprite, DragStartEvent e)
        {
            // Does nothing if another move or resize is running, or while locked.
            if (_noteMoving || _composeStateSelector.Locked)
            {
                return;
            }
            
            _noteMoving = true;
            _resizing = true;
            
            var maxDepth = DrawWidth / 2;
            // The resize start uses the press position, not the current pointer.
            var pos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);
            _dragStartTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            
            _dragStartLocalSpace = pos;
        }

        public void ResizeLongNote(LongNoteEditorSprite sprite, DragEvent e)
        {
            if (_composeStateSelector.Locked)
            {
                return;
            }
            
            var maxDepth = DrawWidth / 2;
            var pos = ToLocalSpace(e.ScreenSpaceMouseDownPosition);
            _dragEndTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            
            _dragEndLocalSpace = pos;
            
            // New length = the snapped end time minus the start, with the end never allowed before
            // the start. For example, a note at 1000 ms dragged to 1370 ms with 125 ms steps snaps
            // to 1375, giving a length of 375.
            var diff = Math.Max(_dragEndTime - sprite.HitObject.StartTime, 0);
            var subBeat = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(sprite.HitObject.StartTime + diff).FindNearestSubBeat(sprite.HitObject.StartTime + diff, BeatSnap.Value) - sprite.HitObject.StartTime;

            // Only the sprite width is previewed here; the hit object's length is written in
            // ResizeLongNoteEnd.
            sprite.Width = (float)(subBeat / AudioTime.MaxValue);
            // A length that fails the position check is tinted red; the hit object itself is
            // passed along as well.
            if (!WorkingBeatmap.HitObjects.CheckNotePosition(sprite.HitObject.StartTime, sprite.HitObject.StartTime + subBeat, sprite.HitObject.Position, sprite.HitObject.Direction, [sprite.HitObject]))
            {
                sprite.FadeColour(Colour4.Red, 100);
                return;
            }

            sprite.FadeColour(Colour4.White, 100);
        }

        public void ResizeLongNoteEnd(LongNoteEditorSprite sprite, DragEndEvent e)
        {
            if (_composeStateSelector.Locked)
            {
                return;
            }
            
            // The flags are cleared before the checks, so a rejected resize also ends the gesture.
            _noteMoving = false;
            _resizing = false;
            
            var maxDepth = DrawWidth / 2;
            var pos = ToLocalSpace(e.ScreenSpaceMousePosition);
            _dragEndTime = AudioTime.Value + (pos.X - maxDepth) * (Zoom.MaxValue + 1 - Zoom.Value);
            _dragEndLocalSpace = pos;
            
            var diff = Math.Max(_dragEndTime - sprite.HitObject.StartTime, 0);
            var subBeat = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(sprite.HitObject.StartTime + diff).FindNearestSubBeat(sprite.HitObject.StartTime + diff, BeatSnap.Value) - sprite.HitObject.StartTime;

            // A length that snaps to zero or less turns the long note back into a short note.
            if (subBeat <= 0)
            {
                LongNoteToShortNote(sprite);
                return;
            }
            
            sprite.FadeColour(Colour4.White, 100);
            
            if (!WorkingBeatmap.HitObjects.CheckNotePosition(sprite.HitObject.StartTime, sprite.HitObject.StartTime + subBeat, sprite.HitObject.Position, sprite.HitObject.Direction, [sprite.HitObject]))
            {
                // A length that fails the position check restores the width from the stored
                // length; otherwise the snapped length is stored and shown.
                sprite.Width = (float)(sprite.HitObject.Length / AudioTime.MaxValue);
            }
            else
            {
                sprite.HitObject.Length = (int)subBeat;
                sprite.Width = (float)(subBeat / AudioTime.MaxValue);
            }
            
            ReloadNotes();
            TriggerChange();
        }

        private void CreateNote(int start, int length, NoteDirection direction, NotePosition position)
        {
            // Notes drawn shorter than the threshold become short notes with length 0, using the
            // selector's current hitsound and speed settings for both ends. For example, a length
            // of 15 gives a Normal note of length 0, and a length of 300 gives a Long note of
            // length 300.
            var hitObject = new HitObject
            {
                StartTime = start,
                Length = length <= 20 ? 0 : length,
                Position = position,
                Type = length < 20 ? NoteType.Normal : NoteType.Long,                    
                Direction = direction,
                
                StartHitSound = _composeStateSelector.CurrentState.HitSound,
                StartHitSoundGroup = _composeStateSelector.CurrentState.HitSoundGroup,
                StartHitSoundVolume = _composeStateSelector.CurrentState.HitSoundVolume,
                
                EndHitSound = _composeStateSelector.CurrentState.HitSound,
                EndHitSoundVolume = _composeStateSelector.CurrentState.HitSoundVolume,
                EndHitSoundGroup = _composeStateSelector.CurrentState.HitSoundGroup,
                
                Speed = _composeStateSelector.CurrentState.Velocity,
            };

            WorkingBeatmap.HitObjects.Add(hitObject);
            // The hit object list is kept sorted by start time after every new note.
            WorkingBeatmap.HitObjects.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));

            GenerateEditorNoteFromHitObject(hitObject, _tracks[(direction, position)]);
            
            TriggerChange();
            ReloadNotes();
        }
    }
}
