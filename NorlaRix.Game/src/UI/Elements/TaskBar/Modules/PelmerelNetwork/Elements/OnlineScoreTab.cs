/*
 * Shows one online score as a slanted row: the rank letter, judgement counts, maximum combo, mods,
 * score and accuracy are all built at once in Load from the ScoreResponse. Load then starts a
 * background task that fetches the score's beatmap and then that map's set over HTTP. The task
 * hands the results to LoadMapRelatedInfos through Schedule, so the rest of the row is added on
 * the update thread. With ScoreTabType.User that rest is the map title, artist, difficulty and
 * mapper. With ScoreTabType.Map it is the player's name. Both layouts add a played-time label, and
 * Update rewrites that label every frame once it exists.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Game.Models.Online.Api.Beatmaps;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Ranking;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.LocalisationExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements
{
    public class OnlineScoreTab : Container
    {
        /// <summary>
        /// Picks what LoadMapRelatedInfos adds next to the score: User shows the map's title,
        /// artist, difficulty and mapper, and Map shows the name of the player who set the score.
        /// </summary>
        public enum ScoreTabType
        {
            User,
            Map
        }

        /// <summary>
        /// Set once in the constructor and read by every part of the layout, including the
        /// per-frame refresh in Update.
        /// </summary>
        public ScoreResponse Score { get; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private ModulesOverlay Modules { get; set; }

        [Resolved]
        private OnlineClient OnlineClient { get; set; }


        /// <summary>
        /// Stays null until LoadMapRelatedInfos runs, which only happens after the beatmap fetch
        /// succeeds; Update skips its refresh while it is null.
        /// </summary>
        public SpriteText? RelativeTimeScore { get; private set; }
        public ScoreTabType Type { get; }

        /// <summary>
        /// Size is fixed at 1660 by 80, and the internal X offsets in Load are laid out against
        /// that width; Masking clips the sheared shapes that run past the edges.
        /// </summary>
        public OnlineScoreTab(ScoreResponse score, ScoreTabType type)
        {
            Score = score;

            Height = 80;
            Width = 1660;
            Margin = new MarginPadding
            {
                Vertical = 7.5f
            };

            Masking = true;

            Type = type;
        }

        /// <summary>
        /// Depth values set the draw order, with lower values drawn on top: background 1, hit chart
        /// panel 0.9, left panel and bottom line -1, rank letter -2, so the letter sits over the
        /// sheared left panel.
        /// </summary>
        [BackgroundDependencyLoader]
        private void Load()
        {
            // Background
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1f
            });

            // Left side
            AddInternal(new Container
            {
                RelativeSizeAxes = Axes.Y,
                Width = 200,
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                Shear = new Vector2(-0.8f, 0),
                Depth = -1,
                Children = new[]
                {
                    new Box
                    {
                        Colour = GameColors.Primary,
                        RelativeSizeAxes = Axes.Both,
                        Alpha = 0.2f
                    },
                    new Box
                    {
                        Colour = GameColors.Primary,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight,
                        RelativeSizeAxes = Axes.Y,
                        Width = 10,
                    }
                }
            });

            // Bottom line
            AddInternal(new Box
            {
                Colour = GameColors.Primary,
                RelativeSizeAxes = Axes.X,
                Height = 5,
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                X = 200,
                Shear = new Vector2(-0.8f, 0),
                Depth = -1
            });

            // Hit chart
            AddInternal(new Box
            {
                Colour = Colour4.Black,
                RelativeSizeAxes = Axes.Y,
                Width = 580,
                X = 1080,
                Depth = 0.9f,
                Alpha = 0.5f,
                Shear = new Vector2(-0.8f, 0)
            });

            // Rank letter
            AddInternal(new RankLetter(Score.GetOnlineScoreRank(), 70)
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.Centre,
                X = 75,
                Depth = -2
            });

            // With a TopRight origin the label ends at X 1085, just left of the counts that start
            // at 1105.
            AddInternal(new SpriteText
            {
                Text = PelmerelNetworkStrings.HitChart,
                Origin = Anchor.TopRight,
                Y = 7.5f,
                X = 1085,
                Font = new FontUsage("Varela", 25),
                Colour = GameColors.PrimarySubtle
            });

            // Counts run from Flawless down to Miss, each tinted with its judgement's colour; the
            // trailing space in each string separates it from the next.
            AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
            {
                Y = 7.5f,
                X = 1105,
                AutoSizeAxes = Axes.Both
            }.With(c =>
            {
                c.AddText($"x{Score.CountFlawless} ", s => s.Colour = Judgement.Flawless.GetAssociatedColour());
                c.AddText($"x{Score.CountPerfect} ", s => s.Colour = Judgement.Perfect.GetAssociatedColour());
                c.AddText($"x{Score.CountGreat} ", s => s.Colour = Judgement.Great.GetAssociatedColour());
                c.AddText($"x{Score.CountFair} ", s => s.Colour = Judgement.Fair.GetAssociatedColour());
                c.AddText($"x{Score.CountPoor} ", s => s.Colour = Judgement.Poor.GetAssociatedColour());
                c.AddText($"x{Score.CountMiss} ", s => s.Colour = Judgement.Miss.GetAssociatedColour());
            }));

            AddInternal(new SpriteText
            {
                Text = GlobalStrings.Combo,
                Origin = Anchor.TopRight,
                Y = 43.5f,
                X = 1120,
                Font = new FontUsage("Varela", 25),
                Colour = GameColors.PrimarySubtle
            });

            // The combo turns Secondary only for a full combo and stays white otherwise.
            AddInternal(new SpriteText
            {
                Text = $"{Score.MaxCombo}x",
                Y = 43.5f,
                X = 1135,
                Font = new FontUsage("Varela", 25, "Bold"),
                Colour = Score.FullCombo ? GameColors.Secondary : Colour4.White
            });

            // The stored mods value is cast to the Mods enum before it is shown.
            AddInternal(new ModsDisplay((Mods)Score.Mods, true)
            {
                Origin = Anchor.TopRight,
                Y = 40,
                X = 1000,
                Height = 30
            });


            // Anchored and originated at the top right with X -5, so the auto-sized text grows
            // leftward from the row's right edge; the accuracy row below uses the same alignment.
            AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
            {
                Y = 7.5f,
                X = -5f,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                AutoSizeAxes = Axes.Both,
                TextAnchor = Anchor.CentreLeft
            }.With(c =>
            {
                c.AddText(LocalisableString.Interpolate($" {GlobalStrings.Score}"), s => s.Colour = GameColors.PrimaryIntense);
                // The fixed en-US culture makes '.' the decimal point and ',' the group separator
                // whatever the user's culture. For a value of 1234567, "N" gives "1,234,567.00",
                // splitting on '.' keeps "1,234,567", and replacing commas gives "1 234 567".
                c.AddText(LocalisableString.Interpolate($" {PelmerelNetworkStrings.Points(
                            Score.ScoreValue
                                .ToString("N", new CultureInfo("en-US"))
                                .Split('.')[0]
                                .Replace(",", " "))}"),
                    s => s.Font = new FontUsage("Varela", 30, "Bold"));
            }));

            AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
            {
                Y = 43.5f,
                X = -5f,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                AutoSizeAxes = Axes.Both,
                TextAnchor = Anchor.CentreLeft
            }.With(c =>
            {
                c.AddText(LocalisableString.Interpolate($"{GlobalStrings.Accuracy} "), s => s.Colour = GameColors.PrimaryIntense);
                // Rounds to two decimals, so 98.7654 shows as 98.77; the interpolation formats the
                // number with the current culture.
                c.AddText($"{Math.Round(Score.Accuracy, 2)}%",
                    s =>
                    {
                        s.Font = new FontUsage("Varela", 30, "Bold");
                        s.Colour = GameColors.PrimarySubtle;
                    });
            }));

            // Load does not wait for this task. The two requests are chained because the set ID is
            // only known from the beatmap response.
            Task.Run(async () =>
            {
                DeltaWebRequest GetMapRequest = new DeltaWebRequest(
                    HttpMethod.Get,
                    ApiUris.Beatmap(Score.BeatmapID),
                    null
                );

                BeatmapResponse? map = await GetMapRequest.GetJson<BeatmapResponse>(false);

                // A missing beatmap ends the task, so no title or player name is ever added and
                // RelativeTimeScore stays null.
                if (map is null)
                    return;

                DeltaWebRequest GetSetRequest = new DeltaWebRequest(
                    HttpMethod.Get,
                    ApiUris.BeatmapSet(map.BeatmapSetID),
                    null
                );

                BeatmapSetResponse? set = await GetSetRequest.GetJson<BeatmapSetResponse>(false);

                // Only the User layout reads the set, so a Map tab carries on with a null set; the
                // null-forgiving set! relies on the Map branch never touching it.
                if (set is null && Type is ScoreTabType.User)
                    return;


                // Schedule moves the call onto this drawable's update thread, where children may
                // be added.
                Schedule(() => LoadMapRelatedInfos(set!, map));
            });
        }

        /// <summary>
        /// Adds the second part of the row once the map data is known: either two clickable lines
        /// about the map, or the player's name plus the played-time label.
        /// </summary>
        private void LoadMapRelatedInfos(BeatmapSetResponse set, BeatmapResponse map)
        {
            if (Type is ScoreTabType.User)
            {
                // Map name
                TextFlowContainer titleContainer = new TextFlowContainer()
                {
                    AutoSizeAxes = Axes.X,
                    Height = 30,
                    TextAnchor = Anchor.CentreLeft
                };

                FlexContainer titleCont = new FlexContainer
                {
                    AutoSizeAxes = Axes.Both,
                    X = 175,
                    Y = 5,
                    Child = titleContainer,
                    TooltipText = PelmerelNetworkStrings.ClickToSeeMap
                };

                // Hovering fades the title block to 0.8 alpha over 100 ms, and leaving fades it
                // back to full.
                titleCont.OnHoverEvent +=
                    _ => titleCont.FadeTo(0.8f, 100);

                titleCont.OnHoverLostEvent +=
                    _ => titleCont.FadeTo(1, 100);

                // Opens the beatmap view for the score's own BeatmapID, not for the set.
                titleCont.OnClickEvent += _ =>
                    Modules.BeatmapManager.BeatmapView.ViewMap(Score.BeatmapID);



                titleContainer.AddText(set.Title, s => s.Font = new FontUsage("Varela", 30, "Bold"));
                titleContainer.AddText(LocalisableString.Interpolate($" {GlobalStrings.By} "),
                    s =>
                    {
                        s.Font = new FontUsage("Varela", size: 25);
                        s.Colour = GameColors.Primary;
                    });

                titleContainer.AddText(set.Artist, s => s.Font = new FontUsage("Varela", 30, "Bold"));

                AddInternal(titleCont);

                // Details container
                TextFlowContainer infoContainer = new TextFlowContainer()
                {
                    AutoSizeAxes = Axes.X,
                    Height = 30,
                    TextAnchor = Anchor.CentreLeft
                };

                // Kept in the property so Update can rewrite its text while the tab is shown.
                RelativeTimeScore = new SpriteText
                {
                    Text = LocalisableString.Interpolate($" {PelmerelNetworkStrings.Played(DateTimeUtils.GetRelativeTimeStringFromUnix(Score.CreatedAt))}"),
                    Font = new FontUsage("Varela", size: 25),
                    Alpha = 0.5f
                };

                infoContainer.AddText(map.DifficultyName, s =>
                {
                    s.Font = new FontUsage("Varela", 30, "Bold");
                    s.Colour = GameColors.Secondary;
                });
                infoContainer.AddText(LocalisableString.Interpolate($" {GlobalStrings.By} "),
                    s =>
                    {
                        s.Font = new FontUsage("Varela", size: 25);
                        s.Colour = GameColors.Primary;
                    });

                // Starts with a single space until the mapper's name arrives; clicking opens the
                // profile of the set's UserID.
                SpriteText mapper = new ClickableText()
                {
                    Text = " ",
                    OriginColour = GameColors.Secondary,
                    Font = new FontUsage("Varela", 30, "Bold"),
                    Colour = GameColors.Secondary,
                    HoverColour = GameColors.SecondarySubtle,
                    OnClickEvents = () => Modules.PelmerelNetwork.ProfileView.ViewProfileAsync(set.UserID)
                };

                infoContainer.AddText(mapper);
                // The continuation may run on any thread, so the text change is scheduled back
                // onto the update thread.
                OnlineClient.GetUser(set.UserID)
                    .ContinueWith(s =>
                        Schedule(() => mapper.Text = s.Result.Name));

                infoContainer.AddText(RelativeTimeScore);

                // The tooltip shows CreatedAt formatted with the "f" specifier in
                // GameBase.EffectiveCulture, next to the relative time in the label.
                FlexContainer infoCont = new FlexContainer
                {
                    X = 200,
                    AutoSizeAxes = Axes.X,
                    Height = 30,
                    Y = 40,
                    Child = infoContainer,
                    TooltipText = Score.CreatedAt.ToString("f", GameBase.EffectiveCulture)
                };

                AddInternal(infoCont);
            }
            else
            {
                // Clicking the player's name opens the profile for the score's UserID.
                ClickableText userText = new()
                {
                    X = 175,
                    Y = 5,
                    OriginColour = GameColors.Secondary,
                    Font = new FontUsage("Varela", 35, "Bold"),
                    Colour = GameColors.Secondary,
                    HoverColour = GameColors.SecondarySubtle,
                    Text = Score.UserName,
                    OnClickEvents = () => Modules.PelmerelNetwork.ProfileView.ViewProfileAsync(Score.UserID)
                };

                // Created the same way as in the User branch, so Update can refresh it in either
                // layout.
                RelativeTimeScore = new SpriteText
                {
                    Text = LocalisableString.Interpolate($" {PelmerelNetworkStrings.Played(DateTimeUtils.GetRelativeTimeStringFromUnix(Score.CreatedAt))}"),
                    Font = new FontUsage("Varela", size: 25),
                    Alpha = 0.5f
                };

                FlexContainer infoCont = new FlexContainer
                {
                    X = 200,
                    AutoSizeAxes = Axes.X,
                    Height = 30,
                    Y = 40,
                    Child = RelativeTimeScore,
                    TooltipText = Score.CreatedAt.ToString("f", GameBase.EffectiveCulture)
                };

                AddInternal(userText);
                AddInternal(infoCont);
            }
        }

        /// <summary>
        /// Rebuilds the played-time text on every frame so the relative time stays current as the
        /// tab stays open.
        /// </summary>
        protected override void Update()
        {
            if (RelativeTimeScore is null)
                return;

            RelativeTimeScore.Text = LocalisableString.Interpolate(
                $" {
                    PelmerelNetworkStrings.Played(DateTimeUtils.GetRelativeTimeStringFromUnix(Score.CreatedAt))
                }");

            base.Update();
        }
    }
}
