/*
 * Builds one fixed-size row (1660 by 80) that shows a single online score: its rank letter,
 * identity text, hit counts, combo, mods, score and accuracy. The constructor only stores the
 * score and the row type and sets the size. `load` runs once dependencies are ready and adds every
 * child, choosing the identity block by `Type`. `Update` then rewrites the "Played ..." label
 * every frame, so it depends on `load` having assigned `RelativeTimeScore` first.
 */
using System;
using System.Globalization;
using NorlaRix.Game.Utils;
using NorlaRix.Game.Assets;
using NorlaRix.Game.UI.Elements.Tooltips;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements.Effects;
using NorlaRix.Game.UI.Elements.InputBox.ClickableText;
using NorlaRix.Game.UI.Graphics.Containers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using Container = osu.Framework.Graphics.Containers.Container;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.elements;

public class OnlineScoreTab : Container
{
	/// <summary>
	/// Chooses the identity block that `load` builds: User shows the beatmap title, artist,
	/// difficulty and mapper, while Map shows the player's username.
	/// </summary>
	public enum ScoreTabType
	{
		User,
		Map
	}
	
	public OnlineScore Score { get; private init; }
	/// <summary>
	/// Assigned in both branches of `load`, so it stays null until `load` runs; `Update` reads it
	/// unchecked.
	/// </summary>
	public SpriteText RelativeTimeScore { get; private set; }
	public ScoreTabType Type { get; private init; }

	public OnlineScoreTab(OnlineScore score, ScoreTabType type)
	{
		Score = score;
		Height = 80;
		Width = 1660;
		Margin = new MarginPadding { Vertical = 7.5f };
		// Clips the sheared stripe, line and panel to the row's rectangle so their slanted edges
		// don't spill outside it.
		Masking = true;
		Type = type;
	}

