/*
 * Draws one hit object as a marker on the editor timeline and lets the user select, move, resize
 * and delete it. Horizontal position and hold width are relative fractions of the track length, so
 * turning time into layout and back always divides or multiplies by Track.Length. Update plays the
 * note's hitsound when playback crosses its start or end. Moves and resizes change only the layout
 * while dragging, then on drag end a new HitObject is built and swapped into Editor.Objects
 * through ChangeObject. Select, OnDragStart and the IsSelected setter share
 * Editor.SelectedHitObjects and Editor.Notes with every other note.
 */
using NorlaRix.Common;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRix.Game.UI.Elements.Editor
{
    public class ddEditorNote : Container
    {
        /// <summary>
        /// The object this marker shows; ChangeObject replaces it, so it must stay the same
        /// instance that Editor.Objects holds or later removals miss it.
        /// </summary>
        public HitObject RefObject;

        /// <summary>
        /// Colour restored on deselection; set once in load from the note's Position.
        /// </summary>
        private Colour4 originColor;

        /// <summary>
        /// Resize handle, shown only when this is the sole selected note.
        /// </summary>
        private DragLabel label;

        private Screens.Editor Editor;

        /// <summary>
        /// The setter reads SelectedHitObjects.Count, so callers add the note to that list before
        /// setting true if the handle should appear.
        /// </summary>
        public bool IsSelected
        {
            get => _selected;
            set
            {
                _selected = value;
                if (_selected)
                {
                    Colour = Color4.White;
                    if (Editor.SelectedHitObjects.Count == 1)
                        label.Alpha = 1;
                    else label.Alpha = 0;
                }
                else
                {
                    Colour = originColor;
                    label.Alpha = 0;
                }
            }
        }

        /// <summary>
        /// Translucent bar showing hold length; it stays invisible for taps and for holds shrunk to
        /// zero.
        /// </summary>
        public Box Track;

        /// <summary>
        /// Drag anchor in the units NearestBeat snaps, scaled from mouse X by Editor.Zoom.
        /// </summary>
        double BeginPos = 0;
        double EndPos = 0;

        /// <summary>
        /// Audio time seen on the previous frame; with the current time it bounds the window
        /// checked for crossings.
        /// </summary>
        double lastPoint = 0;

        private bool _selected = false;

        public ddEditorNote(HitObject Reference, Screens.Editor editor)
        {
            RefObject = Reference;
            Editor = editor;
        }

        protected override void Update()
        {
            if (Editor.CurrentScreen == Screens.Editor.EditorScreen.Compose && Editor.CurrentMap.Set.Track.IsRunning)
            {
                var Beat = RefObject.Offset;
                var EndBeat = RefObject.Offset + RefObject.Length;
                var A = false;

                var Time = AudioManager.AudioTime;

                // A start or end is crossed when it lies strictly between last frame's time and
                // now, e.g. lastPoint 990, Time 1006 and Offset 1000.
                if ((lastPoint < Beat && Beat < Time) || (lastPoint < EndBeat && EndBeat < Time))
                    if (Time - lastPoint < 1000)
                        A = GameBase.Instance.Cursor.CursorContainer.Position.Y > GameBase.Instance.ScaledHeight - 100 &&
                            GameBase.Instance.InputManager.CurrentState.Mouse.IsPressed(MouseButton.Left) ? false : true;

                // Snare and Clap map to their own samples; Normal to the normal sample; any other
                // value plays the finish sample.
                if (A)
                    switch (RefObject.HitSound)
                    {
                        case NoteHitSound.Normal:
                            Editor.NormalHitsound.Play();
                            break;
                        case NoteHitSound.Snare:
                            Editor.SnareHitsound.Play();
                            break;
                        case NoteHitSound.Clap:
                            Editor.ClapHitsound.Play();
                            break;
                        default:
                            Editor.FinishHitsound.Play();
                            break;
                    }
            }

            // Refreshed every frame, even outside Compose or while stopped, so a seek while paused
            // is not heard as a crossing on resume.
            lastPoint = AudioManager.AudioTime;

            base.Update();
        }

        [BackgroundDependencyLoader]
        private void load()
        {
            // Bottom notes use the tertiary colour; all others use the primary.
            originColor = RefObject.Position == NotePosition.Bottom ? GameColors.Tertiary : GameColors.Primary;
            Colour = originColor;

            // A tap is relative only on Y, so its Width of 5 is absolute; a hold is relative on
            // both axes, so its Width is a fraction of the timeline, e.g. Length 2000 over a
            // 100000 track gives 0.02.
            RelativeSizeAxes = RefObject.Type == NoteType.Tap ? Axes.Y : Axes.Both;
            RelativePositionAxes = Axes.Both;
            Width = (float)(RefObject.Type == NoteType.Tap ? 5 : (float)RefObject.Length / (float)Editor.CurrentMap.Set.Track.Length);

            AddInternal(label = new DragLabel(this));

            AddInternal(Track = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Darken(0.1f),
                Alpha = RefObject.Type == NoteType.Tap ? 0f : 0.5f,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Height = 0.8f
            });

            Anchor = Anchor.CentreLeft;
            Origin = Anchor.CentreLeft;
            
            ddFlexContainer holder;
            // A 10-wide rounded knob centred on the note's start, so taps stay clickable.
            AddInternal(holder = new ddFlexContainer
            {
                Child = new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                },
                Masking = true,
                CornerRadius = 5,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.Centre,
                RelativeSizeAxes = Axes.Y,
                Width = 10
            });

            // Selection is scheduled to run on the update thread rather than inside the click
            // callback.
            holder.OnClickEvent += e => Schedule(() => Select());


            // Relative X is offset over track length, e.g. Offset 30000 on a 120000 track gives
            // 0.25.
            X = (float)(RefObject.Offset / Editor.CurrentMap.Set.Track.Length);
        }

        /// <summary>
        /// Replaces the whole selection with this note, except in Compose mode, where it returns
        /// false so the click goes unhandled.
        /// </summary>
        public bool Select()
        {
            if(Editor.CurrentComposeMode == ComposeMode.Compose)
                return false;

            Editor.Notes.ForEach(s => s.IsSelected = false);
            Editor.SelectedHitObjects.Clear();
            // Added before IsSelected is set so the setter sees a count of 1 and shows the handle.
            Editor.SelectedHitObjects.Add(this);
            IsSelected = true;

            return true;
        }

        protected override bool OnClick(ClickEvent e)
        {
            return Select();
        }

        /// <summary>
        /// A right press deletes the object, records an undo state and rebuilds the tracks; the
        /// event still goes on to the base handler.
        /// </summary>
        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if(e.Button == MouseButton.Right)
            {
                Editor.Objects.Remove(RefObject);
                Editor.RecordCurrentState();
                Editor.ReloadTracks();
            }
            
            return base.OnMouseDown(e);
        }

        /// <summary>
        /// Only in Select mode; an unselected note joins the current selection rather than
        /// replacing it.
        /// </summary>
        protected override bool OnDragStart(DragStartEvent e)
        {
            if (Editor.CurrentComposeMode == ComposeMode.Select)
            {
                if (!IsSelected)
                {
                    IsSelected = true;
                    Editor.SelectedHitObjects.Add(this);
                }

                BeginPos = e.MousePosition.X * Editor.Zoom;
                return true;
            }
            else return false;
        }

        protected override void OnDrag(DragEvent e)
        {
            if (Editor.CurrentComposeMode == ComposeMode.Select)
            {
                // Every selected note shifts by the same snapped delta, e.g. BeginPos 100 and ToX
                // 340 give Dif 240, and if that snaps to 250 each X grows by 250 / Track.Length.
                foreach (var item in Editor.SelectedHitObjects)
                {
                    var ToX = e.MousePosition.X * Editor.Zoom;

                    var Dif = ToX - BeginPos;

                    item.X += (float)(Editor.NearestBeat(Dif) / Editor.CurrentMap.Set.Track.Length);
                }

                // Advanced by the applied snapped delta, so movement below one snap step carries over.
                BeginPos += Editor.NearestBeat(e.MousePosition.X * Editor.Zoom - BeginPos);
            }
        }

        /// <summary>
        /// Snaps each selected note's X to the nearest beat, then writes that offset, truncated to
        /// int, into a new HitObject that keeps the other fields.
        /// </summary>
        protected override void OnDragEnd(DragEndEvent e)
        {
            if (Editor.CurrentComposeMode == ComposeMode.Select)
            {
                foreach(var item in Editor.SelectedHitObjects)
                {
                    item.X = (float)(Editor.NearestBeat(item.X * Editor.CurrentMap.Set.Track.Length) / Editor.CurrentMap.Set.Track.Length);
                    item.ChangeObject(new HitObject((int)Editor.NearestBeat(item.X * Editor.CurrentMap.Set.Track.Length), item.RefObject.Position, item.RefObject.Type, item.RefObject.Direction, item.RefObject.HitSound, item.RefObject.Length));
                }
            }
        }

        /// <summary>
        /// Swaps the object and re-sorts Editor.Objects by Offset into a new list; OrderBy is
        /// stable, so equal offsets keep list order.
        /// </summary>
        private void ChangeObject(HitObject obj)
        {
            Editor.Objects.Remove(RefObject);
            Editor.Objects.Add(obj);
            Editor.Objects = Editor.Objects.OrderBy(s => s.Offset).ToList();
            RefObject = obj;
        }

        /// <summary>
        /// Handle on the note's right edge that changes hold length by dragging.
        /// </summary>
        public class DragLabel : Container
        {
            public ddEditorNote Parent;

            public DragLabel(ddEditorNote parent)
            {
                Parent = parent;
                Alpha = 0;
                // Anchored to the parent's right centre with its left edge there, so it sits just
                // past the note's end.
                Anchor = Anchor.CentreRight;
                Origin = Anchor.CentreLeft;
            }

            [BackgroundDependencyLoader]
            private void load()
            {
                RelativeSizeAxes = Axes.Y;
                Height = 0.8f;
                Width = 20;

                // Yellow grip with three black dots at its centre and 10 above and below.
                AddInternal(new Box
                {
                    Colour = new Color4(255, 228, 92, 255),
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1
                });

                AddInternal(new CircularContainer
                {
                    Masking = true,
                    Child = new Box
                    {
                        Colour = Color4.Black,
                        RelativeSizeAxes = Axes.Both,
                        Depth = -1
                    },
                    Size = new Vector2(5),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                });

                AddInternal(new CircularContainer
                {
                    Masking = true,
                    Child = new Box
                    {
                        Colour = Color4.Black,
                        RelativeSizeAxes = Axes.Both,
                        Depth = -1
                    },
                    Y = 10,
                    Size = new Vector2(5),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                });

                AddInternal(new CircularContainer
                {
                    Masking = true,
                    Child = new Box
                    {
                        Colour = Color4.Black,
                        RelativeSizeAxes = Axes.Both,
                        Depth = -1
                    },
                    Y = -10,
                    Size = new Vector2(5),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                });
            }

            /// <summary>
            /// Taking the drag here keeps it from also moving the parent note.
            /// </summary>
            protected override bool OnDragStart(DragStartEvent e)
            {
                return true;
            }

            protected override void OnDrag(DragEvent e)
            {
                base.OnDrag(e);

                if (Parent.Editor.CurrentComposeMode == ComposeMode.Select)
                {
                    var ToX = e.MousePosition.X * Parent.Editor.Zoom;
                    // New length is the snapped end time minus the offset, e.g. Offset 1000 and
                    // ToX 480 give 1480; if that snaps to 1500 the length is 500.
                    var Dif = (int)Math.Floor(Parent.Editor.NearestBeat(Parent.RefObject.Offset + ToX)) - Parent.RefObject.Offset;

                    // Lengths under 5, negatives included, collapse the note back to a tap.
                    if(Dif < 5)
                        Dif = 0;

                    Parent.Track.Alpha = Dif == 0 ? 0 : 0.5f;
                    Parent.RelativeSizeAxes = Dif == 0 ? Axes.Y : Axes.Both;
                    Parent.Width = Dif == 0 ? 5 : (float)Dif / (float)Parent.Editor.CurrentMap.Set.Track.Length;
                }
            }

            protected override void OnDragEnd(DragEndEvent e)
            {
                // Width 5 is read as the tap state set in OnDrag; any other width becomes a length
                // in track time.
                var Length = Parent.Width == 5 ? 0 : (int)(Parent.Width * Parent.Editor.CurrentMap.Set.Track.Length);
                
                base.OnDragEnd(e);

                var Beat = Parent.RefObject.Offset;

                var tempObjects = new List<HitObject>();

                // Works on copies so filtering never touches Editor.Objects.
                Parent.Editor.Objects.ForEach(s => tempObjects.Add(new HitObject(s.Offset, s.Position, s.Type, s.Direction, s.HitSound, s.Length)));

                tempObjects.RemoveAll(s => s.Position != Parent.RefObject.Position);
                // Drops notes on other lanes, notes that end at or before this start, and notes
                // that start after the new end.
                tempObjects.RemoveAll(s => s.Offset < Parent.RefObject.Offset && !(s.Offset + s.Length > Parent.RefObject.Offset));
                tempObjects.RemoveAll(s => s.Offset > Parent.RefObject.Offset + Length);

                // The list always keeps this note itself, so more than one entry means an overlap
                // and the layout returns to RefObject.Length.
                if(tempObjects.Count > 1)
                {
                    Parent.Track.Alpha = Parent.RefObject.Length == 0 ? 0 : 0.5f;
                    Parent.RelativeSizeAxes = Parent.RefObject.Length == 0 ? Axes.Y : Axes.Both;
                    Parent.Width = Parent.RefObject.Length == 0 ? 5 : (float)Parent.RefObject.Length / (float)Parent.Editor.CurrentMap.Set.Track.Length;
                }
                else Parent.ChangeObject(new HitObject(Parent.RefObject.Offset, Parent.RefObject.Position, Length == 0 ? NoteType.Tap : NoteType.Hold,
                                    Parent.RefObject.Direction, Parent.RefObject.HitSound, Length));
            }
        }
    }
}
