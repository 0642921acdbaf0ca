/*
 * Shows the current time and date as a taskbar button that opens and closes the notification
 * center passed in. Clicking toggles it, first turning off any other active button in the modules
 * overlay so only one panel stays open. The background box shows the state by its alpha: 0 when
 * idle, 1 while hovered and 0.7 while the center is open. Each frame rewrites both texts in the
 * game's effective culture, and the tooltip reports the center's notification and task counts.
 */
using System.Globalization;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.UI.Elements.TaskBar.Modules;
using osu.Framework.Allocation;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.TaskBar;

public partial class Clock : Container, ITaskbarButton, IHasTooltip
{
    private readonly NotificationCenter _center;

    [Resolved]
    private GameBase GameBase { get; set; }

    public Clock(NotificationCenter link)
    {
        _center = link;
        Size = new(100, 40);
        Depth = 0;
        Masking = true;
        CornerRadius = 10;
    }

    public LocalisableString? TooltipText
    {
        get
        {
            // With 3 notifications and 2 tasks, this gives the clock text for "3" followed by the
            // task-count text for 2. With no notifications the None string is used instead, and
            // the task part is left out while the task list is empty.
            LocalisableString text = ModulesStrings.ClockTooltipText(_center.NotifContainer.NotifList.Count > 0
                ? _center.NotifContainer.NotifList.Count.ToString()
                : ModulesStrings.None);

            if (_center.NotifContainer.TaskList.Count > 0)
                text = LocalisableString.Interpolate($"{text} {ModulesStrings.TaskCount(_center.NotifContainer.TaskList.Count)}");

            return text;
        }
    }

    public LocalisableString? TooltipDesc => ModulesStrings.OpenNotificationCenter;

    public Drawable? CustomTooltip { get; set; }

    public bool Active { get; set; }

    public void SetVisual(bool f)
    {
        _dateBg.FadeTo(f ? 1 : 0, 100);
    }

    public void Toggle()
    {
        if (Active)
        {
            SetActive(false);
        }
        else
        {
            Modules.Buttons.Where(s => s.Active)
                   .ForEach(s => { s.SetActive(false); });

            SetActive(true);
        }
    }

    public void SetActive(bool active)
    {
        Active = active;
        switch (active)
        {
            case true:
                _center.Show();
                _dateBg.FadeTo(0.7f, 100);
                break;
            default:
                _center.Hide();
                _dateBg.FadeOut(100);
                break;
        }
    }

    [Resolved]
    private ModulesOverlay Modules { get; set; }

    private SpriteText _date;
    private Box _dateBg;
    private SpriteText _hour;

    [BackgroundDependencyLoader]
    private void Load()
    {
        // The starting texts use a fixed en-US format, and Update replaces them with the effective
        // culture on the first frame.
        Children = new Drawable[]
        {
            _dateBg = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1,
                Alpha = 0
            },
            _hour = new SpriteText
            {
                Text = DateTime.Now.ToString("HH:mm", new CultureInfo("en-US")),
                Font = new FontUsage("Varela", 20),
                Anchor = Anchor.TopCentre,
                Depth = 0,
                Origin = Anchor.TopCentre
            },
            _date = new SpriteText
            {
                Text = DateTime.Now.ToString("ddd dd MMM", new CultureInfo("en-US")),
                Font = new FontUsage("Varela", 20),
                Depth = 0,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre
            }
        };
    }

    protected override bool OnHover(HoverEvent e)
    {
        // Clearing transforms stops a running fade or flash, so the new fade starts from the
        // current alpha.
        _dateBg.ClearTransforms();
        _dateBg.FadeIn(100);
        return base.OnHover(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        Toggle();

        // The colour is set to Foreground1 and then flashed back to Foreground2 over 100 ms as
        // click feedback.
        _dateBg.Colour = GameColors.Foreground1;

        _dateBg.FlashColour(GameColors.Foreground2, 100, Easing.Out);

        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        _dateBg.ClearTransforms();
        if (_center.IsShown)
        {
            _dateBg.FadeTo(0.7f, 100);
        }
        else
        {
            _dateBg.FadeOut(100);
        }

        base.OnHoverLost(e);
    }

    protected override void Update()
    {
        // The "t" short time pattern follows the culture, so en-US gives "3:05 PM" where a 24-hour
        // culture gives "15:05".
        _hour.Text = DateTime.Now.ToString("t", GameBase.EffectiveCulture);
        _date.Text = DateTime.Now.ToString("ddd dd MMM", GameBase.EffectiveCulture);

        base.Update();
    }
}
