/*
 * Displays a metronome panel for the timing editor: a rounded background, a large BPM readout at
 * the top, a MetronomeSprite driven by the beatmap and shared audio time, and a MetronomeArea
 * along the bottom. On each frame, Update finds the BPM change under the playhead, may seek the
 * track back to the targeted change, and refreshes the readout. TimingInvalidation re-raises the
 * area's own invalidation event.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Timing.Components;

public partial class EditorMetronome : Container
{
    private SpriteText? _bpmText;
    private MetronomeArea _metronomeArea = null!;
    private BPMChange _targetBPMChange = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    public CommonBeatmap WorkingBeatmap { get; }
    public BindableDouble AudioTime { get; }

    public event Action? TimingInvalidation;

    public bool BPMShowable => _metronomeArea.ShowBPM;

    public BPMChange TargetBPMChange
    {
        get => _targetBPMChange;
        // Also forwards the value to the MetronomeArea, which is assigned only in Load, so this
        // must not be set before loading has run.
        set
        {
            _targetBPMChange = value;
            _metronomeArea.Target = value;
        }
    }

    public EditorMetronome(CommonBeatmap workingBeatmap, BindableDouble audioTime)
    {
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;

        Anchor = Anchor.TopRight;
        Origin = Anchor.TopRight;
        Masking = true;
        CornerRadius = 5;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(
            new BlockingBox
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground1,
                Depth = 1
            });

        // The text has Depth -1 so it draws above the Box behind it, and auto-sizing wraps the
        // text and its 15/20 margins into one rounded pill.
        var bpmContainer = new Container
        {
            Masking = true,
            AutoSizeAxes = Axes.Both,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Children =
            [
                _bpmText = new SpriteText
                {
                    Text = "",
                    Colour = GameColors.PrimarySubtle,
                    Font = new FontUsage("Varela", 70),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Depth = -1,
                    Margin = new MarginPadding { Vertical = 15, Horizontal = 20 },
                },
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                },
            ],
            Y = 20,
            CornerRadius = 10,
        };

        AddInternal(bpmContainer);

        AddInternal(
            new MetronomeSprite(WorkingBeatmap, AudioTime)
            {
                Anchor = Anchor.Centre,
                Y = -50,
                Origin = Anchor.Centre
            }
        );

        AddInternal(
            _metronomeArea = new MetronomeArea
            {
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Y = -20,
            }
        );

        _metronomeArea.TriggerTimingInvalidation += () => TimingInvalidation?.Invoke();
    }

    protected override void Update()
    {
        // Update can run before Load has created the text, and nothing is refreshed until then.
        if (_bpmText == null) return;

        var changes = WorkingBeatmap.GetBPMChanges();
        var current = changes.GetBPMChangeAt(AudioTime.Value);

        // While the area is working, playback inside any other BPM change is sent back to the
        // target's start. For example, with a target at 5000 ms and the playhead entering a change
        // at 12000 ms, the track seeks to 5000. A current change that starts at 0 never triggers
        // the seek.
        if (TargetBPMChange != null && current.StartTime != 0 && !Equals(current, TargetBPMChange) && _metronomeArea.Working)
            AudioManager.CurrentTrack.Seek(TargetBPMChange.StartTime);

        // The readout shows the current BPM whenever the area is idle. While it is working, it
        // shows the BPM only if ShowBPM is set, and a dash otherwise.
        if (_metronomeArea.Working is false || _metronomeArea.ShowBPM)
            _bpmText.Text = current.BPM.ToString();
        else _bpmText.Text = "-";

        base.Update();
    }
}
