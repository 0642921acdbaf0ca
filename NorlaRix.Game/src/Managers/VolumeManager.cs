/*
 * Shows an on-screen volume overlay and changes a volume value held in a bindable, which is tied
 * to the framework's universal volume setting on desktop. Callers drive it through Adjust, which
 * steps and clamps the value, plays a pitched feedback sample, restarts the inactivity clock and
 * shows the overlay. Update hides the overlay once no adjustment has happened for more than 1000
 * time units. Show and Hide both check the shared hidden flag, so repeated calls do not restart
 * their fade and slide transforms.
 */
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.Providers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Logging;
using osuTK;
using System;

namespace NorlaRix.Game.Managers;

public partial class VolumeManager : Container
{
    /// <summary>
    /// Volume level in the range 0 to 1, kept there by the clamping in Adjust.
    /// </summary>
    private readonly BindableDouble _adjustment = new(0);
    private Sample _audioFeedback;
    private Box _gradiant;
    /// <summary>
    /// Time of the last Adjust call, compared against GameBase.UtcTime to limit feedback sounds and
    /// to decide when to hide.
    /// </summary>
    private long _lastActive;
    private bool _hidden = true;
    private Box _volumeBar;
    private Container _volumeMeter;
    private SpriteText _volumeText;

    public VolumeManager()
    {
        RelativeSizeAxes = Axes.X;
        Size = new Vector2(1, 300);
        Anchor = Origin = Anchor.BottomCentre;
        Depth = -1;
        // AlwaysPresent keeps Update running while Alpha is 0, so the auto-hide check still runs
        // when the overlay is invisible.
        AlwaysPresent = true;
        Alpha = 0;
        // Starts 30 units below its resting place; Show slides it to Y 0 and Hide slides it back
        // to 30.
        Y = 30;
    }

    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager audio, FrameworkConfigManager configManager, IPlatformProvider platformProvider)
    {
        // Only on desktop does the value follow and write the framework volume setting; elsewhere
        // it is local state that starts at 0.
        if (platformProvider.Platform == Enums.Platform.Desktop)
            configManager.BindWith(FrameworkSetting.VolumeUniversal, _adjustment);

        _audioFeedback = audio.Samples.Get("vol-change.wav");

        _gradiant = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Colour = ColourInfo.GradientVertical(
                new Colour4(0.05f, 0.05f, 0.05f, 0.0f),
                new Colour4(0.05f, 0.05f, 0.05f, 0.9f)
            ),
            Depth = 1
        };
        
        // Fills the meter in relative units, so its X size is the volume fraction set in Adjust.
        _volumeBar = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Size = new Vector2(1, 1),
            Colour = Colour4.Orange,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
        };

        _volumeMeter = new Container
        {
            Size = new Vector2(700, 20),
            Y = -30,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Masking = true,
            CornerRadius = 10,
            BorderColour = new Colour4(0.1f, 0.1f, 0.1f, 1.0f),
            BorderThickness = 5f,
            Depth = 0,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = new Colour4(0.08F, 0.08F, 0.08F, 1.0F)
                },
                _volumeBar
            }
        };

        _volumeText = new SpriteText
        {
            Text = "100%",
            Font = new FontUsage("Varela", 50),
            Y = -55,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Depth = 0
        };

        Add(_volumeText);
        Add(_volumeMeter);
        Add(_gradiant);
    }

    public void Adjust(GlobalInput action, float amount = 1f)
    {
        var oldValue = _adjustment.Value;
        // Values at or below the threshold step by 0.01 and larger ones by 0.05, and the threshold
        // differs by direction, giving fine steps at low volume. For example, VolumeUp from 0.5
        // with amount 1 gives 0.55.
        var threshold = action == GlobalInput.VolumeDown ? 0.2f : 0.19f;

        switch (action)
        {
            case GlobalInput.VolumeUp:
                _adjustment.Set(
                    _adjustment.Value + amount * (_adjustment.Value <= threshold ? 0.01f : 0.05f)
                );
                break;
            case GlobalInput.VolumeDown:
                _adjustment.Set(
                    _adjustment.Value - amount * (_adjustment.Value <= threshold ? 0.01f : 0.05f)
                );
                break;
        }

        // Clamping runs after the step, so a large amount can overshoot and still ends at 0 or 1.
        if (_adjustment.Value > 1)
            _adjustment.Set(1);
        else if (_adjustment.Value < 0)
            _adjustment.Set(0);

        if (_hidden)
            Show();

        if (_adjustment.Value != oldValue)
        {
            // Pitch follows volume: 0.5 at silence, 1.0 at full volume.
            _audioFeedback.Frequency.Set(0.5 + _adjustment.Value * 0.5);

            // Rapid repeats within 12 time units of the previous adjustment change the pitch but
            // play no sound.
            if (GameBase.UtcTime - _lastActive > 12)
            {
                _audioFeedback.Play();
            }
        }

        // Updated on every call, even when the value did not change, so pressing at a limit keeps
        // the overlay visible.
        _lastActive = GameBase.UtcTime;
        _volumeBar.TransformTo("Size", new Vector2((float)_adjustment.Value, 1), 100, Easing.Out);
        _volumeText.Text = (int)Math.Round(_adjustment.Value * 100) + "%";
    }

    protected override void Update()
    {
        // Hides once more than 1000 time units have passed since the last adjustment.
        if (GameBase.UtcTime - _lastActive > 1000)
        {
            if (!_hidden)
                Hide();
        }

        base.Update();
    }

    public override void Show()
    {
        if (!_hidden)
            return;

        this.FadeIn(300, Easing.Out);
        _hidden = false;
        this.MoveTo(new Vector2(0, 0), 300, Easing.Out);
    }

    public override void Hide()
    {
        if (_hidden)
            return;

        this.FadeOut(500, Easing.InOutQuad);
        _hidden = true;
        this.MoveTo(new Vector2(0, 30), 500, Easing.InOutQuad);
    }
}
