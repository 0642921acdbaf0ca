/*
 * Builds a collapsible group of notification entries that share a title: collapsed, the entries
 * sit as a shrinking, fading stack; deployed, they are laid out as a full list under a header row.
 * Entries come in through AddEvent, which stores each one both in the drawable container and in a
 * separate list used for ordering. Reload refreshes the count badge and then schedules a forced
 * collapse. Clicking the full-size OpenBox deploys the group, and the header-sized CloseBox
 * collapses it. Opening one group asks every entry in the notification center's scroll content to
 * close first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Graphics.Sprites;
using NorlaRix.Game.UI.Dialogs.Dropdown;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotificationCenter;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements;

public class DeployableContainer : Container, ITimedDrawable
{
        public bool Deployed { get; set; } = false;
        public Drawable Icon { get; set; }
        public string Text { get; set; }
        public Container InternalContainer { get; set; }
        public BlockingBox CloseBox { get; set; }
        public BlockingBox OpenBox { get; set; }
        public SpriteText NotifCount { get; set; }
        public Box ClearBackground { get; set; }
        public new bool IsDisposed
        {
                get => base.IsDisposed;
        }
        public ddFlexContainer ClearButton { get; set; }
        /// <summary>
        /// Takes the newest child's creation time, so the container needs at least one child or
        /// First throws; each child must implement ITimedDrawable.
        /// </summary>
        public long CreationTime => ((ITimedDrawable)InternalContainer.OrderByDescending(s=>((ITimedDrawable)s).CreationTime).First()).CreationTime;
        public bool HasTasks { get; set; }

        public DeployableContainer(Drawable icon, string text)
        {
                this.Icon = icon;
                this.Text = text;
                
                AutoSizeAxes = Axes.Y;
                RelativeSizeAxes = Axes.X;
                // Entries start 50 units down so they sit below the 40-unit icon header.
                AddInternal(InternalContainer = new Container
                {
                        RelativeSizeAxes = Axes.X, AutoSizeAxes = Axes.Y, Y = 50
                });
                AddInternal(new Container
                {
                        Size = new Vector2(40), X = 0,
                        Masking = true,
                        CornerRadius = 5,
                        Children = new Drawable[]
                        {
                                ClearBackground = new Box
                                {
                                        RelativeSizeAxes = Axes.Both,
                                        Colour = GameColors.Foreground2,
                                        Depth = 1
                                },
                                Icon
                        }
                });
                AddInternal(new SpriteText
                {
                        Text = Text,
                        Font = new FontUsage("Varela", 30),
                        Y = 20,
                        Origin = Anchor.CentreLeft, X = 50
                });
                bool IsMobile = GameBase.Instance.Context.Platform == Platform.Mobile;
                // ClearBackground is assigned again inside this initializer, so it ends up
                // pointing at this button's box, which is what the clear-button hover handlers
                // recolour. Mobile gets a taller button and larger text.
                AddInternal(ClearButton = new ddFlexContainer
                {
                        Masking = true,
                        Height = IsMobile?40:25,
                        AutoSizeAxes = Axes.X,
                        ScaleAdjust = 0.9f,
                        CornerRadius = 12.5f,
                        Anchor = Anchor.TopRight, Origin = Anchor.TopRight, Y = (IsMobile)?0:10,
                        Alpha = 0,
                        Children = new Drawable[]
                        {
                                ClearBackground = new Box
                                {
                                        RelativeSizeAxes = Axes.Both,
                                        Colour = Colour4.White.Opacity(0.2f),
                                        Depth = 1
                                },
                                NotifCount = new SpriteText{Text="0", Font = new FontUsage("Varela", IsMobile?35:20), Anchor = Anchor.CentreRight, Origin = Anchor.CentreRight, X = -35, Margin = new MarginPadding{Left=10}},
                                new SpriteIcon{Icon=FontAwesome.Solid.Times,Size=new Vector2(IsMobile?30:15), Anchor=Anchor.CentreRight, Origin = Anchor.CentreRight, X=-10}
                        }
                });
                ClearButton.OnHoverEvent += OnClearButtonHover;
                ClearButton.OnHoverLostEvent += OnClearButtonHoverLost;
                ClearButton.OnClickEvent += OnClearButtonClick;

                
                // Covers the whole group and is drawn above the entries at depth -1, so while
                // collapsed a click anywhere on the stack deploys it.
                AddInternal(OpenBox = new BlockingBox
                {
                        RelativeSizeAxes = Axes.Both,
                        Masking = true, CornerRadius = 10, Colour = Color4.White.Opacity(0.3f), Depth = -1, AlwaysPresent = true, Alpha = 0
                });
                OpenBox.OnClickEvent += e => Open();
                OpenBox.OnHoverEvent += OnOpenBoxHover;
                OpenBox.OnHoverLostEvent += OnOpenBoxHoverLost;
                // Sized to the 430×40 header row only, so once deployed, clicks on individual
                // entries reach them and only the header collapses the group.
                AddInternal(CloseBox = new BlockingBox{Width = 430, Height = 40,
                        Masking = true, CornerRadius = 10, Colour = Color4.White.Opacity(0.3f), Depth = -1, AlwaysPresent = false, Alpha = 0
                });
                CloseBox.OnClickEvent += e => Close();
                CloseBox.OnHoverEvent += OnCloseBoxHover;
                CloseBox.OnHoverLostEvent += OnCloseBoxHoverLost;
        }

        private List<ITimedDrawable> internalList = new List<ITimedDrawable>();
        
	protected override bool OnHover(HoverEvent e)
	{
		return base.OnHover(e);
	}
	
	protected void Open()
	{
		if (Deployed) return;
		OpenBox.AlwaysPresent = false;
		CloseBox.AlwaysPresent = true;
		OpenBox.FadeOut(100);
		CloseBox.FadeOut(100);
		ClearButton.FadeIn(100);
		// Runs before Deployed is set, so other groups collapse while this one opens.
		GameBase.Instance.Context.TaskBar.NotifCenter.NotifContainer.ScrollableSection.ScrollContent.ForEach(s=>s.Close());
		Deployed = true;
		float acc = 0;
		// Newest first. Each entry moves to the running offset and gets a 10-unit gap: heights 60
		// and 80 give Y 0 and 70.
		var orderedList = internalList.OrderByDescending(s=>s.CreationTime).ToList();
		foreach (Drawable drawable in orderedList)
		{
			drawable.MoveToY(acc, (200), Easing.OutQuint);
			drawable.ScaleTo(new Vector2(1, 1), 200, Easing.OutQuint);
			drawable.FadeIn(200, Easing.OutQuint);
			acc += drawable.Height+10;
		}
	}
	
	protected void Close(bool force = false)
	{
		// Skips when not deployed unless forced, and always skips with one child or none, so a
		// single entry stays laid out in full.
		if (((!Deployed)&&(!force)) || InternalContainer.Children.Count <= 1) return;
		Deployed = false;
		OpenBox.AlwaysPresent = true;
		CloseBox.AlwaysPresent = false;
		OpenBox.FadeTo(OpenBox.IsHovered ? 1 : 0, 100);
		CloseBox.FadeOut(100);
		ClearButton.FadeOut(100);
		float acc = 0;
		int acc_depth = 0;
		var orderedList = internalList.OrderByDescending(s=>s.CreationTime).ToList();
		foreach (Drawable drawable in orderedList)
		{
			// Depth follows the index, so the newest entry (depth 0) draws in front of older ones.
			InternalContainer.ChangeChildDepth(drawable, acc_depth);
			drawable.MoveToY(acc, (200), Easing.OutQuint);
			// Each step back shrinks the entry by 6% and lowers alpha by 20%. Index 2 gives scale
			// 0.88 and alpha 0.6, and index 5 gives scale 0.7 and alpha 0. Entries past index 5
			// are hidden at scale 0.6.
			if (acc_depth <= 5) {
				drawable.ScaleTo(new Vector2(1 - (acc_depth*0.06f)), 200, Easing.OutQuint);
				drawable.FadeTo(1 - (acc_depth*0.2f), 200, Easing.OutQuint);
				
			}
			else {
				drawable.ScaleTo(new Vector2(0.6f), 200, Easing.OutQuint);
				drawable.FadeTo(0, 200, Easing.OutQuint);
			}
			// Each entry peeks out below the one in front by a fifth of its own height.
			acc += (drawable.Height*0.2f);
			acc_depth++;
		}
	}

	public void Reload()
	{
		// With one child or none, both hit boxes are hidden and the group stays shown as deployed
		// with the clear button visible.
		if (InternalContainer.Children.Count <= 1)
		{
			OpenBox.AlwaysPresent = false;
			CloseBox.AlwaysPresent = false;
			OpenBox.FadeOut(100);
			CloseBox.FadeOut(100);
			Deployed = true;
			ClearButton.Show();
		}
		NotifCount.Text = InternalContainer.Children.Count.ToString();
		// Scheduled so the forced collapse runs on the next update, after children added in the
		// same frame are in the container.
		Schedule(()=>Close(true));
	}
	public void AddEvent(ITimedDrawable drawable)
	{
		// The container and internalList must stay in step, because Open and Close order and
		// position entries only from internalList.
		InternalContainer.Add((Drawable)drawable);
		internalList.Add(drawable);
	}
	public override void RegisterForDependencyActivation(IDependencyActivatorRegistry registry)
	{
		// Registers the type at most once, with null activators, and skips the base registration
		// when the type is already registered.
		if (registry.IsRegistered(typeof(DeployableContainer))) return;
		base.RegisterForDependencyActivation(registry);
		
		registry.Register(typeof(DeployableContainer), null, null);
		return;
	}
	private void OnClearButtonHover(HoverEvent s)
		{
			ClearBackground.FadeColour(GameColors.Primary.Opacity(0.2f), 100, Easing.None);
		}
	
	private void OnClearButtonHoverLost(HoverLostEvent s)
	{
		ClearBackground.FadeColour(Colour4.White.Opacity(0.2f), 100, Easing.None);
	}
	
	private void OnClearButtonClick(ClickEvent s)
	{
		// Removes every notification whose title matches this group's text, then rebuilds the
		// notification list.
		Context.Ctx.TaskBar.NotifCenter.NotifContainer.NotifList.RemoveAll(a=>a.Title==Text);
		Context.Ctx.TaskBar.NotifCenter.NotifContainer.Reload();
	}
	
	private void OnOpenBoxClick(ClickEvent s) => Open();
	
	private void OnOpenBoxHover(HoverEvent s) => OpenBox.FadeIn(100);
	
	private void OnOpenBoxHoverLost(HoverLostEvent s) => OpenBox.FadeOut(100);
	
	private void OnCloseBoxClick(ClickEvent s) => Close();
	
	private void OnCloseBoxHover(HoverEvent s) => CloseBox.FadeIn(100);
	
	private void OnCloseBoxHoverLost(HoverLostEvent s) => CloseBox.FadeOut(100);
}
