/*
 * A hold note drawn as two arcs on a 2000-unit circle that sweep around as the music clock
 * advances. The constructor copies timing and placement from the HitObject, and Load works out the
 * scroll window (OffsetSpeed), the Hidden mod and the start and end samples. Each frame inside the
 * window, Update adds the arc bodies on first entry, then turns the note and sizes the arcs. Hit
 * or SilentHit marks the note held, then Finish, Miss or SilentSkip ends it; Rollback returns it
 * to its state before the first frame so it can play again.
 */
using System;
using System.IO;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Shims;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Transforms;
using osu.Framework.IO.Stores;
using osu.Framework.Platform;
using osu.Framework.Timing;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Gameplay;

public class LongNote : Container, INote
{
    private readonly int _rotationBase;
    private float _angle;
    private CircularProgress _firstBody;
    private bool _hidden;
    /// <summary>
    /// Set once the note has finished, been missed or been skipped; Update and the other state
    /// methods then do nothing.
    /// </summary>
    private bool _isDown;
    /// <summary>
    /// Zero until the first in-window frame; Update uses it only as a flag to add the bodies and
    /// start the fade-in once.
    /// </summary>
    private float _scrollSpeed;
    private CircularProgress _secondBody;
    private Sample _startSound,
        _endSound;
    private ISampleStore _mapSampleStore;
    /// <summary>
    /// _double is read by SetJump so a double-and-jump note keeps the double colour.
    /// </summary>
    private bool _double,
        _jump;

