/*
 * Draws a battery glyph whose inner fill height and colour follow the machine's charge level, and
 * raises one-off low-battery and on-battery notices. Load builds the glyph only when BatteryInfo
 * reports a charge level; otherwise the indicator stays invisible and Update does nothing. Update
 * polls at most once a second, reads the level on a worker task, and schedules BatteryLevel plus
 * Apply back onto the update thread. Apply then sets the charging bolts, the fill colour and the
 * alert flags.
 */
using System;
using System.Threading.Tasks;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.System;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar.Statuses;

public partial class BatteryIndicator : Container, IHasTooltip {
	public SpriteIcon OuterIcon { get; set; }
	public SpriteIcon InnerIcon { get; set; }
	public Container BatteryBorders { get; set; }
	public Container Color { get; set; }

	public bool BatteryPresent { get; set; }

	[Resolved] private BatteryInfo BatteryInfo { get; set; } = null!;
	[Resolved] private OverlayManager Overlays { get; set; }
	/// <summary>
	/// These flags latch once a notice has been shown, so Apply shows each notice once per episode.
	/// Apply clears them when the level rises above 0.2 or power returns.
	/// </summary>
	public bool LowBatteryAlert { get; set; }
	public bool UnpluggedAlert { get; set; }

	public bool IsCharging {
		get => InnerIcon.Alpha == 0;
		set {
			if (value) {
				InnerIcon.FadeIn(100);
				OuterIcon.FadeIn(100);
			} else {
				InnerIcon.FadeOut(100);
				OuterIcon.FadeOut(100);
			}
		}
	}

	/// <summary>
	/// The level is kept as the fill container's height over an 18-unit span, so 0.5 gives height 9
	/// and reads back as 0.5. Color only exists when Load found a battery.
	/// </summary>
	public float BatteryLevel {
		get => Color.Height / 18;
		set => Color.Height = value * 18;
	}

	public ColourInfo InnerColour {
		get => Color.Colour;
		set => Color.Colour = value;
	}

	public BatteryIndicator() {
		Size = new Vector2(25);
	}

	[BackgroundDependencyLoader]
	void Load() {
		// With no reported charge level the indicator is hidden and no child drawables are
		// created, so OuterIcon, InnerIcon, BatteryBorders and Color stay null. The BatteryPresent
		// check in Update keeps them from being touched.
		BatteryPresent = BatteryInfo.ChargeLevel is not null;
		Alpha = BatteryPresent ? 1 : 0;

		if (!BatteryPresent) return;

		Color = new Container {
			Height = 0,
			Width = 12,
			Anchor = Anchor.BottomCentre,
			Origin = Anchor.BottomCentre,
			Masking = true,
			CornerRadius = 2.5f,
			Y = -3.5f,
			Child = new Box { RelativeSizeAxes = Axes.Both }
		};

		AddInternal(
			BatteryBorders = new Container {
				Height = 25,
				Width = 18.5f,
				Anchor = Anchor.BottomCentre,
				Origin = Anchor.BottomCentre,
				Child = new Box { RelativeSizeAxes = Axes.Both, Colour = Color4.Transparent },
				BorderColour = Color4.White,
				BorderThickness = 2.5f,
				Masking = true,
				CornerRadius = 5,
			}
		);

		AddInternal(
			OuterIcon = new SpriteIcon {
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Icon = FontAwesome.Solid.Bolt,
				Size = new Vector2(10),
				Depth = 1,
				Colour = Color4.White,
				Y = -6,
				Alpha = 0
			}
		);

		BatteryBorders.Add(Color);

		// The fill masks its children, so this black bolt is only drawn where the fill reaches.
		Color.Add(
			InnerIcon = new SpriteIcon {
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Icon = FontAwesome.Solid.Bolt,
				Size = new Vector2(10),
				Depth = -1,
				Colour = Color4.Black,
				Y = -3,
				Alpha = 0
			}
		);

		AddInternal(
			new CircularContainer {
				Masking = true,
				Child = new Box { RelativeSizeAxes = Axes.Both },
				Anchor = Anchor.TopCentre,
				Origin = Anchor.TopCentre,
				Y = 2,
				Height = 3,
				Width = 6.5f
			}
		);
	}

	protected override bool OnHover(HoverEvent e) {
		base.OnHover(e);

		return true;
	}

	private double LastUpdated { get; set; }

	protected override void Update() {
		base.Update();

		// Throttles to one poll per 1000 ms of clock time: at CurrentTime 2500 with LastUpdated
		// 2000 the call returns, and at 3000 it polls.
		if (!BatteryPresent || Clock.CurrentTime - LastUpdated < 1000) return;

		LastUpdated = Clock.CurrentTime;

		// Reads the charge level off the update thread, then hands the visual and alert updates
		// back through Schedule. The level is stored by writing the fill container's Height on
		// the update thread.
		Task.Run(() => {
			float level = (float)BatteryInfo.ChargeLevel!;

			Schedule(() => {
				BatteryLevel = level;
				Apply();
			});
		});
	}

	private void Apply() {
		// The bolts fade in whenever the machine is not running on battery.
		IsCharging = !BatteryInfo.UsingBattery;

		// A level of 0.15 gives red, 0.3 gives yellow, and 0.4 or above gives lime green.
		InnerColour = BatteryLevel switch {
			< 0.2f => Colour4.Red,
			< 0.4f => Colour4.Yellow,
			_      => Colour4.LimeGreen
		};

		// A level of exactly 0.2 matches neither case, so LowBatteryAlert keeps its value. The
		// warning is raised only while running on battery.
		switch (BatteryLevel) {
			case < 0.2f:
				if (LowBatteryAlert) break;

				if (BatteryInfo.UsingBattery) {
					LowBatteryAlert = true;
					Overlays.ShowMessage(ModulesStrings.LowBatteryWarning, Colour4.Red, 5000, null, NotificationSource.System, true);
				}

				break;
			case > 0.2f:
				LowBatteryAlert = false;
				break;
		}


		// The unplugged notice fires once per switch to battery power and rearms as soon as
		// BatteryInfo stops reporting battery use.
		if (BatteryInfo.UsingBattery) {
			if (!UnpluggedAlert) {
				UnpluggedAlert = true;
				Overlays.ShowMessage(ModulesStrings.BatteryUnpluggedWarning, Colour4.Orange, 5000, null, NotificationSource.System, false);
			}
		} else {
			UnpluggedAlert = false;
		}
	}

	/// <summary>
	/// Rounds the charge to a whole percentage, so 0.456 is shown as 46.
	/// </summary>
	public LocalisableString? TooltipText => BatteryPresent switch {
		true => ModulesStrings.BatteryStatus(Math.Round((double)BatteryInfo.ChargeLevel! * 100)),
		_    => (LocalisableString?)null
	};

	public LocalisableString? TooltipDesc { get; }

	public Drawable CustomTooltip => null;
}
