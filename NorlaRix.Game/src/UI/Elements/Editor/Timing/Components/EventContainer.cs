/*
 * Renders one timing event as a clickable row in the editor's event list. A 40-unit strip,
 * coloured by event type, holds a type icon on the left, and an inner panel to its right shows a
 * localised description and the event's start time. A small chevron shows whether the shared audio
 * time is before or past the event. Clicking raises SelectEvent, and a double click also seeks the
 * current track to the event. Update rebuilds the text and the chevron on every frame.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Timing.Components;

public partial class EventContainer : Container
{
    private readonly Colour4 _colour;
    private Container _content = null!;
    private Box _bg = null!;
    private SpriteText _text = null!;
    private SpriteText _time = null!;
    private SpriteIcon _icon = null!;
    /// <summary>
    /// NaN compares unequal to every value, so the first Update always formats the start time.
    /// </summary>
    private float _startTime = float.NaN;
    private bool _selected;

    public Event Event { get; }
    public event Action? SelectEvent;
    public BindableDouble AudioTime { get; }
    public bool Selected { get => _selected; set => _selected = value; }

    [Resolved]
    private GameBase GameBase { get; set; } = null!;
    [Resolved]
    private AudioManager Audio { get; set; } = null!;

    public EventContainer(Event @event, BindableDouble audioTime)
    {
        Event = @event;
        AudioTime = audioTime.CreateLooseBound();

        // Event types other than the three listed fall back to white.
        _colour = @event switch
        {
            BPMChange => Screens.Editor.BPMChangeColour,
            Fever => Screens.Editor.FeverChangeColour,
            SpeedChange => Screens.Editor.SpeedChangeColour,
            _ => Colour4.White
        };
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Height = 40;
        Masking = true;
        CornerRadius = 5;

        AddInternal(_bg = new Box
        {
            Colour = _colour,
            RelativeSizeAxes = Axes.Both,
            Depth = 1,
        });

        AddInternal(_content = new Container
        {
            Masking = true,
            CornerRadius = 5,
            Height = 40,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
        });

        // The width is known only once loading completes. Subtracting 40 leaves room on the left
        // for the type icon, whose 30-unit size plus a 5 margin on each side is exactly 40.
        _content.OnLoadComplete += _ => _content.Width = DrawWidth - 40;

        _content.Add(_text = new SpriteText
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 10,
            Font = new FontUsage("Varela", 30),
        });

        _content.Add(_time = new SpriteText
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Alpha = 0.5f,
            X = -10,
            Font = new FontUsage("Varela", 20),
        });

        _content.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 1,
        });

        AddInternal(new SpriteIcon
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(30),
            Colour = GameColors.Background,
            Margin = new MarginPadding(5),
            Icon = Event switch
            {
                BPMChange => FontAwesome.Solid.Music,
                Fever => FontAwesome.Solid.Fire,
                SpeedChange => FontAwesome.Solid.TachometerAlt,
                _ => FontAwesome.Solid.Question
            }
        });

        AddInternal(_icon = new SpriteIcon
        {
            Size = new Vector2(10),
            X = 20,
            Origin = Anchor.Centre,
            Colour = GameColors.Background,
            Margin = new MarginPadding(5),
            Icon = Event switch
            {
                BPMChange => FontAwesome.Solid.Music,
                Fever => FontAwesome.Solid.Fire,
                SpeedChange => FontAwesome.Solid.TachometerAlt,
                _ => FontAwesome.Solid.Question
            }
        });
    }

    protected override bool OnDoubleClick(DoubleClickEvent e)
    {
        // Seeks the current track to the event, then selects the row just as a single click does.
        Audio.CurrentTrack.Seek(Event.StartTime);
        SelectEvent?.Invoke();

        return base.OnDoubleClick(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Returning true marks the click as handled, whatever the base class returns.
        base.OnClick(e);
        SelectEvent?.Invoke();

        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        base.OnHoverLost(e);

        // A selected row keeps its highlighted look. Otherwise its colour and panel width return
        // over 100 ms to the values set up in Load.
        if (Selected)
            return;

        _bg.FadeColour(_colour, 100);
        _content.ResizeWidthTo(DrawWidth - 40, 100, Easing.OutQuint);
    }

    protected override void Update()
    {
        // The description is rebuilt on every frame so edits to the event show at once. For
        // example, a BPMChange with BPM 120 and divisor 4 reads as the localised Bpm label
        // followed by ": 120 / 4".
        _text.Text = Event switch
        {
            BPMChange bpm => LocalisableString.Interpolate($"{GlobalStrings.Bpm}: {bpm.BPM} / {bpm.BeatDivisor}"),
            Fever fever => LocalisableString.Interpolate($"{GlobalStrings.Fever}: {fever.State}"),
            SpeedChange speed => LocalisableString.Interpolate($"{GlobalStrings.Speed}: {speed.Speed}"),
            _ => "Unknown"
        };
        
        if (Event.StartTime != _startTime)
        {
            _startTime = Event.StartTime;
            // The time is formatted only when the start time changes. The culture-aware general
            // short format turns 65500 ms into a form like 0:01:05.5.
            _time.Text = TimeSpan.FromMilliseconds(Event.StartTime).ToString("g", GameBase.EffectiveCulture);
        }

        IconUsage icon;

        // The playhead is rounded before comparing, so an audio time of 1999.6 against a start of
        // 2000 counts as equal and hides the chevron. Past the event, the chevron points down at
        // the bottom edge; before the event, it points up at the top edge.
        if (Math.Round(AudioTime.Value) > Event.StartTime)
        {
            icon = FontAwesome.Solid.ChevronDown;
            _icon.Alpha = 1;
            _icon.Anchor = Anchor.BottomLeft;
            _icon.Origin = Anchor.Centre;
            _icon.Position = new Vector2(33, -5);
        }
        else if (Math.Round(AudioTime.Value) < Event.StartTime)
        {
            icon = FontAwesome.Solid.ChevronUp;
            _icon.Alpha = 1;
            _icon.Anchor = Anchor.TopLeft;
            _icon.Origin = Anchor.Centre;
            _icon.Position = new Vector2(33, 5);
        }
        else
        {
            icon = FontAwesome.Solid.Equals;
            _icon.Alpha = 0;
        }

        // The icon is assigned only when the glyph differs, so an unchanged icon is not reset on
        // every frame.
        if (_icon.Icon.Icon != icon.Icon)
            _icon.Icon = icon!;

        base.Update();
    }
}
