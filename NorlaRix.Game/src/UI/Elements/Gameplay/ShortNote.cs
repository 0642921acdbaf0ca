/*
 * Draws one short note that sweeps along a circular arc toward the hit point, with fades, hit and
 * miss animations and a hit sound. The constructor copies fields from the hit object and places
 * the note at a resting angle. Load then picks the note's sample, computes its visibility window
 * and sets its colours and anchors. While the music clock is inside that window, each Update maps
 * the time to an angle. The Angle setter turns that angle into a rotation and a position. Hit,
 * Miss, SilentSkip and Rollback switch the shared _isDown flag that stops or restarts this motion.
 */
using System.IO;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Configuration.Tracking;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.IO.Stores;
using osu.Framework.Platform;
using osu.Framework.Timing;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.Gameplay;

public class ShortNote : Container, INote
{
    public HitObject Note { get; }

    [Resolved]
    private GameBase GameBase { get; set; }


    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    public NoteHitSound Sound { get; set; }

    private readonly int _rotationBase;

    private float _angle;

    public float Angle
    {
        get => _angle;
        set
        {
            _angle = value;
            // The sign flips mirror the sweep for bottom notes and for right-moving notes.
            // Example: a top, left note at Angle 90 gets rotation 180 + 90 = 270 and an arc angle
            // of 90 + 90 = 180 degrees; a bottom, left note gets rotation 0 - 90 = -90 and arc
            // angle -90 - 90 = -180 degrees.
            int baseMultiplier = NotePosition == NotePosition.Top ? 1 : -1;
            int oppositeMultiplier = Direction == NoteDirection.Left ? 1 : -1;

            Rotation = _rotationBase + (value * baseMultiplier * oppositeMultiplier);
            // The arc has radius 500 around a centre 1100 units above the origin for top notes or
            // below it for bottom notes; the degrees are converted to radians for the helper.
            Position = MathUtils.GetCircularPosition(500,
                new Vector2(0, NotePosition == NotePosition.Top ? -1100 : 1100),
                MathHelper.DegreesToRadians((value * baseMultiplier * oppositeMultiplier) + (90 * baseMultiplier)));
        }
    }

    private bool _hidden;

    private Sample _hitSound;
    private ISampleStore _mapSampleStore;

    private bool _isDown;
    private float _scrollSpeed;

    public double SpeedOffset { get; private set; }

    public ShortNote(HitObject note)
    {
        Note = note;
        Offset = note.StartTime;
        Direction = note.Direction;
        NotePosition = note.Position;
        Sound = note.StartHitSound;
        Depth = 0;
        AlwaysPresent = true;
        Length = 0;
        Width = 20;
        Height = 500;

        // This value, Direction and NotePosition must be set before Angle is assigned, because the
        // Angle setter reads all three.
        _rotationBase = note.Position == NotePosition.Top ? 180 : 0;
        // 90 lies outside the -45 to 45 range that Update produces, so the note starts off its
        // visible path.
        Angle = 90;
        Alpha = 0;
    }

    public int Offset { get; set; }
    public NoteDirection Direction { get; set; }
    public NotePosition NotePosition { get; set; }
    public int Length { get; set; }
    public InputSettings Handling { get; set; }
    public IClock MusicClock { get; set; }

    public void Miss()
    {
        // Once a note is resolved, later Miss or Hit calls do nothing until Rollback clears the
        // flag.
        if (_isDown) return;
        _isDown = true;
        Colour = Color4.Red;
        AlwaysPresent = false;

        this.ScaleTo(1.5f, 300, Easing.Out);
        this.FadeOutFromOne(300, Easing.Out);
    }

    public void Hit()
    {
        if (_isDown) return;

        if (InputConfigManager.IsGamepad(Handling)) GamepadUtils.RumbleHit();

        _isDown = true;
        Colour = Color4.White;
        AlwaysPresent = false;

        this.ScaleTo(1.2f, 300, Easing.Out);
        this.FadeOutFromOne(300, Easing.Out);

        // _hitSound is assigned in Load, so this needs loading to have finished.
        _hitSound.Play();
    }

    /// <summary>
    /// Returns the note to its unplayed state. Setting _scrollSpeed to 0 makes the next in-window
    /// Update start the fade-in again.
    /// </summary>
    public void Rollback()
    {
        _isDown = false;
        Handling = InputSettings.None;
        this.ClearTransforms();
        Colour = NotePosition == NotePosition.Bottom ? GameColors.Primary : GameColors.Tertiary;
        Alpha = 0;
        AlwaysPresent = true;
        _scrollSpeed = 0;
        this.ScaleTo(1);
    }

    /// <summary>
    /// Resolves the note without an animation, sound or rumble.
    /// </summary>
    public void SilentSkip()
    {
        _isDown = true;
        this.ClearTransforms();
        Colour = NotePosition == NotePosition.Bottom ? GameColors.Primary : GameColors.Tertiary;
        Alpha = 0;
        AlwaysPresent = false;
    }

    private bool _jump;