	[BackgroundDependencyLoader]
	private void load()
	{
		#region Background
		AddInternal(new Box
			{
				RelativeSizeAxes = Axes.Both,
				Colour = GameColors.Foreground2,
				Depth = 1
			}
		);

		// Sheared accent stripe at the left edge: a faint fill plus a solid 10-wide edge on its
		// right side, drawn in front of the background through the negative depth.
		var line = new Container
		{
			RelativeSizeAxes = Axes.Y,
			Width = 200,
			Anchor = Anchor.BottomLeft,
			Origin = Anchor.BottomLeft,
			Shear = new Vector2(-.8f, 0),
			Depth = -1,
			Children = new[]
			{
				new Box
				{
					Colour = GameColors.Primary,
					RelativeSizeAxes = Axes.Both,
					Alpha = .2f
				},
				new Box
				{
					Colour = GameColors.Primary,
					Anchor = Anchor.TopRight,
					Origin = Anchor.TopRight,
					RelativeSizeAxes = Axes.Y,
					Width = 10
				}
			}
		};
		
		AddInternal(line);
		
		// Thin bottom line that starts at X = 200, where the 200-wide stripe ends, and uses the
		// same shear so the two join into one slanted shape.
		AddInternal(
			new Box
			{
				Colour = GameColors.Primary,
				RelativeSizeAxes = Axes.X,
				Height = 5,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 200,
				Shear = new Vector2(-0.8f, 0),
				Depth = -1
			}
		);
        
		// Half-transparent dark panel from X = 1080 to the right edge (580 wide) behind the
		// hit-chart and combo columns; its depth of 0.9 keeps it just in front of the depth-1
		// background.
		AddInternal(
			new Box()
			{
				Colour = Colour4.Black,
				RelativeSizeAxes = Axes.Y,
				Width = 580,
				X = 1080,
				Depth = 0.9f,
				Alpha = 0.5f,
				Shear = new Vector2(-0.8f, 0)
			}
		);
		#endregion
		
		// Both SS and S use the secondary colour; any rank not listed, including a null rank,
		// falls through to red.
		Colour4 rankcolor = Score.Rank switch
		{
			"SS" or "S" => GameColors.Secondary,
			"A" => new Colour4(85, 255, 0, 255),
			"B" => new Colour4(0, 170, 255, 255),
			"C" => new Colour4(170, 85, 255, 255),
			_ => Colour4.Red
		};
		
		AddInternal(new SpriteText
		{
			Text = Score.Rank,
			Colour = rankcolor,
			Anchor = Anchor.CentreLeft,
			Origin = Anchor.Centre,
			X = 75,
			Font = new FontUsage(size: 70, weight: "Bold", family: FontFamily.Varela),
		});

		if (Type == ScoreTabType.User)
		{
			TextFlowContainer title = new TextFlowContainer
			{
				AutoSizeAxes = Axes.X,
				Height = 30,
				TextAnchor = Anchor.CentreLeft,
			};

			var titleCont = new ddFlexContainer
			{
				AutoSizeAxes = Axes.Both,
				X = 175,
				Y = 5,
				Child = title,
				TooltipText = "Click to see map"
			};

			titleCont.OnHoverEvent += _ => titleCont.FadeTo(0.8f, 100);
			titleCont.OnHoverLostEvent += _ => titleCont.FadeTo(1f, 100);
			// Clicking the title opens the beatmap view for this score's map through the shared
			// context.
			titleCont.OnClickEvent += _ => Context.Ctx.TaskBar.BeatmapManager.BeatmapView.ViewMap(Score.BeatmapID);
			
			title.AddText(Score.BeatmapTitle, s => s.Font = new(size: 30, weight: "Bold", family: FontFamily.Varela));
			title.AddText(" by ", s =>
			{
				s.Font = new FontUsage(size: 25, family: FontFamily.Varela);
				s.Colour = GameColors.Primary;
			});
			title.AddText(Score.BeatmapArtist, s => s.Font = new(size: 30, weight: "Bold", family: FontFamily.Varela));
			
			AddInternal(titleCont);
            
			TextFlowContainer dif = new TextFlowContainer
			{
				AutoSizeAxes = Axes.X,
				Height = 30,
				TextAnchor = Anchor.CentreLeft,
			};

			// The initial text is set here, but `Update` overwrites it every frame, so the label
			// keeps ageing while the row is shown.
			RelativeTimeScore = new SpriteText
			{
				Text = " Played " + DateTimeHelper.GetRelativeTimeStringFromUnix(Score.PlayTime),
				Font = new FontUsage(size: 25, family: FontFamily.Varela),
				Alpha = .5f
			};
			
			dif.AddText(Score.BeatmapDiff, s =>
			{
				s.Font = new FontUsage(size: 30, weight: "Bold", family: FontFamily.Varela);
				s.Colour = GameColors.Secondary;
			});
			dif.AddText(" by ", s =>
			{
				s.Font = new FontUsage(size: 25, family: FontFamily.Varela);
				s.Colour = GameColors.Primary;
			});
			dif.AddText<ClickableText>(new ClickableText
			{
				OriginColour = GameColors.Secondary,
				Text = Score.MapperUsername,
				Font = new FontUsage(size: 30, weight: "Bold", family: FontFamily.Varela),
				Colour = GameColors.Secondary,
				HoverColour = GameColors.SecondarySubtle,
				OnClickEvents = () => ANMainWindow.Instance.ProfileView.ViewProfileAsync(Score.MapperID),
				GetTooltipTask = () =>
				{
					// The tooltip profile is built only from a user the client already holds. When
					// the user isn't stored, it starts a fetch and returns null for this call.
					var user = GameBase.Instance.SoltevikClient.GetStoredUser(Score.MapperID);

					if (user == null)
					{
						GameBase.Instance.SoltevikClient.GetUser(Score.MapperID, 1000);
						return null;
					}

					return new SmallProfile(user);
				},	
			});
			dif.AddText(RelativeTimeScore);
			
			// The hover tooltip shows the absolute play time; the fixed en-US culture keeps day
			// and month names in English whatever the machine's locale is.
			var difCont = new ddFlexContainer
			{
				X = 200,
				AutoSizeAxes = Axes.X,
				Height = 30,
				Y = 40,
				Child = dif,
				TooltipText = Score.PlayTime.ToString("ddd dd MMM HH:mm", new CultureInfo("en-US"))
			};

			AddInternal(difCont);
		}
		else
		{
			var score = new ClickableText
			{
				X = 175,
				Y = 5,
				OriginColour = GameColors.Secondary,
				Text = Score.Username,
				GetTooltipTask = () =>
				{
					var user = GameBase.Instance.SoltevikClient.GetStoredUser(Score.UserID);

					if (user == null)
					{
						// Starts a fetch only if this user isn't already being requested, so
						// repeated hovers don't queue duplicate requests.
						if(!GameBase.Instance.SoltevikClient.RequestingUsers.Contains(Score.UserID))
							GameBase.Instance.SoltevikClient.GetUser(Score.UserID, 1000);
						return null;
					}

					return new SmallProfile(user);
				},	
				Font = new FontUsage(size: 35, weight: "Bold", family: FontFamily.Varela),
				Colour = GameColors.Secondary,
				HoverColour = GameColors.SecondarySubtle,
				OnClickEvents = () => ANMainWindow.Instance.ProfileView.ViewProfileAsync(Score.UserID),
			};
			
			// Created but not added directly; it becomes the child of the time container below,
			// which carries the absolute-date tooltip.
			RelativeTimeScore = new SpriteText
			{
				Text = " Played " + DateTimeHelper.GetRelativeTimeStringFromUnix(Score.PlayTime),
				Font = new FontUsage(size: 25, family: FontFamily.Varela),
				Alpha = .5f
			};
			AddInternal(score);
			
			var timePlayed = new ddFlexContainer
			{
				X = 200,
				AutoSizeAxes = Axes.X,
				Height = 30,
				Y = 40,
				Child = RelativeTimeScore,
				TooltipText = Score.PlayTime.ToString("ddd dd MMM HH:mm", new CultureInfo("en-US"))
			};
			
			AddInternal(timePlayed);
		}
		
		AddInternal(new SpriteText
		{
			Text = "Hit chart", 
			Origin = Anchor.TopRight, 
			Y = 7.5f,
			X = 1085,
			Font = new FontUsage(size: 25, family: FontFamily.Varela),
			Colour = GameColors.PrimarySubtle
		});

		// Good, meh and miss counts as coloured "xN" pieces, for example "x120 x3 x1"; only the
		// last piece has no trailing space.
		TextFlowContainer hitCont = new TextFlowContainer(s => s.Font = new FontUsage(size: 25, family: FontFamily.Varela)) { AutoSizeAxes = Axes.Both, Y = 7.5f, X = 1105 };
		hitCont.AddText($"x{Score.TotalGood} ", s => s.Colour = GameColors.GoodColor);
		hitCont.AddText($"x{Score.TotalMeh} ", s => s.Colour = GameColors.MehColor);
		hitCont.AddText($"x{Score.TotalMiss}", s => s.Colour = GameColors.MissColor);
		AddInternal(hitCont);

		AddInternal(new SpriteText
		{
			Text = "Combo", 
			Origin = Anchor.TopRight, 
			Y = 43.5f,
			X = 1120,
			Font = new FontUsage(size: 25, family: FontFamily.Varela),
			Colour = GameColors.PrimarySubtle
		});

		// The combo turns the secondary colour when the score is a full combo and stays white
		// otherwise.
		AddInternal(new SpriteText()
		{
			Text = $"{Score.MaxCombo}x",
			Y = 43.5f,
			X = 1135,
			Font = new FontUsage(size: 25, weight: "Bold", family: FontFamily.Varela),
			Colour = Score.FullCombo ? GameColors.Secondary : Colour4.White
		});
		
		// The raw mods value is cast to the shared Mods enum before display; the display is
		// right-aligned so it ends at X = 1000.
		AddInternal(new ModsDisplay((NorlaRix.Common.Enums.Mods)Score.Mods, true)
		{
			Origin = Anchor.TopRight,
			Y = 40,
			X = 1000,
			Height = 30
		});

		TextFlowContainer scrCont = new TextFlowContainer(s => s.Font = new FontUsage(size: 25, family: FontFamily.Varela)) { AutoSizeAxes = Axes.Both, Y = 7.5f, X = -5, Anchor = Anchor.TopRight, Origin = Anchor.TopRight, TextAnchor = Anchor.CentreLeft};
		scrCont.AddText("score ", s => s.Colour = GameColors.PrimaryIntense);
		// "N" formatting with en-US adds comma grouping and decimals, for example 1234567 becomes
		// "1,234,567.00". Splitting on '.' drops the decimals, and replacing commas gives "1 234
		// 567 pts".
		scrCont.AddText($"{Score.Scorepts.ToString("N", new CultureInfo("en-US")).Split('.')[0].Replace(",", " ")} pts", s => s.Font = new FontUsage(size: 30, weight: "Bold", family: FontFamily.Varela));
		AddInternal(scrCont);
		
		TextFlowContainer accCont = new TextFlowContainer(s => s.Font = new FontUsage(size: 25, family: FontFamily.Varela)) { AutoSizeAxes = Axes.Both, Y = 43.5f, X = -5, Anchor = Anchor.TopRight, Origin = Anchor.TopRight, TextAnchor = Anchor.CentreLeft};
		accCont.AddText("accuracy ", s => s.Colour = GameColors.PrimaryIntense);
		// Rounded to two decimals before display, so 97.456 shows as "97.46%". `Math.Round` here
		// uses banker's rounding at exact midpoints.
		accCont.AddText($"{Math.Round((double)Score.Accuracy, 2)}%", s =>
		{
			s.Font = new FontUsage(size: 30, weight: "Bold", family: FontFamily.Varela);
			s.Colour = GameColors.PrimarySubtle;
		});
		AddInternal(accCont);
	}
	
	protected override void Update()
	{
		// Recomputed every frame from the stored play time; `RelativeTimeScore` must already be
		// set by `load`.
		RelativeTimeScore.Text = " Played " + DateTimeHelper.GetRelativeTimeStringFromUnix(Score.PlayTime);
		base.Update();
	}
}
