/*
 * Draws and edits one long note on the editor timeline as a translucent body with a head block at
 * its start and a tail block at its end, placed and sized as fractions of the song length. Load
 * builds the visuals and labels and then loads the note's samples. Reload runs once loading
 * completes and again whenever it is called, recolouring the note when other notes share its start
 * time. Each frame, Update refreshes the speed rings and, while audio runs, plays the start or end
 * sample as playback passes them. Clicks select parts of the note, drags are forwarded as move or
 * resize events, and a right-click deletes the note.
 */
using System;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.Shims;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Shaders;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.IO.Stores;
using osu.Framework.Platform;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public class LongNoteEditorSprite : Container, IEditorNote
{
    /// <summary>
    /// Chooses which ends of the note ApplyState writes to. With None it throws, Head and Tail
    /// change only that end's hit sound, and All changes both ends.
    /// </summary>
    public enum SelectedState
    {
        None,
        Head,
        Tail,
        All
    }

    /// <summary>
    /// Resting colour of the body, head and tail. The constructor sets it from the lane, Reload may
    /// replace it for stacked notes, and deselecting fades back to it.
    /// </summary>
    private Colour4 _baseColour;
    /// <summary>
    /// Audio time from the previous running frame. Update compares it with the current time to
    /// detect the moment playback crosses the start or the end.
    /// </summary>
    private double _lastTime;
    private Sample _startSound;
    private Sample _endSound;
    /// <summary>
    /// Built over the set's folder on the first ReloadHitSounds call and reused after that. Dispose
    /// releases it.
    /// </summary>
    private StorageBackedResourceStore _backedStorage;
    /// <summary>
    /// Built over _backedStorage only when a hit sound file exists in the set folder, then reused
    /// for later lookups. Dispose releases it.
    /// </summary>
    private ISampleStore _setSampleStore;
    public NorlaRix.Common.Beatmaps.Migrations._1.HitObject HitObject { get; }
    public FlexContainer Head { get; private set; }
    public FlexContainer Tail { get; private set; }

    private FlexContainer _bg;
    private SpriteIcon _hitSoundIconStart;
    private SpriteText _hitSoundGroupIconStart;
    private CircularProgress _volumeCircleStart;
    
    private CircularProgress _velocityCircleStart;
    private Container _statContainerStart;

    private SpriteIcon _hitSoundIconEnd;
    private SpriteText _hitSoundGroupIconEnd;
    private CircularProgress _volumeCircleEnd;
    private CircularProgress _velocityCircleEnd;
    private Container _statContainerEnd;

    /// <summary>
    /// Set when this note raised TriggerSelect from its own head or tail click, so the next Select
    /// call returns early instead of widening the selection to All.
    /// </summary>
    private bool _selectInitiatedLocally;

    public Beatmap WorkingBeatmap { get; }
    public BindableDouble AudioTime { get; }
    public BindableBool Locked { get; }

    public SelectedState CurrentSelectedState { get; private set; } = SelectedState.None;
    public event Action<IEditorNote, Vector2> StartNoteDragging;
    public event Action<IEditorNote, Vector2> NoteDragging;
    public event Action<IEditorNote, Vector2> EndDragging;

    public event Action TriggerGlobalReload;
    //Let Crescendo to handle when scaling
    public event Action<LongNoteEditorSprite, DragStartEvent> ResizeStartEvent;
    public event Action<LongNoteEditorSprite, DragEvent> ResizeEvent;
    public event Action<LongNoteEditorSprite, DragEndEvent> ResizeEndEvent;

    private Container _grabHandler;

    [Resolved]
    private Managers.AudioManager AudioManager { get; set; } = null!;

    [Resolved]
    private NativeStorage Storage { get; set; } = null!;

    [Resolved]
    private osu.Framework.Audio.AudioManager Audio { get; set; } = null!;


    public LongNoteEditorSprite(Beatmap workingBeatmap, NorlaRix.Common.Beatmaps.Migrations._1.HitObject hitObject,
        BindableDouble audioTime, BindableBool locked)
    {
        WorkingBeatmap = workingBeatmap;
        HitObject = hitObject;
        AudioTime = audioTime;
        Locked = locked;
        
        // A negative depth draws this note in front of siblings left at the default depth of 0.
        Depth = -1;

        // Left-lane notes use Tertiary and all other positions use Primary. Reload may override
        // this when notes overlap.
        _baseColour = hitObject.Position == NotePosition.Left
            ? GameColors.Tertiary
            : GameColors.Primary;

        // Reload fades _bg, Head and Tail, which Load creates, so it is deferred until loading has
        // finished.
        OnLoadComplete += _ =>
        {
            Reload();
        };
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        RelativeSizeAxes = Axes.Y;
        RelativePositionAxes = Axes.X;

        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;

        // Both values are fractions of the song length. With StartTime 30000, Length 2000 and
        // MaxValue 120000, X is 0.25 and Width is about 0.0167 of the parent's width.
        X = (float)(HitObject.StartTime / AudioTime.MaxValue);
        Width = (float)(HitObject.Length / AudioTime.MaxValue);

        AddInternal(_bg = new FlexContainer
        {
            Colour = _baseColour,
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.3f,
            Height = 0.9f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
            },
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        });


        AddInternal(Head = new FlexContainer
        {
            RelativeSizeAxes = Axes.Y,
            Width = 20,
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreRight,
            Masking = true,

            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Radius = 3,
                Colour = Colour4.Black.Opacity(0.3f)
            },

            CornerRadius = 5,

            Colour = _baseColour,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both
            }
        });


        // The tail is anchored at the right edge and extends left from it, so that dragging the
        // tail is how the note is resized.
        AddInternal(Tail = new FlexContainer
        {
            RelativeSizeAxes = Axes.Y,
            Width = 20,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Masking = true,

            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Radius = 3,
                Colour = Colour4.Black.Opacity(0.3f)
            },

            CornerRadius = 5,

            Colour = _baseColour,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1
                },
                _grabHandler = new Container
                {
                    RelativeSizeAxes = Axes.Both,
                    Children =
                    [
                        new CircularContainer
                        {
                            Size = new Vector2(10),
                            Masking = true,
                            Anchor = Anchor.CentreRight,
                            Origin = Anchor.CentreRight,
                            Depth = 0,
                            Colour = GameColors.Background,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Colour4.White
                            }
                        },
                        new CircularContainer
                        {
                            Size = new Vector2(10),
                            Masking = true,
                            Anchor = Anchor.CentreRight,
                            Origin = Anchor.CentreRight,
                            Y = -15,
                            Depth = 0,
                            Colour = GameColors.Background,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Colour4.White
                            }
                        },
                        new CircularContainer
                        {
                            Y = 15,
                            Size = new Vector2(10),
                            Masking = true,
                            Anchor = Anchor.CentreRight,
                            Origin = Anchor.CentreRight,
                            Depth = 0,
                            Colour = GameColors.Background,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Colour4.White
                            }
                        }
                    ]
                }
            }
        });

        // A head or tail click passes local = true, so TriggerSelect is raised with only that end
        // selected.
        Head.OnClickEvent += _ =>
        {
            SelectHead(true);
        };
        Tail.OnClickEvent += _ =>
        {
            SelectTail(true);
        };

        // Drags that start on the tail are handed to the resize handlers rather than the note's
        // own move handlers.
        Tail.OnDragStartEvent += OnResizeStart;
        Tail.OnDragEvent += OnResize;
        Tail.OnDragEndEvent += OnResizeEnd;
        
        // A click that lands while the head or tail is hovered is left to that block's own
        // handler. Otherwise the click asks for whole-note selection through TriggerSelect,
        // without setting the local flag.
        _bg.OnClickEvent += _ =>
        {
            if (Head.IsHovered || Tail.IsHovered) return;
            TriggerSelect?.Invoke(this);
        };

        // The grip dots on the tail are hidden while the editor is locked.
        Locked.ValueChanged += b =>
        {
            _grabHandler.Alpha = b.NewValue ? 0 : 1;
        };

        // The labels must exist before ReloadHitSounds runs, because it writes their icon, text
        // and volume ring.
        GenerateHeadLabel();
        GenerateTailLabel();
        ReloadHitSounds();
    }

    private void GenerateHeadLabel()
    {
        Head.Add(_statContainerStart = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Padding = new MarginPadding
            {
                Vertical = 5
            },
            Alpha = 0
        });

        // The hit sound labels stay hidden until Locked becomes true.
        Locked.ValueChanged += b =>
        {
            _statContainerStart.Alpha = b.NewValue ? 1 : 0;
        };

        _hitSoundIconStart = new SpriteIcon
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(15),
            Colour = Colour4.Black
        };

        _hitSoundGroupIconStart = new SpriteText
        {
            Font = new FontUsage("Varela", 15),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Y = 20,
            Colour = Colour4.Black
        };

        // The volume ring starts full at 1 and is replaced by the note's volume in
        // ReloadHitSounds. The bindable limits it to the range 0 to 1.
        _volumeCircleStart = new CircularProgress
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Size = new Vector2(15),
            Colour = Colour4.Black,
            Current = new BindableDouble(1)
            {
                MinValue = 0,
                MaxValue = 1
            }
        };

        // The velocity ring sits 20 units above the volume ring and is refreshed every frame in
        // Update from HitObject.Speed.
        _velocityCircleStart = new CircularProgress
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Size = new Vector2(15),
            Colour = Colour4.Black,
            Y = -20,
            Current = new BindableDouble(1)
            {
                MinValue = 0,
                MaxValue = 1
            }
        };

        _statContainerStart.AddRange([_hitSoundIconStart, _hitSoundGroupIconStart, _volumeCircleStart, _velocityCircleStart]);
    }

    private void GenerateTailLabel()
    {
        Tail.Add(_statContainerEnd = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Padding = new MarginPadding
            {
                Vertical = 5
            },
            Alpha = 0
        });

        Locked.ValueChanged += b =>
        {
            _statContainerEnd.Alpha = b.NewValue ? 1 : 0;
        };

        _hitSoundIconEnd = new SpriteIcon
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(15),
            Colour = Colour4.Black
        };

        _hitSoundGroupIconEnd = new SpriteText
        {
            Font = new FontUsage("Varela", 15),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Y = 20,
            Colour = Colour4.Black
        };

        _volumeCircleEnd = new CircularProgress
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Size = new Vector2(15),
            Colour = Colour4.Black,
            Current = new BindableDouble(1)
            {
                MinValue = 0,
                MaxValue = 1
            }
        };

        _velocityCircleEnd = new CircularProgress
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Size = new Vector2(15),
            Colour = Colour4.Black,
            Y = -20,
            Current = new BindableDouble(1)
            {
                MinValue = 0,
                MaxValue = 1
            }
        };

        _statContainerEnd.AddRange([_hitSoundIconEnd, _hitSoundGroupIconEnd, _volumeCircleEnd, _velocityCircleEnd]);
    }

    /// <summary>
    /// Counts notes whose start lies within about 1.67 ms of this one. The count includes this
    /// note, so two or more means the note is stacked with at least one other.
    /// </summary>
    public void Reload()
    {
        // The fade below runs only when the colour changed, so a selected note keeps its
        // highlight and a note no longer stacked gets its lane colour back.
        var previousColour = _baseColour;
        // The lane colour is restored first so that the Lighten call further down always works
        // from the plain lane colour and does not lighten again on every reload.
        _baseColour = HitObject.Position == NotePosition.Left
            ? GameColors.Tertiary
            : GameColors.Primary;

        //We need to do this check because otherwise it may change short notes as well
        if (WorkingBeatmap.HitObjects.Count(s => Math.Abs(s.StartTime - HitObject.StartTime) < 1.6666666f) >= 2)
        //this bool is evil! since it can survive 1/3 of a frame, the note colour stutters
        {
            // Three or more notes share the start. If at least two of them, this one included, are
            // in this note's lane, the shared colour is lightened; otherwise the plain shared
            // colour is used.
            if (WorkingBeatmap.HitObjects.Count(s =>
                    Math.Abs(s.StartTime - HitObject.StartTime) < 1.6666666f) > 2)
            {
                if (WorkingBeatmap.HitObjects.Count(s =>
                        Math.Abs(s.StartTime - HitObject.StartTime) < 1.6666666f &&
                        s.Position == HitObject.Position) >= 2)
                {
                    _baseColour = GameColors.DeltaGameplaySecondaryLow.Lighten(0.8f);
                }
                else
                {
                    //ring color
                    _baseColour = GameColors.DeltaGameplaySecondaryLow;
                }
            }
            else
            {
                // Exactly two notes share the start. For example, two left-lane notes at 1000 ms
                // lighten the lane colour, while one left and one right note both take
                // DeltaGameplaySecondaryLow.
                if (WorkingBeatmap.HitObjects.Count(s =>
                        Math.Abs(s.StartTime - HitObject.StartTime) < 1.6666666f && s.Position == HitObject.Position) >= 2)
                {
                    _baseColour = _baseColour.Lighten(0.8f);
                }
                else
                {
                    _baseColour = GameColors.DeltaGameplaySecondaryLow;
                }
            }
        }

        if (_baseColour == previousColour)
            return;

        _bg.FadeColour(_baseColour, 100);
        Head.FadeColour(_baseColour, 100);
        Tail.FadeColour(_baseColour, 100);
    }

    /// <summary>
    /// Rebuilds both end samples and refreshes their labels from the current HitObject fields.
    /// ApplyState calls it again after editing those fields.
    /// </summary>
    public void ReloadHitSounds()
    {
        var backedStorage = _backedStorage ??=
            new StorageBackedResourceStore(Storage.GetStorageForDirectory(WorkingBeatmap.Set.SetPath));

        _startSound = LoadHitSound(HitObject.StartHitSound, HitObject.StartHitSoundGroup, backedStorage);
        // The sample's volume and the label ring both come from the same per-end volume value.
        _startSound.Volume.Value = HitObject.StartHitSoundVolume;
        _hitSoundIconStart.Icon = HitObject.StartHitSound.GetIcon();
        _hitSoundGroupIconStart.Text = HitObject.StartHitSoundGroup.ToString();
        _volumeCircleStart.Current.Value = HitObject.StartHitSoundVolume;

        _endSound = LoadHitSound(HitObject.EndHitSound, HitObject.EndHitSoundGroup, backedStorage);
        _endSound.Volume.Value = HitObject.EndHitSoundVolume;
        _hitSoundIconEnd.Icon = HitObject.EndHitSound.GetIcon();
        _hitSoundGroupIconEnd.Text = HitObject.EndHitSoundGroup.ToString();
        _volumeCircleEnd.Current.Value = HitObject.EndHitSoundVolume;
    }

    /// <summary>
    /// Looks for a file in three places in turn: the set folder's grouped file (for example
    /// name-2.wav for group 2), then the set folder's plain name.wav, then the default sample
    /// store's name.wav.
    /// </summary>
    private Sample LoadHitSound(NoteHitSound hitSound, int group, StorageBackedResourceStore backedStorage)
    {
        var fileName = hitSound.GetFileName();
        var setPath = WorkingBeatmap.Set.SetPath;

        var groupedHitsoundPath = System.IO.Path.Combine(setPath, $"{fileName}-{group}.wav");
        var localHitsoundPath = System.IO.Path.Combine(setPath, $"{fileName}.wav");

        if (System.IO.File.Exists(groupedHitsoundPath))
        {
            return (_setSampleStore ??= Audio.GetSampleStore(backedStorage))
                .Get(groupedHitsoundPath);
        }

        if (System.IO.File.Exists(localHitsoundPath))
        {
            return (_setSampleStore ??= Audio.GetSampleStore(backedStorage))
                .Get(localHitsoundPath);
        }

        return Audio.GetSampleStore()
            .Get($"{fileName}.wav");
    }

    /// <summary>
    /// Right-click deletes the note and consumes the event. Every other button returns false,
    /// leaving the event unhandled.
    /// </summary>
    protected override bool OnMouseDown(MouseDownEvent e)
    {
        base.OnMouseDown(e);

        switch (e.Button)
        {
            case MouseButton.Right:
                // The note is removed from the beatmap's list before expiring, so the global
                // reload no longer sees it when it recounts stacks.
                WorkingBeatmap.HitObjects.Remove(HitObject);

                //In case IEditableItem is lended somewhere. It will keep the note fading out, until GC set it free
                Expire();

                TriggerGlobalReload?.Invoke();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The velocity rings are updated every frame even when audio is stopped. Click playback only
    /// runs while the audio manager reports that it is running.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        _velocityCircleStart.InnerRadius = 0.5f;

        _velocityCircleEnd.InnerRadius = 0.5f;

        // Speeds from 0 to 1 fill the ring from 0 to half. Higher speeds add Speed/20 to half, so
        // a speed of 2 gives 0.6 and a speed of 10 fills the ring.
        if (HitObject.Speed <= 1f)
        {
            _velocityCircleStart.Current.Value = HitObject.Speed * 0.5f;
            _velocityCircleEnd.Current.Value = HitObject.Speed * 0.5f;
        }
        else
        {
            _velocityCircleStart.Current.Value = 0.5f + ((HitObject.Speed / 10) * 0.5f);
            _velocityCircleEnd.Current.Value = 0.5f + ((HitObject.Speed / 10) * 0.5f);
        }

        if (!AudioManager.IsRunning)
            return;
        
        //playback clicks
        var delta = Math.Abs(AudioTime.Value - _lastTime);
        // If the audio time moved by roughly one frame's elapsed time, playback is treated as
        // continuous. For example, audio that moved 17 ms in a 16.7 ms frame plays clicks, while a
        // jump of 2000 ms is more than 5 ms off and counts as a seek, so it plays nothing.
        var started = Clock.ElapsedFrameTime;

        //Prevents some stuttering when seeking
        if (!(Math.Abs(delta - started) > 5))
        {
            // The start sample plays only on the frame where the audio time goes from before
            // StartTime to at or after it, and only within 1000 ms of it.
            if (Math.Abs(AudioTime.Value - (HitObject.StartTime))
                <= 1000 &&
                AudioTime.Value >= HitObject.StartTime &&
                _lastTime < HitObject.StartTime)
            {
                _startSound?.Play();
            }

            // The end time is StartTime + Length, and it uses the same crossing test as the start.
            if (Math.Abs(AudioTime.Value - (HitObject.StartTime + HitObject.Length))
                <= 1000 &&
                AudioTime.Value >= HitObject.StartTime + HitObject.Length &&
                _lastTime < HitObject.StartTime + HitObject.Length)
            {
                _endSound?.Play();
            }
        }

        // Updated on every running frame, including frames treated as seeks, so a seek cannot
        // trigger a crossing on the following frame.
        _lastTime = AudioTime.Value;
    }

    /// <summary>
    /// Selects the whole note and sets the state to All. When the previous selection came from this
    /// note's own click, the call only clears the flag and returns, leaving the head-only or
    /// tail-only state in place.
    /// </summary>
    public void Select()
    {
        if (_selectInitiatedLocally)
        {
            _selectInitiatedLocally = false;
            return;
        }

        SelectHead();
        SelectTail();
        _bg.FadeColour(Colour4.White, 100, Easing.OutQuint);
        
        CurrentSelectedState = SelectedState.All;
    }

    /// <summary>
    /// Restores the head, tail and body to the current base colour and clears both the state and
    /// the local flag.
    /// </summary>
    public void Deselect()
    {
        DeselectHead();
        DeselectTail();
        
        _bg.FadeColour(_baseColour, 100, Easing.OutQuint);
        
        CurrentSelectedState = SelectedState.None;
        _selectInitiatedLocally = false;
    }

    public event Action<IEditorNote> TriggerSelect;

    /// <summary>
    /// The velocity always applies to the whole note. The hit sound, group and volume go only to
    /// the selected end or ends, and the samples are then reloaded so playback and labels match.
    /// </summary>
    public void ApplyState(NoteStateApply state)
    {
        if (CurrentSelectedState == SelectedState.None)
            throw new InvalidOperationException(
                "Cannot apply state to a note that is not selected");

        HitObject.Speed = state.Velocity;
        if (CurrentSelectedState is SelectedState.Head or SelectedState.All)
        {
            HitObject.StartHitSound = state.HitSound;
            HitObject.StartHitSoundGroup = state.HitSoundGroup;
            HitObject.StartHitSoundVolume = state.HitSoundVolume;
        }

        if (CurrentSelectedState is SelectedState.Tail or SelectedState.All)
        {
            HitObject.EndHitSound = state.HitSound;
            HitObject.EndHitSoundGroup = state.HitSoundGroup;
            HitObject.EndHitSoundVolume = state.HitSoundVolume;
        }
        ReloadHitSounds();
    }

    private void DeselectTail()
    {
        Tail.FadeColour(_baseColour, 100, Easing.OutQuint);
    }

    private void DeselectHead()
    {
        Head.FadeColour(_baseColour, 100, Easing.OutQuint);
    }

    /// <summary>
    /// Each call replaces the state with Head alone, even if the tail was highlighted before. Only
    /// a local call raises TriggerSelect.
    /// </summary>
    public void SelectHead(bool local = false)
    {
        Head.FadeColour(Colour4.White, 100, Easing.OutQuint);
        CurrentSelectedState = SelectedState.Head;
        _selectInitiatedLocally = local;

        if (local)
            TriggerSelect?.Invoke(this);
    }

    /// <summary>
    /// Each call replaces the state with Tail alone. Only a local call raises TriggerSelect.
    /// </summary>
    public void SelectTail(bool local = false)
    {
        Tail.FadeColour(Colour4.White, 100, Easing.OutQuint);
        CurrentSelectedState = SelectedState.Tail;
        _selectInitiatedLocally = local;
        
        if (local)
            TriggerSelect?.Invoke(this);
    }
    /// <summary>
    /// Selecting the tail first means a resize always leaves the tail as the selected end before
    /// the resize listeners run.
    /// </summary>
    private void OnResizeStart(DragStartEvent e)
    {
        SelectTail(true);
        ResizeStartEvent?.Invoke(this, e);
    }
    private void OnResize(DragEvent e)
    {
        ResizeEvent?.Invoke(this, e);
    }

    private void OnResizeEnd(DragEndEvent e)
    {
        ResizeEndEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Dragging the note itself forwards screen-space mouse positions to the move listeners.
    /// Returning true lets OnDrag and OnDragEnd follow.
    /// </summary>
    protected override bool OnDragStart(DragStartEvent e)
    {
        StartNoteDragging?.Invoke(this, e.ScreenSpaceMousePosition);
        return true;
    }

    protected override void OnDrag(DragEvent e)
    {
        NoteDragging?.Invoke(this, e.ScreenSpaceMousePosition);
    }

    protected override void OnDragEnd(DragEndEvent e)
    {
        EndDragging?.Invoke(this, e.ScreenSpaceMousePosition);
    }

    /// <summary>
    /// The interface's Expire forwards straight to the drawable's own Expire.
    /// </summary>
    void IEditorNote.Expire(bool calculateLifetimeStart = false) => base.Expire(calculateLifetimeStart);

    /// <summary>
    /// The sample store and the resource storage are created here on demand, so they are released
    /// here after the base disposal.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);
        _setSampleStore?.Dispose();
        _backedStorage?.Dispose();
    }
}
