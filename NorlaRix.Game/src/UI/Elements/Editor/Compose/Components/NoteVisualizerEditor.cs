/*
 * Draws one short note on the editor timeline as a bar placed by its start time over the track
 * length and coloured by lane and by how many other notes share its timing. It also plays the
 * note's hit sound when playback crosses its start. Clicks, drags, right-click deletion and
 * long-note conversion are passed to a parent through events, apart from the deletion itself,
 * which it does on the shared beatmap. ApplyState writes a NoteStateApply into the hit object and
 * then calls ReloadHitSounds, which refreshes the sample and the stat icons. Samples come from the
 * beatmap set folder first and otherwise from the default sample store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.Shims;
using NorlaRix.Game.Utils;

using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.IO.Stores;
using osu.Framework.Platform;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

/// <summary>
/// Bundles the per-note settings that ApplyState writes in one step; every property is required, so
/// an initializer must set all four.
/// </summary>
public readonly struct NoteStateApply
{
    public required float HitSoundVolume { get; init; }
    public required NoteHitSound HitSound { get; init; }
    public required int HitSoundGroup { get; init; }
    public required float Velocity { get; init; }

    /// <summary>
    /// Full volume, normal hit sound, group 0 and velocity 1.
    /// </summary>
    public static NoteStateApply Default => new NoteStateApply
    {
        HitSoundVolume = 1f,
        HitSound = NoteHitSound.Normal,
        HitSoundGroup = 0,
        Velocity = 1f
    };
}

public partial class ShortNoteEditorSprite : Container, IEditorNote
{
    /// <summary>
    /// The drag events pass the mouse position in screen space, not in this sprite's local space.
    /// </summary>
    public event Action<IEditorNote, Vector2> StartNoteDragging;
    public event Action<IEditorNote, Vector2> NoteDragging;
    public event Action<IEditorNote, Vector2> EndDragging;
    public event Action TriggerGlobalReload;
    public event Action<IEditorNote> TriggerSelect;
    public event Action<ShortNoteEditorSprite> ConvertToLongNoteEvent;
    public Beatmap WorkingBeatmap { get; }

    public HitObject HitObject { get; }
    public BindableDouble AudioTime { get; }
    public BindableBool Locked { get; }

    private Colour4 _baseColour;

    private FlexContainer _noteCont;
    /// <summary>
    /// Audio time seen on the previous running frame, used by Update to detect playback crossing
    /// the note's start.
    /// </summary>
    private double _lastTime;
    private Sample _hitSound;
    /// <summary>
    /// Created on first use in ReloadHitSounds and LoadHitSound, then reused, and disposed in
    /// Dispose.
    /// </summary>
    private StorageBackedResourceStore _backedStorage;
    private ISampleStore _setSampleStore;
    private SpriteIcon _hitSoundIcon;
    private SpriteText _hitSoundGroupIcon;
    private CircularProgress _volumeCircle;
    private CircularProgress _velocityCircle;
    private Container _statContainer;

    [Resolved]
    private NativeStorage Storage { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private osu.Framework.Audio.AudioManager Audio { get; set; }

    public FlexContainer Label { get; private set; }

    public ShortNoteEditorSprite(
        Beatmap workingBeatmap,
        HitObject hitObject,
        BindableDouble audioTime,
        BindableBool locked)
    {
        WorkingBeatmap = workingBeatmap;
        HitObject = hitObject;
        AudioTime = audioTime;
        Locked = locked;

        // A lower depth draws this note in front of siblings that keep the default depth of 0.
        Depth = -1;

        _baseColour = HitObject.Position == NotePosition.Left ? GameColors.Tertiary : GameColors.Primary;

        // Reload fades _noteCont, which only exists after Load, so the first colour pass waits for
        // load to complete.
        OnLoadComplete += _ => Reload();
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Width = 20;
        RelativeSizeAxes = Axes.Y;
        RelativePositionAxes = Axes.X;
        Anchor = Anchor.CentreLeft;
        Origin = Anchor.Centre;
        // X is a fraction of the parent width: a note at 30000 ms on a 120000 ms track sits at
        // 0.25.
        X = (float)(HitObject.StartTime / AudioTime.MaxValue);

        AddInternal(_noteCont = new FlexContainer
        {
            RelativeSizeAxes = Axes.Both,
            Masking = true,
            CornerRadius = 5,
            Colour = _baseColour,
            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Radius = 3,
                Colour = Colour4.Black.Opacity(0.3f),
            },
            Child = new Box { RelativeSizeAxes = Axes.Both },
        });
        // A click on the body only raises TriggerSelect; the subscriber decides whether to call
        // Select.
        _noteCont.OnClickEvent += _ => { TriggerSelect?.Invoke(this); };

        Box bg;
        // Chevron tab to the right of the note, starting transparent; clicking it raises
        // ConvertToLongNoteEvent and Deselect hides it again.
        Label = new FlexContainer
        {
            X = 10,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreLeft,
            RelativeSizeAxes = Axes.Y,
            Height = 0.5f,
            Alpha = 0,
            Width = 20,
            Children =
            [
                bg = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.SecondarySubtle
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.ChevronRight,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(15),
                    Colour = Colour4.Black
                }
            ]
        };
        Label.OnHoverEvent += _ => { bg.FadeColour(GameColors.Secondary, 100); };
        Label.OnHoverLostEvent += _ => { bg.FadeColour(GameColors.SecondarySubtle, 100); };
        Label.OnClickEvent += _ =>
        {
            ConvertToLongNoteEvent?.Invoke(this);
        };

        AddInternal(Label); // for changing point on long notes

        _statContainer = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Padding = new MarginPadding { Vertical = 5 },
            Depth = -1,
            Alpha = 0
        };

        // The stat overlay is visible only while Locked is true; it reacts to changes only, so the
        // starting Alpha of 0 stays until Locked changes.
        Locked.ValueChanged += b => { _statContainer.Alpha = b.NewValue ? 1 : 0; };
        _noteCont.Add(_statContainer);

        _hitSoundIcon = new SpriteIcon
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Size = new Vector2(15),
            Colour = Colour4.Black
        };

        _hitSoundGroupIcon = new SpriteText
        {
            Font = new FontUsage("Varela", 15f),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 20,
            Colour = Colour4.Black
        };

        _volumeCircle = new CircularProgress
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Size = new Vector2(15),
            Current = new BindableDouble(1) { MinValue = 0f, MaxValue = 1f },
            Colour = Colour4.Black
        };
        _velocityCircle = new CircularProgress
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Size = new Vector2(15),
            Colour = Colour4.Black,
            Current = new BindableDouble(1) { MinValue = 0f, MaxValue = 1f },
            Y = -20
        };
        _statContainer.AddRange([_hitSoundIcon, _hitSoundGroupIcon, _volumeCircle, _velocityCircle]);

        // Must run after the icons and circles above exist, because it writes into them.
        ReloadHitSounds();
    }

    protected override bool OnMouseDown(MouseDownEvent e)
    {
        base.OnMouseDown(e);

        // Right-click removes the hit object from the shared list and expires the sprite, then
        // asks for a global reload so the remaining notes recompute their stacking colours.
        if (e.Button is MouseButton.Right)
        {
            WorkingBeatmap.HitObjects.Remove(HitObject);

            Expire(false);
            TriggerGlobalReload?.Invoke();
            return true;
        }

        return false;
    }

    public void Reload()
    {
        // Reset first so a note that is no longer stacked falls back to its lane colour, which the
        // fade below then applies; it runs only when the colour changed, so a selected note keeps
        // its highlight.
        var previousColour = _baseColour;
        _baseColour = HitObject.Position == NotePosition.Left ? GameColors.Tertiary : GameColors.Primary;

        // {self note} {delta}
        if (WorkingBeatmap.HitObjects.Count(isSameTiming) >= 2)
        {
            if (WorkingBeatmap.HitObjects.Count(isSameTiming) > 2) // {self note} {delta} {delta}
            {
                if (WorkingBeatmap.HitObjects.Count(s => isSameTiming(s) && isSamePosition(s)) >= 2) // {self note} {delta} {delta}
                {
                    if (WorkingBeatmap.HitObjects.Count(s => isSameTiming(s) && isSameDirection(s)) >= 2) // {self note} {delta} {delta} {delta}
                    {
                        _baseColour = GameColors.DeltaGameplaySecondaryLow.Lighten(.8f);
                    }
                    else // {self note} {delta} {delta}
                    {
                        _baseColour = _baseColour.Lighten(.8f);
                    }
                }
                else
                {
                    _baseColour = GameColors.DeltaGameplaySecondaryLow;
                }
            }
            else if (WorkingBeatmap.HitObjects.Count(s => isSameTiming(s) && isSamePosition(s)) >= 2) // {self note} {delta}
            {
                _baseColour = _baseColour.Lighten(.8f);
            }
            else // {self note} {delta}
            {
                _baseColour = GameColors.DeltaGameplaySecondaryLow;
            }
        }

        if (_baseColour != previousColour)
            _noteCont.FadeColour(_baseColour, 100);


        // Returns before the local helper functions declared below.
        return;
        // Notes count as simultaneous when their start times differ by less than 1.6666666 ms in
        // either direction.
        bool isSameTiming(HitObject s) => Math.Abs(s.StartTime - HitObject.StartTime) < 1.6666666f;
        bool isSamePosition(HitObject s) => s.Position == HitObject.Position;
        bool isSameDirection(HitObject s) => s.Direction == HitObject.Direction;
    }

    public void ReloadHitSounds()
    {
        // One resource store on the set folder is built on first call and kept for later reloads.
        var storage = _backedStorage ??= new StorageBackedResourceStore(Storage.GetStorageForDirectory(WorkingBeatmap.Set.SetPath));

        _hitSound = LoadHitSound(HitObject.StartHitSound, HitObject.StartHitSoundGroup, storage);
        // Volume is reapplied to the new sample on every reload, so a changed StartHitSoundVolume
        // takes effect at once.
        _hitSound.Volume.Value = HitObject.StartHitSoundVolume;

        _hitSoundIcon.Icon = HitObject.StartHitSound.GetIcon();
        _hitSoundGroupIcon.Text = HitObject.StartHitSoundGroup.ToString();
        // Only volume is shown here; the velocity circle is refreshed every frame in Update.
        _volumeCircle.Current.Value = HitObject.StartHitSoundVolume;
    }

    private Sample LoadHitSound(NoteHitSound hitSound, int group, StorageBackedResourceStore backedStorage)
    {
        var file = hitSound.GetFileName();
        var directory = WorkingBeatmap.Set.SetPath;
        // A group-specific file such as name-2.wav is preferred over the plain name.wav in the
        // same folder.
        var groupPath = Path.Combine(directory, $"{file}-{group}.wav");
        var basePath = Path.Combine(directory, $"{file}.wav");

        if (File.Exists(groupPath))
        {
            // Both set-folder lookups share one sample store, created on first use over the backed
            // storage.
            return (_setSampleStore ??= Audio.GetSampleStore(backedStorage)).Get($"{file}-{group}.wav");
        }

        if (File.Exists(basePath))
        {
            return (_setSampleStore ??= Audio.GetSampleStore(backedStorage)).Get($"{file}.wav");
        }

        // With no file in the set folder, the default store is asked for the plain name, without
        // an existence check.
        return Audio.GetSampleStore().Get(file + ".wav");
    }

    public void Select()
    {
        // Reload fades only when the lane colour changes, so this white highlight survives reloads
        // until Deselect restores _baseColour.
        _noteCont.FadeColour(Colour4.White, 100);
    }

    public void Deselect()
    {
        _noteCont.FadeColour(_baseColour, 100);
        Label.Hide();
    }


    public void ApplyState(NoteStateApply state)
    {
        // Velocity goes into Speed, which Update reads each frame for the velocity circle.
        HitObject.Speed = state.Velocity;
        HitObject.StartHitSound = state.HitSound;
        HitObject.StartHitSoundGroup = state.HitSoundGroup;
        HitObject.StartHitSoundVolume = state.HitSoundVolume;
        ReloadHitSounds();
    }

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

    protected override void Update()
    {
        // Speeds up to 1 fill half the circle linearly, and higher speeds add a tenth of speed
        // times a half: 0.6 gives 0.3, 2 gives 0.6, and 10 gives a full circle; the bindable's
        // MaxValue of 1 clamps anything beyond.
        if (HitObject.Speed <= 1f)
            _velocityCircle.Current.Value = HitObject.Speed * 0.5f;
        else
            _velocityCircle.Current.Value = 0.5f + HitObject.Speed / 10f * 0.5f;

        _velocityCircle.InnerRadius = 0.5f;

        // While audio is stopped, _lastTime is not updated, so the first running frame compares
        // against the last running value.
        if (!AudioManager.IsRunning)
        {
            return;
        }

        // How far audio time moved since the previous running frame, compared with the frame's
        // elapsed time to tell normal playback from a seek.
        var ahead = Math.Abs(AudioTime.Value - _lastTime);
        var now = Clock.ElapsedFrameTime;

        // Plays only when audio advanced within 5 ms of the frame time, the note is within 1000
        // ms, and the start lies in (last, now]; for example, last 995, now 1011 and a 16 ms frame
        // with start 1000 plays.
        if (!(Math.Abs(ahead - now) > 5) && Math.Abs(AudioTime.Value - HitObject.StartTime) <= 1000 && AudioTime.Value >= HitObject.StartTime && _lastTime < HitObject.StartTime)
        {
            _hitSound?.Play();
        }

        _lastTime = AudioTime.Value;
    }

    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);
        // Releases the stores this sprite created lazily, after the base disposal.
        _setSampleStore?.Dispose();
        _backedStorage?.Dispose();
    }
}
