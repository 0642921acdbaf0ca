/*
 * Shows or hides one module and keeps the ModulesOverlay's shared background in step with it. A
 * click goes through Toggle, which schedules ToggleOn or ToggleOff on the update thread depending
 * on Active. ToggleOn first switches off every other active button in Modules.Buttons, then runs
 * the module's Show, widens the indicator and fades the background in. ToggleOff runs Hide,
 * narrows the indicator and fades the background out once no button is active.
 */
using System;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar;

public partial class TaskbarButton : Container, ITaskbarButton, IHasTooltip {
	[Resolved] private ModulesOverlay Modules { get; set; } = null!;

	public Box BG { get; set; }

	public Container ActiveIndicator { get; set; }

	public Action ToggleOffEvent { get; set; }

	public Action ToggleOnEvent { get; set; }

	public ITaskbarModuleBase Module { get; set; }

	public TaskbarButton(IconUsage icon, ITaskbarModuleBase module) {
		Module = module;
		Size = new Vector2(40);
		Masking = true;
		CornerRadius = 10;
		// ToggleOff and ToggleOn invoke these only when Active actually changes.
		ToggleOffEvent = module.Hide;
		ToggleOnEvent = module.Show;

		BG = new Box {
			RelativeSizeAxes = Axes.Both,
			Colour = GameColors.Foreground2,
			Depth = 1,
			Alpha = 0
		};

		ActiveIndicator = new Container {
			Child = new Box { RelativeSizeAxes = Axes.Both, Colour = Color4.White },
			Size = new Vector2(5),
			Masking = true,
			CornerRadius = 2.5f,
			Anchor = Anchor.BottomCentre,
			Origin = Anchor.BottomCentre,
			Y = -1,
			Depth = 0
		};

		Add(BG);
		Add(ActiveIndicator);

		Add(new SpriteIcon {
			Size = new Vector2(20),
			Icon = icon,
			Anchor = Anchor.Centre,
			Origin = Anchor.Centre,
			Depth = -1
		});

	}

	/// <summary>
	/// This overload sets no Size, so the caller's height decides the square size once Load copies
	/// Height into Width.
	/// </summary>
	public TaskbarButton(Texture icon, ITaskbarModuleBase module) {
		Module = module;
		Masking = true;
		CornerRadius = 10;
		ToggleOffEvent = module.Hide;
		ToggleOnEvent = module.Show;

		BG = new Box {
			RelativeSizeAxes = Axes.Both,
			Colour = GameColors.Foreground2,
			Depth = 1,
			Alpha = 0
		};

		ActiveIndicator = new Container {
			Child = new Box { RelativeSizeAxes = Axes.Both, Colour = Color4.White },
			Size = new Vector2(5),
			Masking = true,
			CornerRadius = 2.5f,
			Anchor = Anchor.BottomCentre,
			Origin = Anchor.BottomCentre,
			Y = -1,
			Depth = 0
		};

		Add(BG);
		Add(ActiveIndicator);
		Add(new Sprite {
			Size = new Vector2(30),
			Texture = icon,
			Anchor = Anchor.Centre,
			Origin = Anchor.Centre,
			Depth = -1,
			Y = 0
		});

	}

	public LocalisableString? TooltipText { get; set; }
	public LocalisableString? TooltipDesc { get; set; }
	public Drawable? CustomTooltip { get; set; }

	public bool Active { get; set; }

	/// <summary>
	/// Changes only the indicator width and Active, without calling the module's Show or Hide or
	/// touching the overlay background.
	/// </summary>
	public void SetVisual(bool active) {
		var size = active ? 20f : 5;
		ActiveIndicator.ResizeWidthTo(size, 100, Easing.Out);
		Active = active;
	}

	public void Toggle() {
		// Active is read inside the scheduled callback, so the choice reflects update-thread
		// state. ToggleOn and ToggleOff schedule again, so the change lands on a later pass.
		Schedule(() => {
			if (Active)
				ToggleOff();
			else
				ToggleOn();
		});
	}

	public void SetActive(bool active) {
		if (active)
			ToggleOn();
		else ToggleOff();
	}

	[BackgroundDependencyLoader]
	void Load() {
		Width = Height;
	}

	protected override bool OnHover(HoverEvent e) {
		// Clearing transforms first stops an unfinished fade from overriding the new one.
		BG.ClearTransforms();
		BG.FadeIn(100);

		return base.OnHover(e);
	}

	protected override bool OnClick(ClickEvent e) {
		Toggle();

		return true;
	}

	protected override void OnHoverLost(HoverLostEvent e) {
		BG.ClearTransforms();

		if (Active)
			BG.FadeTo(0.7f, 100);
		else BG.FadeOut(100);

		base.OnHoverLost(e);
	}

	/// <summary>
	/// Used after a toggle when the pointer is not over the button, so the background matches the
	/// new state: 0.7 alpha when active, hidden when not.
	/// </summary>
	protected void OnHoverLost() {
		BG.ClearTransforms();

		if (Active)
			BG.FadeTo(0.7f, 100);
		else BG.FadeOut(100);
	}

	public void ToggleOff() {
		Schedule(() => {
			if (!Active) return;
			Active = false;

			ToggleOffEvent.Invoke();

			if (!IsHovered)
				OnHoverLost();

			ActiveIndicator.ResizeWidthTo(5, 100, Easing.Out);

			// Active is already false here, so this button is not counted. When another button's
			// ToggleOn switched this one off, that button is already active, so the background
			// stays.
			if (Modules.Buttons.Count(s => s.Active) == 0) Modules.Background.FadeOut(300);
		});
	}

	public void ToggleOn() {
		Schedule(() => {
			// SetActive(false) reaches the other buttons' ToggleOff, which runs in a later
			// scheduled callback after this one has set Active. The early return below makes a
			// repeated ToggleOn on an active button do nothing further.
			Modules.Buttons.Where(s => s.Active && s != this).ForEach(s => s.SetActive(false));

			if (Active) return;
			Active = true;

			ToggleOnEvent.Invoke();

			if (!IsHovered)
				OnHoverLost();

			ActiveIndicator.ResizeWidthTo(20, 100, Easing.Out);

			Modules.Background.FadeIn(300);
		});
	}

}
