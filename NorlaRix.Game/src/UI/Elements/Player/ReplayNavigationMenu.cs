/*
 * Builds the replay control bar: a play/pause button that drives the shared audio manager
 * directly, a clickable timeline, and a playback-rate slider with preset labels. Seeking and rate
 * changes are not applied here; they are raised as SeekEvent and PlaybackRateEvent for whoever
 * subscribes. Load computes the chart length once and wires every handler. Update then mirrors the
 * audio state each frame into the icon and the progress bar's width.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Player;

public partial class ReplayNavigationMenu : Container
{
    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;
    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    private Box _progress = null!;
    private SpriteIcon _playPauseIcon = null!;

    /// <summary>
    /// End time of the chart. It turns clicks into times and track time into bar width, and it is
    /// computed only once, in Load.
    /// </summary>
    private double _length;

    public event Action<double>? SeekEvent;
    public event Action<double>? PlaybackRateEvent;

    /// <summary>
    /// Only raises the event, so with no subscriber a seek request is dropped.
    /// </summary>
    public void Seek(double time)
        => SeekEvent?.Invoke(time);

    public void PlaybackRate(double rate)
        => PlaybackRateEvent?.Invoke(rate);

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Chart length is taken from the hit object that ends last, not the one that starts last.
        HitObject? hitObject = MapManager.CurrentDiff.HitObjects.MaxBy(s =>
            s.StartTime + s.Length
        );

        // An empty chart gives a length of zero; Update then leaves the progress bar empty.
        _length = hitObject?.StartTime + hitObject?.Length ?? 0;

        FlexContainer play = new FlexContainer
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(70),
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[] 
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.Black,
                    Alpha = 0.5f,
                },
                _playPauseIcon = new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Pause,
                    Size = new Vector2(50),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                },
            }
        };

        AddInternal(play);

        // The dark background box is the first child added. The hover handlers below recolour it
        // together with the icon.
        Box bg = play.Children.First() as Box;

        play.OnHoverEvent += _ => {
            bg!.FadeColour(GameColors.Background, 200, Easing.None);
            _playPauseIcon.FadeColour(GameColors.Secondary, 200, Easing.None);
            };

        play.OnHoverLostEvent += _ => {
            bg!.FadeColour(Colour4.Black, 200, Easing.None);
            _playPauseIcon.FadeColour(Colour4.White, 200, Easing.None);
        };

        // Toggles playback directly on the audio manager. The icon is not changed here; Update
        // switches it on the next frame.
        play.OnClickEvent += _ => {
            if (AudioManager.IsRunning)
                AudioManager.Pause(false);
            else
                AudioManager.Resume();
        };
        
        FlexContainer timeLine = new FlexContainer
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 80,
            Height = 20,
            Width = 1500,
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                new Box
                {
                    // Depth 1 keeps this background behind the progress box at depth -1, because
                    // lower depth draws on top.
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                    Depth = 1,
                },
                _progress = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Width = 0,
                    Depth = -1,
                },
            }
        };

        timeLine.OnHoverEvent += _ => {
            timeLine!.ResizeHeightTo(30, 200, Easing.None);
            _progress.FadeColour(GameColors.Secondary, 200, Easing.None);
        };

        timeLine.OnHoverLostEvent += _ => {
            timeLine!.ResizeHeightTo(20, 200, Easing.None);
            _progress.FadeColour(Colour4.White, 200, Easing.None);
        };

        timeLine.OnClickEvent += @event =>
        {
            // The click's X in the timeline's local space is taken as a fraction of its width and
            // scaled by the chart length. A click at 750 on the 1500-wide bar with a length of
            // 120000 seeks to 60000. Hovering changes only the height, so the width used here
            // stays 1500.
            double time = (@event.MousePosition.X / timeLine.DrawWidth) * _length;
            Seek(time);
        };

        // The rate runs from 0.25 to 2 and starts at 1. Every value change, including those made
        // by the preset labels, is forwarded through PlaybackRateEvent.
        DDSliderBar<double> replayRate = new DDSliderBar<double>
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Width = 280,
            Height = 30,
            SliderColour = GameColors.Secondary,
            Current = new BindableDouble(1)
            {
                MinValue = 0.25,
                MaxValue = 2,
            }
        };

        replayRate.Current.ValueChanged += e => PlaybackRate(e.NewValue);

        AddInternal(timeLine);
        AddInternal(replayRate);
        AddInternal(new SpriteText
        {
            Text = EditorStrings.PlaybackRate,
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.TopCentre,
            X = -140,
            Y = 10,
            Colour = GameColors.SecondarySubtle
        });

        float add = 0;
        // Places one label per preset across the slider's 280-unit width. add steps through 0,
        // 0.25 … 1, giving X = -280, -210, -140, -70 and 0 from the right edge. Each iteration
        // captures its own child, so clicking a label sets the slider to that value and the
        // slider's handler then raises PlaybackRateEvent.
        foreach (float child in new float[] { 0.25f, 0.5f, 1f, 1.5f, 2f })
        {
            AddInternal(new ClickableText
            {
                Text = $"{child}%",
                Font = new FontUsage("Varela", 20),
                Anchor = Anchor.CentreRight,
                Origin = Anchor.BottomCentre,
                X = -280 + (add * 280),
                Y = -10,
                OriginColour = GameColors.SecondarySubtle,
                HoverColour = GameColors.Secondary,
                OnClickEvents = () => replayRate.Current.Value = child,
            });
            add += 0.25f;
        }
    }

    protected override void Update()
    {
        // The icon shows Pause while audio runs and Play otherwise, so it also follows pauses and
        // resumes made elsewhere.
        if (_playPauseIcon is not null)
            _playPauseIcon.Icon = AudioManager!.IsRunning ? FontAwesome.Solid.Pause : FontAwesome.Solid.Play;
        if (_progress is not null)
            _progress.Width = _length > 0 ? (float)Math.Clamp(AudioManager.CurrentTrack!.CurrentTime / _length, 0, 1) : 0;

        base.Update();
    }
}
