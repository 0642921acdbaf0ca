/*
 * Draws one leaderboard row for a score on the song selection screen: a rank badge over the
 * player's avatar, the username, accuracy, score points with max combo, a rank letter and the
 * mods. The constructor places the row from its rank, and Load builds every child once the
 * injected score manager, overlays and texture store are available. Hovering plays a sound and
 * brightens the background. Clicking opens the score in one of three ways: it parses a local
 * replay file, downloads the score by online ID and replays it through an emulator on a background
 * task, or shows the attached score as it is.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Ranking;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection;

public partial class ScoreContainer : Container
{
    /// <summary>
    /// The score this row displays; OnClick also falls back to it whenever a fuller copy cannot be
    /// loaded.
    /// </summary>
    public Score Attach { get; set; }

    private Sample? _hoverSample;
    public int Rank { get; set; }

    /// <summary>
    /// Stays -1 unless set from outside; OnClick downloads only when the value is greater than
    /// zero, so -1 or 0 means no online copy.
    /// </summary>
    public long ScoreID { get; set; } = -1;

    /// <summary>
    /// Assigned in Load, so the hover handlers depend on Load having run first.
    /// </summary>
    public Box Background { get; private set; } = null!;

    [Resolved]
    private ScoreManager ScoreManager { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [Resolved]
    private TextureStore Textures { get; set; } = null!;

    public ScoreContainer(Score score, int rank)
    {
        Attach = score;
        Rank = rank;
        // Rows are 80 px tall and stacked 90 px apart with a 10 px top margin, so rank 1 sits at Y
        // 10 and rank 3 at Y 190.
        Y    = 90 * (Rank - 1) + 10;
        Height = 80;
        Masking = true;
        Width = 800;
        X = 10;
    }


    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager audio)
    {
        _hoverSample = audio.Samples.Get("button-hover.wav");
        Sprite avatarSprite;
        // The accent colour is chosen by rank: rank 1 gets Secondary, and any rank below 10 gets
        // SecondarySubtle, including 0 or negative values. Rank 10 and above gets white.
        Colour4 color = Rank switch
                        {
                            1 => GameColors.Secondary,
                            < 10 => GameColors.SecondarySubtle,
                            _  => Colour4.White
                        };


        // Depth 1 keeps this box behind the other children. Its 0.7 alpha is the resting value
        // that OnHoverLost fades back to.
        AddInternal(Background = new Box
                                 {
                                     RelativeSizeAxes = Axes.Both,
                                     Colour = GameColors.Background,
                                     Alpha = 0.7f,
                                     Depth = 1
                                 });

        // The outer container is masked and 1.5 × height (120 px) wide. It clips a sheared inner
        // container that is 2.5 × height (200 px) wide and anchored bottom-left, so the slanted
        // avatar and rank text fill a parallelogram badge.
        AddInternal(new Container
                    {
                        Width    = Height * 1.5f,
                        Height   = Height,
                        Masking = true,
                        Child = new Container
                                {
                                    Shear = new Vector2(-1, 0),
                                    Width    = Height * 2.5f,
                                    Height   = Height,
                                    Anchor = Anchor.BottomLeft,
                                    Origin = Anchor.BottomLeft,
                                    Children = new Drawable[]
                                               {
                                                   avatarSprite = new Sprite
                                                   {
                                                       RelativeSizeAxes = Axes.Both,
                                                       FillMode = FillMode.Fill,
                                                       Size = new Vector2(1),
                                                       Anchor = Anchor.Centre,
                                                       Origin = Anchor.Centre,
                                                       Depth = 1,
                                                   },
                                                   new Box
                                                   {
                                                       RelativeSizeAxes = Axes.Both,
                                                       Colour = GameColors.Background,
                                                       Alpha = 0.6f,
                                                       Size = new Vector2(1, 1.2f),
                                                       Depth = 0,
                                                   },
                                                   new SpriteText
                                                   {
                                                       Text = $"#{Rank}",
                                                       Anchor = Anchor.Centre,
                                                       Origin = Anchor.Centre,
                                                       Font = new FontUsage("Varela", 50, "Bold"),
                                                   }
                                               },
                                }
                    });
        // The avatar is requested from the user's online avatar URI, with the default avatar asset
        // passed alongside. The sprite only exists after the tree above is built, which is why
        // this call comes afterwards.
        avatarSprite.LoadAsyncSprite(Textures,
                                     ApiUris.UserAvatar(Attach.UserID),
                                     AssetsConstants.DefaultAvatar,
                                     100);
        // This stripe starts at X = Height × 1.5 = 120, right at the badge's edge, and it is
        // coloured by rank.
        AddInternal(new Box
                    {
                        Height = Height,
                        Width  = 20,
                        Colour = color,
                        X      = Height * 1.5f
                    });
        // The username starts at X 150, which is 30 px past the badge and 10 px past the 20 px
        // stripe.
        AddInternal(new SpriteText
                    {
                        Text   = Attach.Username,
                        Shear  = new Vector2(-1, 0),
                        X      = Height * 1.5f + 30,
                        Font   = new FontUsage("Varela", 40),
                        Y      = 5,
                    });
        // Accuracy is rounded to two decimals, so 97.4321 is shown as "97.43%". X -175 keeps it
        // clear of the 140 px rank block on the right.
        AddInternal(new SpriteText
                    {
                        Text = $"{Math.Round(Attach.Accuracy, 2)}%",
                        Shear = new Vector2(-1, 0),
                        X = -175,
                        Font = new FontUsage("Varela", 40),
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight,
                        Y = 5,
                    });
        
        var scoreText = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
                        {
                            Shear = new Vector2(-1, 0),
                            X      = -150,
                            Anchor = Anchor.BottomRight,
                            Origin = Anchor.BottomRight,
                            Y = -5,
                            AutoSizeAxes = Axes.Both,
                        };
        scoreText.AddText(GlobalStrings.Score);
        
        // The "N" format with en-US gives, for example, "1,234,567.00". Splitting on '.' drops the
        // decimals, and replacing commas gives "1 234 567".
        scoreText.AddText($" : {Attach.Scorepts.ToString("N", new CultureInfo("en-US")).Split('.')[0].Replace(",", " ")} (");
        // The combo is coloured Secondary only for a full combo.
        scoreText.AddText(new SpriteText {Text = $"{Attach.MaxCombo}x", Colour = Attach.FullCombo ? GameColors.Secondary : Colour4.White});
        scoreText.AddText(")");
        
        AddInternal(scoreText);
        
        
        // This is the 120 px block on the right that holds the rank letter. Depth -1 draws it
        // above the background and text.
        AddInternal(new Box
                    {
                        Height = Height,
                        Width  = 120,
                        Colour = GameColors.Foreground5,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight,
                        Depth  = -1
                    });
        
        // X -120 from the right edge puts this rank-coloured stripe on the left edge of the right
        // block.
        AddInternal(new Box
                    {
                        Height = Height,
                        Width  = 20,
                        Colour = color,
                        X      = -120,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight,
                        Depth  = -1
                    });
        
        // Centring the letter 60 px from the right places it in the middle of the 120 px block.
        // Depth -2 draws it above that block.
        Add(new RankLetter(Attach.Rank, 70)
            {
                Shear = new Vector2(-1, 0),
                Anchor = Anchor.CentreRight,
                Origin = Anchor.Centre,
                X = -60,
                Depth = -2
            });
        
        // Mods sit along the bottom at X 180, under the username.
        Add(new ModsDisplay(Attach.Mods, true)
            {
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                Height = 30,
                Shear = new Vector2(-1, 0),
                X = Height * 1.5f + 60,
                Y = -5,
            });
    }


    protected override void Update()
    {
        base.Update();
    }

    protected override bool OnHover(HoverEvent e)
    {
        // ClearTransforms cancels any fade still running from OnHoverLost, so the jump to full
        // alpha is not overwritten. Returning true marks the hover as handled.
        _hoverSample?.Play();
        Background.ClearTransforms();
        Background.Alpha = 1f;
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        // The background fades back to its resting 0.7 alpha over 300 ms.
        Background.FadeTo(0.7f, 300, Easing.Out);
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent  e)
    {
        // score starts as the attached summary and is replaced when a fuller copy loads.
        var score = Attach;
        if (Attach.Filename != null)
        {
            // A local file takes priority over any online ID.
            score = ScoreManager.ParseScore(Attach.Filename);
        }
        else if (ScoreID > 0)
        {
            // The alert is shown before the download starts. The task is not awaited, so OnClick
            // returns at once and the work runs off the update thread.
            var req = new DeltaWebRequest(HttpMethod.Get, ApiUris.DownloadScore(ScoreID));
            Overlays.ShowAlert(SongSelectionStrings.LoadingScore);
            var _ = Task.Run(async () =>
                             {
                                 try
                                 {
                                 await req.AsyncPerform();
                                 // On an unsuccessful status, score still equals Attach here, so
                                 // the summary is shown instead.
                                 if (!req.Response.IsSuccessStatusCode)
                                 {
                                     Schedule(() => ScoreManager.ShowScore(score));
                                     return;
                                 }
                                 var stream = req.GetStream();
                                 // The response is copied into a memory stream and rewound to
                                 // position 0, so ReadFullScore reads from the start of a seekable
                                 // buffer.
                                 var memStream = new MemoryStream();
                                 stream.CopyTo(memStream);
                                 memStream.Seek(0, SeekOrigin.Begin);
                                 try
                                 {
                                     // If parsing throws, the error is logged and score stays as
                                     // Attach. The emulation below then runs on the summary score.
                                     score = ScoreManager.ReadFullScore(memStream);
                                 }
                                 catch(Exception ex)
                                 {
                                     Logger.Error(ex, "Failed to load score", LoggingTarget.Network);
                                 }
                                 
                                 // Playback speed must match the speed the run was played at.
                                 // Speedrun is checked first, so a score flagged with both
                                 // Speedrun and SlowMo plays at 1.5.
                                 float clockSpeed = 1;
                                 if (score.Mods.HasFlag(Mods.Speedrun))
                                 {
                                     clockSpeed = 1.5f;
                                 }
                                 else if (score.Mods.HasFlag(Mods.SlowMo))
                                 {
                                     clockSpeed = 0.75f;
                                 }
                                 
                                 // The ruleset is built from the beatmap's sensitivity and the
                                 // chosen clock speed. The emulator then replays the score into it
                                 // on this background task before anything is shown.
                                 IRuleset ruleset = ScoreManager.GetNewRuleset(score.Beatmap.Sensitivity, clockSpeed);
                                 var emulator = new ScoreEmulator(score, ruleset);
                                 emulator.EmulateScore();
                                 // Schedule moves the overlay and score-screen calls back to the
                                 // update thread, since drawables must not be touched from the
                                 // task.
                                 Schedule(() =>
                                          {
                                              Overlays.AbortAlert();
                                              ScoreManager.ShowScore(score, ruleset);
                                          });
                                 }
                                 catch (Exception ex)
                                 {
                                     // Any other failure in the download path is logged. The alert
                                     // is then closed and the attached summary is shown instead.
                                     Logger.Error(ex, "Failed to load score", LoggingTarget.Network);
                                     Schedule(() =>
                                              {
                                                  Overlays.AbortAlert();
                                                  ScoreManager.ShowScore(Attach);
                                              });
                                 }
                             });
            return true;
        }
        
        // This line is reached for a local file, or when there is neither a filename nor a
        // positive ScoreID.
        ScoreManager.ShowScore(score);
        return true;
    }
}