    public HitObject Note { get; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    public NoteHitSound Sound { get; set; }
    public bool IsKeyDown { get; set; }

    public float Angle
    {
        get => _angle;
        // Rotation is the base plus the angle, mirrored by position and direction: a Top/Left note
        // at Angle 30 gets 180 + 30 = 210, and a Bottom/Left note gets 0 - 30 = -30.
        set
        {
            _angle = value;
            var pos = NotePosition == NotePosition.Top ? 1 : -1;
            var dir = Direction == NoteDirection.Left ? 1 : -1;
            Rotation = _rotationBase + (value * pos * dir);
        }
    }

    /// <summary>
    /// Time on each side of the start time over which the note travels on screen; set in Load.
    /// </summary>
    public double OffsetSpeed { get; private set; }

    public LongNote(HitObject note)
    {
        Note = note;
        Offset = note.StartTime;
        Direction = note.Direction;
        NotePosition = note.Position;
        Sound = note.StartHitSound;
        Depth = 0;
        AlwaysPresent = true;
        Masking = false;
        Length = note.Length;
        Size = new Vector2(2000);
        _rotationBase = note.Position == NotePosition.Top ? 180 : 0;
        // Must follow the assignments above, because the Angle setter reads NotePosition,
        // Direction and _rotationBase.
        Angle = 0;
        Alpha = 0;
    }

    public int Offset { get; set; }
    public int TotalTicks { get; set; }
    public int PassedTicks { get; set; }
    public NoteDirection Direction { get; set; }
    public NotePosition NotePosition { get; set; }
    public int Length { get; set; }
    public IClock MusicClock { get; set; }
    public InputSettings Handling { get; set; }

    public void Miss()
    {
        // A held note can still be missed, since only the finished flag is checked.
        if (_isDown)
            return;

        _isDown = true;
        ClearTransforms();
        Colour = Colour4.Red;
        AlwaysPresent = false;
        this.ScaleTo(1.1f, 300, Easing.Out);
        this.FadeOut(300, Easing.Out);
    }

    public void Hit()
    {
        // Ignored while already held or finished, so the start sound and rumble happen once per
        // press.
        if (_isDown || IsKeyDown)
            return;

        IsKeyDown = true;
        Colour = Colour4.White;
        ClearTransforms();
        Alpha = 1;
        _startSound.Play();
        if (InputConfigManager.IsGamepad(Handling))
            GamepadUtils.RumbleHit();
    }

    public void Rollback()
    {
        Handling = InputSettings.None;
        _isDown = false;
        IsKeyDown = false;
        ClearTransforms();
        Colour = NotePosition == NotePosition.Bottom ? GameColors.Primary : GameColors.Tertiary;

        _firstBody.Current.Value = 0;
        _secondBody.Current.Value = 0;
        this.ScaleTo(1);
        Alpha = 1;
        AlwaysPresent = true;
        // Zeroing this and detaching the bodies without disposing them makes the next in-window
        // Update add them again and replay the fade-in.
        _scrollSpeed = 0;

        Remove(_firstBody, false);
        Remove(_secondBody, false);
    }

    public void SilentHit()
    {
        if (_isDown || IsKeyDown)
            return;

        ClearTransforms();
        Alpha = 1;
        IsKeyDown = true;
        // Pulses between light grey and white until transforms are cleared, with no sound or
        // rumble.
        this.TransformTo(nameof(Colour), (ColourInfo)Colour4.LightGray, 100, Easing.InOutCubic)
            .Then()
            .TransformTo(nameof(Colour), (ColourInfo)Colour4.White, 100, Easing.InOutCubic)
            .Loop(0);
    }

    public void SilentSkip()
    {
        // Setting both flags stops Update and makes Hit, SilentHit, Finish and Miss return at
        // once.
        _isDown = true;
        IsKeyDown = true;
        ClearTransforms();
        Colour = NotePosition == NotePosition.Bottom ? GameColors.Primary : GameColors.Tertiary;
        this.FadeOut();
        AlwaysPresent = false;
    }

    public void SetDouble()
    {
        _double = true;
        Colour = GameColors.Secondary;
    }

    public void SetJump()
    {
        _jump = true;
        // The base colour is Secondary for doubles, otherwise chosen by position, then lightened
        // to mark a jump.
        Colour = (_double ? GameColors.Secondary : NotePosition == NotePosition.Top ? GameColors.Tertiary : GameColors.Primary)
            .Lighten(0.8f);
    }

    [BackgroundDependencyLoader]
    private void Load(NativeStorage storage, osu.Framework.Audio.AudioManager audio, GameConfigManager gameConfigManager)
    {
        // Speed comes from the speed change nearest before the note's start, or 1 when none is
        // found; with the note's own speed and the TrackSpeed setting it gives OffsetSpeed.
        var speed =
            MapManager
                .CurrentDiff.GetSpeedChanges()
                .FindNearestBefore(s => s.StartTime, Note.StartTime)
                ?.Speed
            ?? 1;

        OffsetSpeed =
            MathUtils.GetSpeedTimeFromSpeed(gameConfigManager.Get<float>(MainSettings.TrackSpeed), speed * Note.Speed);
        _hidden = (GameBase.Mods & Mods.Hidden) != 0;

        _hidden = (GameBase.Mods & Mods.Hidden) != 0;

        var name1 = Note.StartHitSound.GetFileName();

        var ss = new StorageBackedResourceStore(storage.GetStorageForDirectory(MapManager.CurrentSet.SetPath));
        _mapSampleStore = audio.GetSampleStore(ss);
        // Lookup order: the set folder's file with the hitsound group suffix, then the plain name
        // in the set folder, then the default sample store.
        _startSound = File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, $"{name1}-{Note.StartHitSoundGroup}.wav"))
            ? _mapSampleStore
                .Get(Path.Combine(MapManager.CurrentSet.SetPath, $"{name1}-{Note.StartHitSoundGroup}.wav"))
            : File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, name1 + ".wav"))
                ? _mapSampleStore.Get(Path.Combine(MapManager.CurrentSet.SetPath, name1 + ".wav"))
                : audio.GetSampleStore().Get(name1 + ".wav");

        _startSound.Volume.Value = Note.StartHitSoundVolume;

        var name2 = Note.EndHitSound.GetFileName();
        _endSound = File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, $"{name2}-{Note.EndHitSoundGroup}.wav"))
            ? _mapSampleStore
                .Get(Path.Combine(MapManager.CurrentSet.SetPath, $"{name2}-{Note.EndHitSoundGroup}.wav"))
            : File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, name2 + ".wav"))
                ? _mapSampleStore.Get(Path.Combine(MapManager.CurrentSet.SetPath, name2 + ".wav"))
                : audio.GetSampleStore().Get(name2 + ".wav");

        _endSound.Volume.Value = Note.EndHitSoundVolume;

        _firstBody = new CircularProgress
        {
            Rotation = -170,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth = 0,
            Alpha = 1,
            InnerRadius = 0.02f,
            Size = new Vector2(1940),
        };

        _secondBody = new CircularProgress
        {
            Rotation = -170,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth = 0.2f,
            Alpha = 0.4f,
            InnerRadius = 0.025f,
            Size = new Vector2(1920),
        };

        _firstBody.AlwaysPresent = true;
        _secondBody.AlwaysPresent = true;

        // The 2000-unit container is centred 1100 units inside the parent's top edge for bottom
        // notes and inside its bottom edge for top notes.
        Position = new Vector2(0, NotePosition == NotePosition.Top ? -1100 : 1100);

        if (NotePosition == NotePosition.Bottom)
        {
            Colour = GameColors.Primary;
            Anchor = Anchor.TopCentre;
            Origin = Anchor.Centre;
        }
        else
        {
            Colour = GameColors.Tertiary;
            Anchor = Anchor.BottomCentre;
            Origin = Anchor.Centre;
        }
    }

    protected override void Update()
    {
        // Only runs from OffsetSpeed before the start time to the end of the hold, while a clock
        // is set and the note has not ended.
        if (MusicClock == null || MusicClock.CurrentTime < Offset - OffsetSpeed ||
            MusicClock.CurrentTime > Offset + OffsetSpeed + Length || _isDown ||
            MusicClock.CurrentTime > Offset + Length)
            return;

        if (_scrollSpeed == 0)
        {
            _scrollSpeed = 1;
            // Fade-in takes a quarter of OffsetSpeed scaled by track frequency; with Hidden the
            // note then fades out over half of it, unless it starts too early for the check on
            // Offset.
            var time = OffsetSpeed / AudioManager.CurrentTrack.Frequency.Value / 4;
            var hiddenTime = OffsetSpeed / AudioManager.CurrentTrack.Frequency.Value / 2;
            Add(_firstBody);
            Add(_secondBody);
            if (_hidden && Offset > 1200 + hiddenTime)
                this.FadeInFromZero(time, Easing.Out)
                    .Then()
                    .FadeOut(hiddenTime);
            else
                this.FadeInFromZero(time, Easing.Out);
        }

        // a rises from 0 at Offset - OffsetSpeed to 1 at Offset + OffsetSpeed, so Angle runs from
        // -45 to 45 and is 0 at the start time. Example: Offset 5000, OffsetSpeed 1000, time 4500
        // gives a = 0.25 and Angle -22.5.
        var a = (MusicClock.CurrentTime - (Offset - OffsetSpeed)) / (OffsetSpeed * 2);
        Angle = (float)(90 * a) - 45;

        // preTime is the arc length in degrees that the hold covers; Length 500 with OffsetSpeed
        // 1000 gives 22.5. curTime works out to min(preTime, Angle + 45), so the arc grows as the
        // note enters, up to its full length.
        var preTime = 45 * Length / OffsetSpeed;
        var curTime = Math.Min(preTime, (Angle + 45) / preTime * preTime);

        if (NotePosition == NotePosition.Bottom && Direction == NoteDirection.Right ||
            NotePosition == NotePosition.Top && Direction == NoteDirection.Left)
        {
            _firstBody.Rotation = (float)-curTime;
            _secondBody.Rotation = (float)-curTime;
        }
        else
        {
            _firstBody.Rotation = 0;
            _secondBody.Rotation = 0;
        }

        var isFirst = Direction == NoteDirection.Left;

        if (NotePosition == NotePosition.Bottom)
        {
            // The arc length in degrees, less the current angle while held, becomes a fraction of
            // a full circle: 22.5 degrees not held gives 0.0625.
            var a1 = (float)(preTime - (IsKeyDown ? Angle : 0) - (preTime - curTime)) / 360;
            _firstBody.Current.Value = a1;
            _secondBody.Current.Value = a1;

            // For a held Bottom/Left note, the bodies and the note angle are pinned at 90 for this
            // frame; the next frame recomputes Angle.
            if (isFirst && IsKeyDown)
            {
                _firstBody.Rotation = 90;
                _secondBody.Rotation = 90;
                Angle = 90;
            }
        }
        else
        {
            var a1 = (float)(preTime - (IsKeyDown ? Angle : 0) - (preTime - curTime)) / 360;
            _firstBody.Current.Value = a1;
            _secondBody.Current.Value = a1;
            if (!isFirst && IsKeyDown)
            {
                _firstBody.Rotation = 90;
                _secondBody.Rotation = 90;
                Angle = 90;
            }
        }

        if (IsKeyDown)
        {
            // The sine goes 0 to 1 to 0 over each 200 units of AudioTime, pulsing the held note
            // between white and light grey.
            Colour = MathUtils.Lerp(
                Colour4.White,
                Colour4.LightGray,
                (float)Math.Sin(Math.PI * (AudioManager.AudioTime % 200) / 200)
            );
            if (InputConfigManager.IsGamepad(Handling))
                GamepadUtils.RumbleFollow();
        }
    }

    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);
        // Releases the map sample store created in Load.
        _mapSampleStore?.Dispose();
    }

    public void Finish()
    {
        // Only a held note that has not already ended can finish; it then plays the end sound.
        if (_isDown || !IsKeyDown)
            return;

        _isDown = true;
        Colour = Colour4.White;
        AlwaysPresent = false;
        this.ScaleTo(1.05f, 300, Easing.Out);
        this.FadeOut(300, Easing.Out);
        _endSound.Play();
        if (InputConfigManager.IsGamepad(Handling))
            GamepadUtils.RumbleHit();
    }
}