    public void SetJump()
    {
        _jump = true;

        // The result depends on call order: after SetDouble this uses the lightened Secondary
        // colour, and a later SetDouble replaces it with plain Secondary.
        Colour4 c = _double ? GameColors.Secondary : (NotePosition == NotePosition.Top ? GameColors.Tertiary : GameColors.Primary);
        Colour = c.Lighten(0.8f);

        // The extra box sits just past one side edge, with its gradient fading away from the note,
        // and the side is chosen from direction and position.
        if ((Direction == NoteDirection.Left && NotePosition == NotePosition.Bottom)
            || (Direction == NoteDirection.Right && NotePosition == NotePosition.Top))
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Width = Width,
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreLeft,
                Colour = ColourInfo.GradientHorizontal(Colour4.White.Opacity(0.5f), Colour4.White.Opacity(0))
            });
        else
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Width = Width,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreRight,
                Colour = ColourInfo.GradientHorizontal(Colour4.White.Opacity(0), Colour4.White.Opacity(0.5f))
            });
    }

    private bool _double;

    public void SetDouble()
    {
        _double = true;
        Colour = _jump ? GameColors.Secondary : ColourInfo.GradientVertical(GameColors.Secondary, GameColors.Secondary.Opacity(0.3f));
    }

    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager manager, NativeStorage storage, GameConfigManager gameConfigManager)
    {
        Child = new Box
        {
            RelativeSizeAxes = Axes.Both
        };

        // Uses the last speed change starting before the note, or 1 if there is none, combined
        // with the note's own speed.
        float speedMultiplier = MapManager.CurrentDiff.GetSpeedChanges().FindNearestBefore(s => s.StartTime, Note.StartTime)?.Speed ?? 1;
        // SpeedOffset is half the visibility window, so the note shows from Offset - SpeedOffset
        // to Offset + SpeedOffset.
        SpeedOffset = MathUtils.GetSpeedTimeFromSpeed(gameConfigManager.Get<float>(MainSettings.TrackSpeed), speedMultiplier * Note.Speed);

        _hidden = (GameBase.Mods & Mods.Hidden) != 0;

        string fn = Note.StartHitSound.GetFileName();

        StorageBackedResourceStore store = new StorageBackedResourceStore(storage.GetStorageForDirectory(Path.Combine(MapManager.CurrentSet.SetPath)));

        // Sample lookup order is: the group-specific file in the set folder, then the plain file
        // there, then the default sample store.
        if (File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, $"{fn}-{Note.StartHitSoundGroup}.wav")))
            _hitSound = (_mapSampleStore = manager.GetSampleStore(store)).Get(Path.Combine(MapManager.CurrentSet.SetPath, $"{fn}-{Note.StartHitSoundGroup}.wav"));
        else if (File.Exists(Path.Combine(MapManager.CurrentSet.SetPath, $"{fn}.wav")))
            _hitSound = (_mapSampleStore = manager.GetSampleStore(store)).Get(Path.Combine(MapManager.CurrentSet.SetPath, $"{fn}.wav"));
        else
            _hitSound = manager.GetSampleStore().Get($"{fn}.wav");
        _hitSound.Volume.Value = Note.StartHitSoundVolume;

        if (NotePosition == NotePosition.Bottom)
        {
            Colour = GameColors.Primary;
            Anchor = Anchor.BottomCentre;
            Origin = Anchor.TopCentre;
        }
        else
        {
            Colour = GameColors.Tertiary;
            Anchor = Anchor.TopCentre;
            Origin = Anchor.TopCentre;
        }

        // Fades the chosen colour vertically to fully transparent.
        Colour = ColourInfo.GradientVertical(Colour, ((Colour4)Colour).Opacity(0));
    }

    protected override void Update()
    {
        if (MapManager.CurrentDiff == null) return;

        // Outside the window, or after the note is resolved, the angle is not updated and
        // base.Update is skipped.
        if (MusicClock == null || MusicClock.CurrentTime < Offset - SpeedOffset || MusicClock.CurrentTime > Offset + SpeedOffset || _isDown) return;

        // The first in-window frame starts the fade. Example: SpeedOffset 1000 and frequency 1
        // give a 250 ms fade-in and a 500 ms fade-out.
        if (_scrollSpeed == 0)
        {
            _scrollSpeed = AudioManager.CurrentSpeed;

            double fadeInOffset = (SpeedOffset / AudioManager.CurrentTrack.Frequency.Value) / 4;
            double fadeOutOffset = (SpeedOffset / AudioManager.CurrentTrack.Frequency.Value) / 2;
            // With Hidden, the note fades out after fading in, except for notes at or before 1200
            // + fadeOutOffset.
            if (_hidden && Offset > 1200 + fadeOutOffset)
            {
                this.FadeInFromZero(fadeInOffset, Easing.Out).Then().FadeOut(fadeOutOffset);
            }
            else
            {
                this.FadeInFromZero(fadeInOffset, Easing.Out);
            }
        }

        // This runs from 0 at the window start through 0.5 at Offset to 1 at the end, so Angle
        // goes from -45 through 0 at hit time to 45.
        double currentPercentage = (MusicClock.CurrentTime - (Offset - SpeedOffset)) / (SpeedOffset * 2);

        Angle = (float)(90 * currentPercentage) - 45;

        base.Update();
    }

    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);
        // Only the map-specific store was created here, so the default store is left alone.
        _mapSampleStore?.Dispose();
    }
}
