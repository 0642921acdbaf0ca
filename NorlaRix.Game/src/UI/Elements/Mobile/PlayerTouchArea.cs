/*
 * Splits this area into two touch sections and reports whether each is held. Load reads the
 * MobileArea setting and chooses a side-by-side or a stacked split. Update then copies each
 * section's touch state into UpPressed and DownPressed once per frame.
 */
namespace NorlaRix.Game.UI.Elements.Mobile;

using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;

public partial class PlayerTouchArea : Container
{
    public bool UpPressed { get; private set; }
    public bool DownPressed { get; private set; }
    public SectionArea UpperSection { get; set; }
    public SectionArea LowerSection { get; set; }
    public MobileArea Area { get; set; }
    public PlayerTouchArea()
    {
        RelativeSizeAxes = Axes.Both;

        // These sizes use Area before Load has read the setting, and Load recomputes them, so the
        // setting read there decides the final layout.
        AddInternal(UpperSection = new SectionArea()
        {
            RelativeSizeAxes = Axes.Both,
            Width = Area == MobileArea.Left ? 0.5f : 1f,
            Height = Area == MobileArea.Left ? 1f : 0.5f,
        });
        // Anchoring bottom-right puts this section in the right half for the Left layout (0.5
        // wide, full height), or the bottom half otherwise (full width, 0.5 high).
        AddInternal(LowerSection = new SectionArea()
        {
            RelativeSizeAxes = Axes.Both,
            Width = Area == MobileArea.Left ? 0.5f : 1f,
            Height = Area == MobileArea.Left ? 1f : 0.5f,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight
        });
        Depth = -1.01f;
    }

    [BackgroundDependencyLoader]
    private void Load(GameConfigManager config)
    {
        Area = config.Get<MobileArea>(MainSettings.MobileArea);

        // For example, Left gives each section 0.5 × 1 of this area side by side, and any other
        // value gives 1 × 0.5 stacked.
        UpperSection.Width = LowerSection.Width = Area == MobileArea.Left ? 0.5f : 1f;
        UpperSection.Height = LowerSection.Height = Area == MobileArea.Left ? 1f : 0.5f;
    }

    protected override void Update()
    {
        // These are polled here, so the public flags lag a touch event by up to one frame.
        UpPressed = UpperSection.IsPressed;
        DownPressed = LowerSection.IsPressed;

        base.Update();
    }

    public partial class SectionArea : Container
    {
        public bool IsPressed { get; private set; }

        /// <summary>
        /// Returning true marks the touch as handled by this section.
        /// </summary>
        protected override bool OnTouchDown(TouchDownEvent e)
        {
            IsPressed = true;
            return true;
        }

        protected override void OnTouchUp(TouchUpEvent e)
        {
            IsPressed = false;
        }
    }
}
