/*
 * Builds the whole gameplay screen for Player while osu.Framework resolves its dependencies. It
 * first fixes what is scored and by whom: a live play takes the global mod selection and the
 * online identity, while a replay copies both from BackedScore. It then picks the current
 * difficulty, creates the ruleset and, for auto or testing runs, generates a hit map with
 * ScoreEmulator. A loading card goes onto GameBase while the beatmap's design board is read from
 * JSON or converted from the legacy format into background and foreground DesignEngine layers.
 * After that it builds the HUD: arcs, time and life bars, score and accuracy panels, combo text,
 * intro band, skip hint, and the pause and fail overlays. The order is fixed: Score and Level must
 * be set before the ruleset and loading card read them, and ScoreInd and Accuracy must exist
 * before the side panels embed them; LoadElements then runs before everything is added to the tree
 * and plugins receive OnPlayStart.
 */
using System;
using System.IO;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Player;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Input.States;
using osu.Framework.Localisation;
using osu.Framework.Logging;
using osu.Framework.Screens;
using osu.Framework.Threading;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Screens
{
    public partial class Player : Screen
    {
       
        /// <summary>
        /// osu.Framework calls this loader while the screen loads and injects the audio manager,
        /// background manager and online client from the dependency container; most Player fields
        /// used during play are assigned only here.
        /// </summary>
        [BackgroundDependencyLoader]
        private void Load(osu.Framework.Audio.AudioManager audio,Managers.BackgroundManager background,Online.OnlineClient client)
        {
            // Live play builds identity and mods from the current session, and a replay reproduces
            // the recorded run by copying them from BackedScore; either way, Score.Mods and
            // ActiveMods end up holding the same value.
            if(!IsReplay){
                
                // Chained assignment gives ActiveMods and Score.Mods one value, so the speed and
                // multiplier lookups below match what is stored on the score.
                Score.Mods=ActiveMods=GameBase.Mods;
                // A username already on Score is kept; otherwise the connected user's name is
                // used, and when client.Self is null the score is recorded as "Guest".
                Score.Username??=client.Self?.Name??"Guest";

                // UserID is filled only when it is still empty and the live connection flag is
                // set; the ID is read from the static OnlineClient.Self, not from the injected
                // client instance.
                if(string.IsNullOrEmpty(Score.UserID)&&OnlineClient.ClientLiveConnected)
                    Score.UserID=OnlineClient.Self?.ID;

                
            }else{
                // Unlike the live branch, which uses ??= and keeps an existing name, a replay
                // always overwrites Score.Username with the recorded one.
                Score.Mods=ActiveMods=BackedScore.Mods;
                Score.Username=BackedScore.Username;
            }

            // Level is the difficulty currently selected in MapManager, and Score.Beatmap points
            // at it, so the score carries the map it was set on.
            Level=MapManager.CurrentDiff;
            Score.Beatmap=Level;

            // The ruleset takes the level's Sensitivity and the speed derived from ActiveMods, so
            // Level and ActiveMods must both be assigned above before this call.
            Ruleset=ScoreManager.GetNewRuleset(Level.Sensitivity,ModManager.GetMapSpeed(ActiveMods));

            //  Init
            if(Registry.PlayerRegistry.LongNoteTickSounds)
            SliderTickSound=audio.GetSampleStore().Get("slider-tick.wav");

            // The ruleset receives Score only after Mods, Username, UserID and Beatmap have been
            // set on it, so it never sees a half-filled score.
            Ruleset.Score=Score;
            

            // Only auto and testing runs get a generated hit map; ScoreEmulator builds it from the
            // Score and Ruleset prepared above. Human play and replays skip this step.
            if (Auto||Testing)
            {
                var engine = new ScoreEmulator(Score, Ruleset);
                engine.GenerateAutoHitmap();
            }

            // MapSpeed is attached to the current track as a frequency adjustment, so the mod
            // speed changes both tempo and pitch of playback.
            AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, MapSpeed);

            // The combined multiplier of every active mod, taken from ActiveMods and stored for
            // other Player members to use.
            Multiplier=ModManager.GetMultiplierCombined(ActiveMods);
            // The user's audio offset is read from the main settings once, as a float, during this
            // load.
            AudioOffset=GameConfigManager.Get<float>(MainSettings.AudioOffset);

            // AudioTime is bounded to the range from zero to the track length, and BindableDouble
            // clamps values outside it; with a 180000-long track, setting 200000 stores 180000.
            // The design engines below receive copies of it.
            AudioTime=new BindableDouble(0)
            {
                MinValue=0,
                MaxValue=AudioManager.CurrentTrack.Length
            };

            // The containing input manager is only reachable once the screen has loaded, so Input
            // is assigned in OnLoadComplete; the replay hover logic reads Input from OnUpdate,
            // which runs after that.
            OnLoadComplete+=_=>Input=GetContainingInputManager();

            // Declared outside the initializer so the load-complete handler below can resize it.
            AutoScrollContainer scrollContainer;

            // The loading card is a 700x250 rounded panel holding a dark backdrop, a thin divider,
            // a status line, a horizontally scrolling map line and a rotated visualiser; it is
            // shown on GameBase rather than inside this screen.
            _loadingContainer=new Container
            {
                Masking=true,
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre,
                CornerRadius=20,
                Width=700,
                Height=250,
                Children=new Drawable[]
                {
                    new Box
                    {
                        // Depth 1 draws the backdrop behind the card's other children, which keep
                        // the default depth of 0, except the visualiser, which also uses depth 1.
                        RelativeSizeAxes=Axes.Both,
                        Colour=Colour4.Black,
                        Alpha=0.8f,
                        Depth=1
                    },
                    
                    new CircularContainer
                    {
                        Child=new Box
                        {
                            RelativeSizeAxes=Axes.Both
                        },
                        Origin=Anchor.TopCentre,
                        Anchor=Anchor.Centre,
                        Width=680,
                        Masking=true,
                        Height=5
                    },
                    _loadingText=new SpriteText
                    {
                        Text=PlayerStrings.InitLoading,
                        Y=60,
                        Anchor=Anchor.TopCentre,
                        Colour=GameColors.Secondary,
                        Origin=Anchor.TopCentre,
                        Font=new FontUsage("Varela",50)
                    },
                    scrollContainer=new AutoScrollContainer(Direction.Horizontal)
                    {
                        Width=680,
                        Height=30,
                        Anchor=Anchor.TopCentre,
                        Origin=Anchor.TopCentre,
                        Y=20,
                        Child=new SpriteText
                        {
                            Text=$"{Level.Artist} - {Level.Title} [{Level.DifficultyName}] // {Level.Creator}",
                            Font=new FontUsage("Varela",30)
                        }
                    },
                    new MenuVizualiser
                    {
                        Rotation=90,
                        Anchor=Anchor.Centre,
                        Origin=Anchor.CentreLeft,
                        Height=670,
                        Width=342.3f,
                        Y=5,
                        Depth=1f
                    }
                }
            };

            // Once the scroll area has loaded, it narrows to the map text when that text is
            // shorter than its own 680 width, and long text keeps 680 and scrolls.
            scrollContainer.OnLoadComplete+=(s)=>
            {
                // s is the scroll container itself, so s.Width is 680; text 400 wide gives
                // Math.Min(400, 680) = 400, and text 900 wide keeps 680.
                scrollContainer.Width=Math.Min(scrollContainer.ScrollContent.Width,s.Width);
            };

            // The card is queued on GameBase's scheduler, and the true argument forces queuing
            // even when already on that thread, so the add happens outside this load call.
            GameBaseScheduler.Add(() =>
            {
                GameBase.Add(_loadingContainer);
                _loadingContainer.FadeInFromZero(500);
                // The card starts at half scale and grows elastically to full size over 500 ms,
                // while fading in over the same 500 ms.
                _loadingContainer.Scale=new Vector2(.5f);

                _loadingContainer.ScaleTo(1,500,Easing.OutElastic);
            },true);

            // MusicScheduler is constructed from MusicClock, and its Scheduler becomes MScheduler,
            // which the skip hint below uses; the musicScheduler drawable itself joins the screen
            // with the other parts near the end of the method.
            var musicScheduler=new MusicScheduler(MusicClock);
            MScheduler=musicScheduler.Scheduler;
            
            // Load CommonBeatmap's design
            _loadingText.Text=PlayerStrings.LoadingDesignBoard;
            
            // These are two 1920x1080 layers for the design board. The background layer at depth 1
            // sits behind the HUD, and the foreground layer at -1.01 sits in front of it but
            // behind PauseBG (-1.02) and the pause and fail screens (-1.1). Both are added even
            // when nothing is put in them.
            Container BGDesignContainer = new Container
            {
                Width=1920,
                Height=1080,
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre,
                Depth=1,
            }, FGDesignContainer = new Container
            {
                Width=1920,
                Height=1080,
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre,
                Depth=-1.01f
            };

            // This is the design board path inside the set folder, or an empty string when the
            // level reports no design.
            var myFile = Level.DesignPresent ? System.IO.Path.Combine(Level.Set.SetPath,Level.DesignboardFile) : string.Empty;

            // The JSON design is used only when the level reports one and the file exists;
            // otherwise, including when the file is missing, the legacy converter is used.
            if(Level.DesignPresent && File.Exists(myFile))
            {
                // A file that fails to parse does not stop loading; BeatmapDesign keeps whatever
                // value it had, and the layers below are built only if that value is non-null.
                try
                {
                    BeatmapDesign=JsonConvert.DeserializeObject<BeatmapDesign>(File.ReadAllText(myFile));
                } catch (System.Exception ex)
                {
                    // The failure is written to the network log with the exception, and a red
                    // message is shown to the player with a duration of 5000.
                    Logger.Error(ex, "Could not read a design", LoggingTarget.Network);
                    Overlays.ShowMessage("Couldn't parse the DesignBoard, check logs for further informations", Colour4.Red, 5000);
                }
            } else
            {
                // Levels without a usable JSON design get one converted from the legacy format by
                // EditorUtils.ReadAndConvertLegacyDesign.
                BeatmapDesign=EditorUtils.ReadAndConvertLegacyDesign(Level);
            }

            // Design layers are built only when the beatmap background setting is on and a design
            // exists; otherwise both containers stay empty and neither engine is assigned here.
            if (GameConfigManager.Get<bool>(MainSettings.BeatmapBackground) && BeatmapDesign!=null)
            {
                // This alpha is shared by the four black frame boxes added after the engines.
                float dimness = .8f;
                // Lighting keyframes go to TransformationsActions, and _designOnScenery is set
                // only when the design has at least one keyframe.
                if(BeatmapDesign.LightingKeyframes.Count>0)
                {
                    TransformationsActions.SetKeyFrames(BeatmapDesign.LightingKeyframes);
                    _designOnScenery=true;
                }


                // The background engine renders the design's Background layer; it takes AudioTime
                // through CreateLooseBound, so its playback position follows the player's
                // AudioTime.
                BGDesignContainer.Add(BackgroundDesignEngine=new DesignEngine(BeatmapDesign,DesignLayer.Background)
                {
                    AudioTime=AudioTime.CreateLooseBound(),
                    Anchor=Anchor.Centre,
                    Origin=Anchor.Centre,
                    Depth=-1
                });
                // This solid black box sits behind the background engine (depth 1 against -1), so
                // areas the design leaves uncovered show as black.
                BGDesignContainer.Add(new Box
                {
                    Colour=Colour4.Black,
                    Width=1920,
                    Height=1080,
                    Anchor=Anchor.Centre,
                    Origin=Anchor.Centre,
                    Depth=1
                });
                // The foreground engine renders the same design's Foreground layer and is placed
                // in FGDesignContainer, which draws in front of the HUD.
                FGDesignContainer.Add(ForegroundDesignEngine=new DesignEngine(BeatmapDesign,DesignLayer.Foreground)
                {
                    AudioTime=AudioTime.CreateLooseBound(),
                    Width=1920,
                    Height=1080,
                    Anchor=Anchor.Centre,
                    Origin=Anchor.Centre,
                    Depth=-1
                });

                // When the background engine finishes loading, it receives a full-size sprite with
                // the background manager's current texture at depth 1 inside the engine; if the
                // manager has no sprite, the texture is null.
                BackgroundDesignEngine.OnLoadComplete+=(_) =>
                {
                    // add scenary background
                    BackgroundDesignEngine.DirectAdd(new Container
                    {
                        Child=new Sprite
                        {
                            Texture=background.Sprite?.Texture,
                            RelativeSizeAxes=Axes.Both,
                            FillMode=FillMode.Fill,
                            Size=new Vector2(1f)
                        },
                        Width=1920,
                        Height=1080,
                        Anchor=Anchor.Centre,
                        Origin=Anchor.Centre,
                        Depth=1
                    });
                };
                
                // Four black frame boxes sit outside the 1920x1080 area, one each above, below,
                // right and left, each the size of that area, dimming at 0.8 alpha anything the
                // design draws past its edges.
                BGDesignContainer.Add(new Box
                {
                    Anchor=Anchor.TopCentre,
                    Origin=Anchor.BottomCentre,
                    RelativeSizeAxes=Axes.Y,
                    Width=1920,
                    Colour=Colour4.Black,
                    Alpha=dimness
                });

                // This box is anchored at the bottom centre with a top-centre origin, so the
                // 1080-high box starts at the lower edge and extends downward.
                BGDesignContainer.Add(new Box
                {
                    Anchor=Anchor.BottomCentre,
                    Origin=Anchor.TopCentre,
                    RelativeSizeAxes=Axes.Y,
                    Width=1920,
                    Colour=Colour4.Black,
                    Alpha=dimness
                });

                // The right box is anchored at centre-right with a centre-left origin and relative
                // size in both axes, which makes it a full 1920x1080 block just to the right of
                // the area.
                BGDesignContainer.Add(new Box
                {
                    Anchor=Anchor.CentreRight,
                    Origin=Anchor.CentreLeft,
                    RelativeSizeAxes=Axes.Both,
                    Colour=Colour4.Black,
                    Alpha=dimness
                });
                // The left box mirrors the right one, with its right edge on the area's left edge.
                BGDesignContainer.Add(new Box
                {
                    Anchor=Anchor.CentreLeft,
                    Origin=Anchor.CentreRight,
                    RelativeSizeAxes=Axes.Both,
                    Colour=Colour4.Black,
                    Alpha=dimness
                });
            }

            // Both status updates are made within this same load call, first for the design board
            // and now for the level itself.
            _loadingText.Text=PlayerStrings.LoadingLevel;

            // SFX

            HitEmpty=audio.GetSampleStore().Get("hitEmpty.wav");
            // The combo-break and fail samples are loaded from the same sample store as the
            // empty-hit and tick samples.
            ComboBreak=audio.GetSampleStore().Get("ComboBreak.wav");
            // The fail sample is assigned here but is not played anywhere in this method.
            FailSound=audio.GetSampleStore().Get("failsound.wav");

            // Lifebars

            LowerStruct= new Container
            {
                Size=new Vector2(1900,400),
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomCentre,
                Y=-100,
                Masking=false,
                Depth=-1
            };

            // UpperStruct and LowerStruct are unmasked 1900x400 frames placed 100 px in from the
            // top and bottom edges, and the arcs, time and life bars, indicators and timers below
            // are their children.
            UpperStruct=new Container
            {
                Size=new Vector2(1900,400),
                Anchor=Anchor.TopCentre,
                Origin=Anchor.TopCentre,
                Y=100,
                Masking=false,
                Depth=-1
            };

            // The upper arc is a 2000x2000 masked circle whose top sits 1700 above the frame's
            // top, so its bottom is 300 below it (2000 - 1700 = 300); with the frame 100 px from
            // the screen top, the lowest point is at screen y 400 and only a shallow curve shows.
            UpperStruct.Add(UpperBar=new CircularContainer
            {
                Masking=true,
                BorderThickness=3,
                BorderColour=GameColors.Tertiary,
                Children=new Box[]
                {
                    new Box
                    {
                        // A translucent black fill inside the circle, where the Tertiary border
                        // and hollow glow provide the colour.
                        RelativeSizeAxes=Axes.Both,
                        Colour= Colour4.Black,
                        Alpha=.4f,
                    }
                },
                Size=new Vector2(2000),
                Origin=Anchor.TopCentre,
                Anchor=Anchor.TopCentre,
                Y=-1700,
                Depth=1,
                EdgeEffect=new EdgeEffectParameters
                {
                    Colour=GameColors.Tertiary,
                    Type=EdgeEffectType.Glow,
                    Hollow=true,
                    Radius=50
                }
            });

            // The lower arc mirrors the upper one. It is anchored to the frame's bottom and pushed
            // 1700 down, so its top 300 px reach up into the frame, and it uses Primary instead of
            // Tertiary.
            LowerStruct.Add(LowerBar=new CircularContainer
            {
                Masking=true,
                BorderThickness=3,
                BorderColour=GameColors.Primary,
                Children=new Box[]
                {
                    new Box
                    {
                        // The same 0.4-alpha black fill used in the upper arc.
                        RelativeSizeAxes=Axes.Both,
                        Colour=Colour4.Black,
                        Alpha=.4f,
                    }
                },
                Size=new Vector2(2000),
                Origin=Anchor.BottomCentre,
                Anchor=Anchor.BottomCentre,
                Y=1700,
                Depth=1,
                EdgeEffect=new EdgeEffectParameters
                {
                    Colour=GameColors.Primary,
                    Type=EdgeEffectType.Glow,
                    Hollow=true,
                    Radius=50
                }
            });


            // TimeBar is a 300x150 masked, rounded clip at the left half of the 600-wide
            // TimeBarContainer. It clips the bright time-arc copy added next, so its width decides
            // how much of that copy is visible.
            TimeBar=new Container
            {
                Anchor=Anchor.BottomLeft,
                Origin=Anchor.BottomLeft,
                Size=new Vector2(300,150),
                Depth=-.98f,
                Y = 0,
                Masking=true,
                CornerRadius = 60
            };

            // The dark guide arc for the timer; its vertices come from LoadVertexes and are then
            // reused by the bright copy inside TimeBar.
            SmoothPath timePath=new SmoothPath
            {
                Colour=GameColors.Tertiary.Darken(1),
                Y=360,
                PathRadius=4,
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomRight,
                Rotation=45,
                Depth=0,
            };

            // LoadVertexes fills timePath; the angle pair is given in radians through
            // DegreesToRadians, so the range passed is about -0.785 to 0.785.
            LoadVertexes(timePath,new Vector2(0,1000),new Vector2(MathHelper.DegreesToRadians(-45),MathHelper.DegreesToRadians(45)),1000,50);

            // The bright copy reuses timePath.Vertices with the same Y, origin and rotation. It is
            // anchored BottomLeft with X 300 inside TimeBar, which sits at the container's left,
            // so its anchor lands at x 300 of the 600-wide container, the same point as the dark
            // arc's BottomCentre anchor.
            TimeBar.Add(new SmoothPath
            {
                Y=360,
                PathRadius=4,
                Anchor=Anchor.BottomLeft,
                Origin=Anchor.BottomRight,
                Rotation=45,
                X=300,
                Vertices=timePath.Vertices
            });

            // TimeBarContainer sits at UpperStruct's bottom centre with depth 1.1, behind the
            // upper arc (1), the centre indicator (0.1) and the timer texts (0); inside it,
            // TimeBar at -0.98 draws over the dark arc at 0.
            UpperStruct.Add(TimeBarContainer=new Container
            {
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomCentre,
                Size=new Vector2(600,150),
                Depth=1.1f,
                Y = 0,
                Masking=true,
                CornerRadius = 60,
                Children=new Drawable[]
                {
                    TimeBar,
                    timePath
                }
            });

            // The life arc mirrors the time arc, with a negative Y, a top anchor and a -135°
            // rotation in place of 360, bottom and 45°.
            SmoothPath lifePath=new SmoothPath
            {
                Y=-360,
                PathRadius=4,
                Anchor=Anchor.TopCentre,
                Origin=Anchor.BottomRight,
                Rotation=-135
            };

            // The life arc uses the same generator and angle range as the time arc, with the first
            // vector negated to (0,-1000).
            LoadVertexes(lifePath,new Vector2(0,-1000),new Vector2(MathHelper.DegreesToRadians(-45),MathHelper.DegreesToRadians(45)),1000,50);

            // The container's SpringGreen colour tints all its children. It holds the masked
            // LifeBar, which will hold the bright arc, and a copy of the arc darkened by 2.5 at
            // depth 1 as the background track.
            LowerStruct.Add(LifeBarContainer=new Container
            {
                Anchor=Anchor.TopCentre,
                Origin=Anchor.TopCentre,
                Colour=Colour4.SpringGreen,
                Size=new Vector2(600,150),
                Depth=1.1f,
                Y = 0,
                Masking=true,
                CornerRadius = 60,
                Children= new Drawable[]
                {
                    LifeBar=new Container
                    {
                        Anchor=Anchor.TopCentre,
                        Origin=Anchor.TopCentre,
                        Size=new Vector2(600,150),
                        Depth=-.98f,
                        Masking=true,
                        CornerRadius = 60,
                    },
                    new SmoothPath
                    {
                        Y=-360,
                        PathRadius=4,
                        
                        Anchor=Anchor.TopCentre,
                        Origin=Anchor.BottomRight,
                        Rotation=-135,
                        Vertices=lifePath.Vertices,

                        // Lifebar
                        Colour=Colour4.SpringGreen.Darken(2.5f),
                        Depth=1

                    }
                }
            });

            // lifePath goes into LifeBar only after that container exists, so LifeBar's mask and
            // corner radius clip it the same way TimeBar clips the bright time arc.
            LifeBar.Add(lifePath);

            // ScoreInd starts hidden with a six-zero placeholder and is embedded in
            // RightContainer's label group below.
            ScoreInd=new SpriteText
            {
                Y=-5,
                Anchor=Anchor.CentreLeft,
                Origin=Anchor.BottomLeft,
                Text="000000",
                Font=new FontUsage("TimeBurner",30,"Bold"),
                Alpha=0
            };

            // Each ScoreUI change rounds the value for display, and Math.Round uses
            // round-half-to-even by default, so 1234.5 shows as 1234 and 1235.5 as 1236. The
            // digits are not padded, so after the first change a score of 42 replaces the
            // placeholder with "42".
            ScoreUI.ValueChanged+=score =>
            {
                ScoreInd.Text=((int)Math.Round(score.NewValue)).ToString();
            };

            // The accuracy text also starts hidden, with a "100%" placeholder, and is embedded in
            // LeftContainer's label group.
            Accuracy=new SpriteText
            {
                Y=-5,
                Anchor=Anchor.CentreRight,
                Origin=Anchor.BottomRight,
                Text="100%",
                Font=new FontUsage("TimeBurner",30,"Bold"),
                Alpha=0
            };

            // Middle element

            // Black screen
            IntroContainer = new Container
            {
                RelativeSizeAxes=Axes.X,
                Size=new Vector2(1,200),
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre,

                Children=new Drawable[]
                {
                    new Box
                    {
                        // IntroContainer is a full-width band 200 px high with a 70% black
                        // backdrop. The artist sits in the right half and the title in the left
                        // half, each clipped to 80% height, with a thin caret at the centre; both
                        // names come from MapManager.CurrentSet, not from Level.
                        RelativeSizeAxes=Axes.Both,
                        Colour=Colour4.Black.Opacity(.7f),
                        Depth=1
                    },

                    new Container
                    {
                        RelativeSizeAxes=Axes.Both,
                        Size=new Vector2(.5f,.8f),
                        Anchor=Anchor.CentreRight,
                        Origin=Anchor.CentreRight,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Artist=new SpriteText
                            {
                                Text=MapManager.CurrentSet.Artist,
                                Anchor=Anchor.BottomLeft,
                                Origin=Anchor.BottomLeft,
                                X=20,
                                Font=new FontUsage("Varela",100,"Light")
                            },
                        }
                    },
                    new Container
                    {
                        RelativeSizeAxes=Axes.Both,
                        Size=new Vector2(.5f,.8f),
                        Anchor=Anchor.CentreLeft,
                        Origin=Anchor.CentreLeft,
                        Masking=true,
                        Children= new Drawable[]
                        {
                            Title=new SpriteText
                            {
                                Text=MapManager.CurrentSet.Title,
                                Anchor=Anchor.TopRight,
                                Origin=Anchor.TopRight,
                                X=-20,
                                Font=new FontUsage("Varela",100,"Bold")
                            },
                        }
                    },
                    Caret=new Box
                    {
                        RelativeSizeAxes=Axes.Y,
                        Size=new Vector2(3,.8f),
                        Anchor=Anchor.Centre,
                        Origin=Anchor.Centre
                    }
                }
            };

            // Length starts empty and sits above the time arc at its right end, rotated -15° and
            // ending 295 px right of centre; Timer mirrors it at the left end with +15°.
            Length=new SpriteText
            {
                Text=string.Empty,
                Font=new FontUsage("Varela",28),
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomRight,
                Y=-110,
                X=295,
                Rotation=-15
            };

            UpperStruct.Add(Length);

            // Timer starts at "00:00", and its BottomLeft origin at X -295 makes it begin 295 px
            // left of centre.
            Timer=new SpriteText
            {
                Text="00:00",
                Font=new FontUsage("Varela",28),
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomLeft,
                Y=-110,
                X=-295,
                Rotation=15
            };

            UpperStruct.Add(Timer);

            // Skip

            SkipContainer=new Container
            {
                Y=200,
                Anchor=Anchor.Centre,
                Origin=Anchor.TopCentre,
                Width=600,
                Height=60,
                Masking=true,
                CornerRadius=20,
                Alpha=0,
                Children=new Drawable[]
                {
                    new Box
                    {
                        // The skip hint is a 600x60 rounded bar 200 px below the screen centre
                        // with a 40% black fill; the container starts at alpha 0 until the check
                        // below fades it in.
                        RelativeSizeAxes=Axes.Both,
                        Colour=Colour4.Black.Opacity(.4f)
                    },
                    new SpriteText
                    {
                        Text=PlayerStrings.SkipText,
                        Font=new FontUsage("Varela",30),
                        Anchor=Anchor.Centre,
                        Origin=Anchor.Centre
                    }
                }
            };

            // This guard keeps First() from throwing on a level with no hit objects, in which case
            // the hint never appears.
            if (Level.HitObjects.Count!=0)
            {
                // The hint appears only when the first object's StartTime is above 8000. It is
                // faded out by an MScheduler task delayed by StartTime - 7000, so a first object
                // at 12000 gives a delay of 5000.
                if (Level.HitObjects.First().StartTime>8000)
                {
                    SkipContainer.FadeIn(300);
                    MScheduler.AddDelayed(()=>
                    {
                        SkipContainer.FadeOut(300);
                        return;
                    },Level.HitObjects.First().StartTime-7000);
                }
            }
            // Misc

            SongBreakAnimations=new BreakAnimation(Ruleset);

            // ComboInd and ComboIndOV are identical 100-pt centred texts that both start at "0x"
            // and are added to the screen together below.
            ComboInd=new SpriteText
            {
                Text="0x",
                Font=new FontUsage("Varela",100,"Bold"),
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre
            };

            ComboIndOV = new SpriteText
            {
                Text="0x",
                Font=new FontUsage("Varela",100,"Bold"),
                Anchor=Anchor.Centre,
                Origin=Anchor.Centre
            };

            // UpperInd is a 7x400 Tertiary bar. The frame sits at Y 100 and the bar at Y -100, so
            // it runs from the screen's top edge down 400 px to the upper arc's lowest point.
            UpperInd=new Box
            {
                Size=new Vector2(7,400),
                Colour=GameColors.Tertiary,
                Anchor=Anchor.TopCentre,
                Origin=Anchor.TopCentre,
                Depth=.1f,
                Y=-100
            };

            UpperStruct.Add(UpperInd);

            // LowerInd mirrors UpperInd from LowerStruct's bottom in Primary, running up to the
            // lower arc's highest point.
            LowerInd=new Box
            {
                Size=new Vector2(7,400),
                Colour=GameColors.Primary,
                Anchor=Anchor.BottomCentre,
                Origin=Anchor.BottomCentre,
                Depth=.1f,
                Y=100
            };

            LowerStruct.Add(LowerInd);

            // LeftContainer is a hidden 550-square rotated 45° and centred on the screen's left
            // edge, so half of it lies off-screen. Its accuracy label group is counter-rotated by
            // -45° so the text reads level.
            LeftContainer=new Container
            {
                Size=new Vector2(550),
                Anchor=Anchor.CentreLeft,
                Origin=Anchor.Centre,
                Rotation=45,
                Depth=0,
                Alpha=0,
                Children=new Drawable[]
                {
                    new Box
                    {
                        // Behind the labels are an outer 0.2-alpha Tertiary tint and an inner
                        // 400-square with a half-white border. Five Upper indicators sit in three
                        // 70-square masked cells stepping inward from the top-right corner; the
                        // first two cells hold a pair of 1.4x boxes rotated ±45°, and the third
                        // holds a single unrotated box.
                        RelativeSizeAxes=Axes.Both,
                        Colour=GameColors.Tertiary.Darken(.5f),
                        Alpha=.2f,
                        Depth=1
                    },
                    new Container
                    {
                        Size=new Vector2(400),
                        Anchor=Anchor.Centre,
                        Origin=Anchor.Centre,
                        Masking=true,
                        BorderColour=Colour4.White.Opacity(.5f),
                        BorderThickness=3,
                        Depth=0,
                        Child=new Box
                        {
                            RelativeSizeAxes=Axes.Both,
                            Colour=GameColors.Tertiary.Darken(.5f),
                            Alpha=.2f,
                        },
                    },

                    new Container
                    {
                        Anchor=Anchor.TopRight,
                        Origin=Anchor.CentreLeft,
                        Rotation=-45,
                        Width=180,
                        Children=new Drawable[]{
                            Accuracy,
                            AccuracyInd=new SpriteText
                            {
                                Text=GlobalStrings.Accuracy,
                                Font=new FontUsage(Name="TimeBurner",30),
                                Anchor=Anchor.CentreRight,
                                Origin=Anchor.TopRight,
                                Depth=.5f,
                                X = 5,
                                Alpha=0
                            },
                        }
                    },

                    // left L-shape

                    new Container
                    {
                        Anchor=Anchor.TopRight,
                        Origin=Anchor.TopRight,
                        Size=new Vector2(70),
                        X=-2.5f,
                        Y=2.5f,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Upper2Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Tertiary.Darken(1),
                                Anchor=Anchor.BottomLeft,
                                Origin=Anchor.Centre,
                                Rotation=-45,
                            },
                            Upper1Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Tertiary.Darken(1),
                                Anchor=Anchor.TopRight,
                                Origin=Anchor.Centre,
                                Rotation=45,
                            }
                        }
                    },
                    new Container
                    {
                        Anchor=Anchor.TopRight,
                        Origin=Anchor.TopRight,
                        Size=new Vector2(70),
                        X=-80,
                        Y=80,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Upper4Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Tertiary.Darken(1),
                                Anchor=Anchor.BottomLeft,
                                Origin=Anchor.Centre,
                                Rotation=-45,
                            },
                            Upper3Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Tertiary.Darken(1),
                                Anchor=Anchor.TopRight,
                                Origin=Anchor.Centre,
                                Rotation=45,
                            }
                        }
                    },
                    new Container
                    {
                        Anchor=Anchor.TopRight,
                        Origin=Anchor.TopRight,
                        Size=new Vector2(70),
                        X=-155,
                        Y=155,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Upper5Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Tertiary.Darken(1),
                                Anchor=Anchor.Centre,
                                Origin=Anchor.Centre,
                                Rotation=0,
                            },
                        }
                    }
                }
            };

            // RightContainer mirrors LeftContainer at the right edge with Primary tints at 0.1
            // alpha. The ScoreInd and ScoreLabel group sits at its bottom-left corner, and Lower1
            // to Lower5 step inward from that corner through the same three masked cells.
            RightContainer=new Container
            {
                Size=new Vector2(550),
                Anchor=Anchor.CentreRight,
                Origin=Anchor.Centre,
                Rotation=45,
                Depth=0,
                Alpha=0,
                Children=new Drawable[]
                {
                    new Box
                    {
                        // The right panel's outer tint uses alpha 0.1, half that of the left
                        // panel.
                        RelativeSizeAxes=Axes.Both,
                        Colour=GameColors.Primary.Darken(.5f),
                        Alpha=.1f,
                        Depth=1
                    },

                    new Container
                    {
                        Size=new Vector2(400),
                        Anchor=Anchor.Centre,
                        Origin=Anchor.Centre,
                        Masking=true,
                        BorderColour=Colour4.White.Opacity(.5f),
                        BorderThickness=3,
                        Depth=0,
                        Child=new Box
                        {
                            RelativeSizeAxes=Axes.Both,
                            Colour=GameColors.Primary.Darken(.5f),
                            Alpha=.1f,
                        },
                    },
                    new Container
                    {
                        Anchor=Anchor.BottomLeft,
                        Origin=Anchor.CentreRight,
                        Rotation=-45,
                        Width=180,
                        Children=new Drawable[]{
                            ScoreInd,
                            ScoreLabel=new SpriteText
                            {
                                Text=GlobalStrings.Score,
                                Font=new FontUsage("TimeBurner",30),
                                Anchor=Anchor.CentreLeft,
                                Origin=Anchor.TopLeft,
                                Depth=.5f,
                                Alpha=0
                            },
                        }
                    },
                    // right L-shape

                    new Container
                    {
                        Anchor=Anchor.BottomLeft,
                        Origin=Anchor.BottomLeft,
                        Size=new Vector2(70),
                        X=2.5f,
                        Y=-2.5f,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Lower1Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Primary.Darken(1),
                                Anchor=Anchor.BottomLeft,
                                Origin=Anchor.Centre,
                                Rotation=-45,
                            },

                            Lower2Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Primary.Darken(1),
                                Anchor=Anchor.TopRight,
                                Origin=Anchor.Centre,
                                Rotation=45,
                            },
                        }
                    },
                    new Container
                    {
                        Anchor=Anchor.BottomLeft,
                        Origin=Anchor.BottomLeft,
                        Size=new Vector2(70),
                        X=80,
                        Y=-80,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Lower3Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Primary.Darken(1),
                                Anchor=Anchor.BottomLeft,
                                Origin=Anchor.Centre,
                                Rotation=-45,
                            },

                            Lower4Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Primary.Darken(1),
                                Anchor=Anchor.TopRight,
                                Origin=Anchor.Centre,
                                Rotation=45,
                            },
                        }
                    },
                    new Container
                    {
                        Anchor=Anchor.BottomLeft,
                        Origin=Anchor.BottomLeft,
                        Size=new Vector2(70),
                        X=155,
                        Y=-155,
                        Masking=true,
                        Children=new Drawable[]
                        {
                            Lower5Indicator=new Box
                            {
                                Size=new Vector2(1.4f),
                                RelativeSizeAxes=Axes.Both,
                                Colour=GameColors.Primary.Darken(1),
                                Anchor=Anchor.Centre,
                                Origin=Anchor.Centre,
                                Rotation=0,
                            },
                        }
                    },
                }
            };
            
            // LeftLine and RightLine are paths 5 wide placed 10 px past the left and right edges;
            // no vertices are given to them in this method.
            LeftLine=new SmoothPath
            {
                Anchor=Anchor.CentreLeft,
                Origin=Anchor.BottomLeft,
                PathRadius=5,
                X=-10
            };

            RightLine=new SmoothPath
            {
                Anchor=Anchor.CentreRight,
                Origin=Anchor.BottomRight,
                PathRadius=5,
                X=10
            };

            // PauseBG is a full-screen black box at depth -1.02, in front of the foreground design
            // (-1.01) but behind the pause and fail screens (-1.1), and it starts transparent.
            PauseBG=new Box
            {
                RelativeSizeAxes=Axes.Both,
                Size=new Vector2(1),
                Colour=Colour4.Black,
                Depth=-1.02f,
                Alpha=0
            };

            // SFX modifying

            LowerStruct.Add(ClearFlash=new Container
            {
                Alpha=0,
                Height=150,
                RelativeSizeAxes=Axes.X,
                Anchor=Anchor.TopCentre,
                Origin=Anchor.Centre,
                Depth=1,
                Y=60,
                Children=new Drawable[]
                {
                    new Container
                    {
                        // ClearFlash is a 150-high band made of two halves. Each half fades
                        // horizontally toward the outer edge and vertically toward the top and
                        // bottom, so the colours multiply to a glow that is brightest at the
                        // band's centre and clear at its edges.
                        RelativeSizeAxes=Axes.Both,
                        Width=.5f,
                        Anchor=Anchor.Centre,
                        Origin=Anchor.CentreRight,
                        Colour=ColourInfo.GradientHorizontal(Colour4.Transparent,Colour4.White),
                        Children=new Drawable[]
                        {
                            new Box
                            {
                                // The upper box goes from transparent at its top to white at the
                                // band's centre line, and the box below it reverses this.
                                Colour=ColourInfo.GradientVertical(Colour4.Transparent,Colour4.White),
                                Origin=Anchor.BottomCentre,
                                Anchor=Anchor.Centre,
                                RelativeSizeAxes=Axes.Both,
                                Height=.5f
                            },
                            new Box
                            {
                                Colour=ColourInfo.GradientVertical(Colour4.White,Colour4.Transparent),
                                Origin=Anchor.TopCentre,
                                Anchor=Anchor.Centre,
                                RelativeSizeAxes=Axes.Both,
                                Height=.5f
                            }
                        }
                    },
                    new Container
                    {
                        RelativeSizeAxes=Axes.Both,
                        Width=.5f,
                        Origin=Anchor.CentreLeft,
                        Anchor=Anchor.Centre,
                        Colour=ColourInfo.GradientHorizontal(Colour4.White,Colour4.Transparent),
                        Children=new Drawable[]
                        {
                            new Box
                            {
                                // The right half repeats the same vertical pair, under a
                                // horizontal gradient that runs from white at the centre to
                                // transparent outward.
                                Colour=ColourInfo.GradientVertical(Colour4.Transparent,Colour4.White),
                                Origin=Anchor.BottomCentre,
                                Anchor=Anchor.Centre,
                                RelativeSizeAxes=Axes.Both,
                                Height=.5f
                            },
                            new Box
                            {
                                Colour=ColourInfo.GradientVertical(Colour4.White,Colour4.Transparent),
                                Origin=Anchor.TopCentre,
                                Anchor=Anchor.Centre,
                                RelativeSizeAxes=Axes.Both,
                                Height=.5f
                            }
                        }
                    }
                }
            });

            // Triangles shares ClearFlash's position, 60 px below LowerStruct's top, uses the life
            // bar's 600x150 size, and starts hidden.
            LowerStruct.Add(Triangles =new LifeBarTriangleContainer
            {
                Alpha=0,
                Anchor=Anchor.TopCentre,
                Origin=Anchor.Centre,
                Colour=GameColors.Tertiary,
                Y=60,
                Size=new Vector2(600,150)
            });

            // FailScreen covers the screen at depth -1.1 and starts hidden, with a sheared
            // background panel and retry and quit buttons; FailScreenText is left empty here.
            FailScreen=new Container
            {
                RelativeSizeAxes=Axes.Both,
                Size=new Vector2(1),
                Depth=-1.1f,
                Alpha=0,
                Children=new Drawable[]
                {
                    new SpriteText
                    {
                        // The heading keeps depth 1, behind the sheared panel (0) and the buttons
                        // (-1).
                        Text=GlobalStrings.Failed,
                        Anchor=Anchor.TopCentre,
                        Origin=Anchor.TopCentre,
                        Font=new FontUsage(Name="TimeBurner",100,"Bold"),
                        Depth=1,
                        Y=20
                    },
                    FailScreenText=new SpriteText
                    {
                        Text=string.Empty,
                        Anchor=Anchor.TopCentre,
                        Origin=Anchor.TopCentre,
                        Font=new FontUsage(Name="Varela",30),
                        Depth=-1,
                        Y=120,
                    },
                    new Container
                    {
                        RelativeSizeAxes=Axes.Both,
                        RelativePositionAxes=Axes.Both,
                        Depth=0,
                        Size=new Vector2(.6f,1),
                        Position=new Vector2(-.5f,0),
                        Shear=new Vector2(-.4f,0),
                        Colour=GameColors.Background,
                        Child=new Box
                        {
                            RelativeSizeAxes=Axes.Both,
                            Size=new Vector2(1),
                        }
                    },
                    new MenuButton(
                        GlobalStrings.Retry,
                        new Vector2(-70,0),
                        new Vector2(680,200),
                        new Color4(255,177,74,255),
                        ()=>
                        {
                            // Both retry buttons set _canRestart to true immediately before
                            // calling Restart.
                            _canRestart=true;
                            Restart();
                        },
                        Anchor.CentreLeft,
                        Anchor.CentreLeft
                    )
                    { SFontSize=100,Depth=-1},
                    new MenuButton(
                        GlobalStrings.Quit,
                        new Vector2(10,-220),
                        new Vector2(760,200),
                        new Color4(255,122,74,255),
                        ()=>{
                            // Quitting from the fail screen first submits the quit score, then
                            // exits and notifies plugins with OnPlayExited; the pause-menu quit
                            // buttons skip the submission.
                            SubmitQuittedScore();
                            this.Exit();
                            PluginManager.SdkInvoke(sdk => sdk.OnPlayExited);
                        },
                        Anchor.CentreLeft,
                        Anchor.CentreLeft
                    )
                    { SFontSize=100,Depth=-1},
                }
            };

            // Testing builds a pause menu with only Resume and Quit, while other runs add Retry
            // between them. Both menus share the same layout, depth -1.1 and hidden start.
            if (Testing)
            {
                PauseScreen=new Container
                {
                    RelativeSizeAxes=Axes.Both,
                    Size=new Vector2(1),
                    Depth=-1.1f,
                    Alpha=0,
                    Children=new Drawable[]
                    {
                        new SpriteText
                        {
                            // The heading uses the same layout as the fail screen's heading, so
                            // both overlays line up.
                            Text=PlayerStrings.Paused,
                            Anchor=Anchor.TopCentre,
                            Origin=Anchor.TopCentre,
                            Font=new FontUsage(Name="TimeBurner",100,"Bold"),
                            Depth=1,
                            Y=20
                        },

                        new SpriteText
                        {
                            Text=PlayerStrings.PausedText,
                            Anchor=Anchor.TopCentre,
                            Origin=Anchor.TopCentre,
                            Font=new FontUsage(Name="Varela",30,"Light"),
                            Depth=-1,
                            Y=120
                        },
                        new Container
                        {
                            RelativeSizeAxes=Axes.Both,
                            RelativePositionAxes=Axes.Both,
                            Depth=0,
                            Size=new Vector2(.6f,1),
                            Position=new Vector2(-.5f,0),
                            Shear=new Vector2(-.4f,0),
                            Colour=GameColors.Background,
                            Child=new Box
                            {
                                RelativeSizeAxes=Axes.Both,
                                Size=new Vector2(1),
                            }
                        },

                        new MenuButton(
                            GlobalStrings.Resume,
                            new Vector2(-150,220),
                            new Vector2(600,200),
                            new Color4(74,183,255,255),
                            Resume,
                            Anchor.CentreLeft,
                            Anchor.CentreLeft
                        )
                        { SFontSize=100,Depth=-1},

                        new MenuButton(
                            GlobalStrings.Quit,
                            new Vector2(10,-220),
                            new Vector2(760,200),
                            new Color4(71,102,255,255),
                            ()=>
                            {
                                // In testing, quitting exits without submitting a score, then
                                // notifies plugins.
                                this.Exit();
                                PluginManager.SdkInvoke(sdk => sdk.OnPlayExited);
                            },
                            Anchor.CentreLeft,
                            Anchor.CentreLeft
                        )
                        { SFontSize=100,Depth=-1},
                    }
                };
            }
            else
            {
                // This is the non-testing pause menu, identical to the testing one apart from the
                // added Retry button.
                PauseScreen=new Container
                {
                    RelativeSizeAxes=Axes.Both,
                    Size=new Vector2(1),
                    Depth=-1.1f,
                    Alpha=0,
                    Children=new Drawable[]
                    {
                        new SpriteText
                        {
                            // The heading and subtitle match the testing menu exactly.
                            Text=PlayerStrings.Paused,
                            Anchor=Anchor.TopCentre,
                            Origin=Anchor.TopCentre,
                            Font=new FontUsage(Name="TimeBurner",100,"Bold"),
                            Depth=1,
                            Y=20
                        },

                        new SpriteText
                        {
                            Text=PlayerStrings.PausedText,
                            Anchor=Anchor.TopCentre,
                            Origin=Anchor.TopCentre,
                            Font=new FontUsage(Name="Varela",30,"Light"),
                            Depth=-1,
                            Y=120
                        },
                        new Container
                        {
                            RelativeSizeAxes=Axes.Both,
                            RelativePositionAxes=Axes.Both,
                            Depth=0,
                            Size=new Vector2(.6f,1),
                            Position=new Vector2(-.5f,0),
                            Shear=new Vector2(-.4f,0),
                            Colour=GameColors.Background,
                            Child=new Box
                            {
                                RelativeSizeAxes=Axes.Both,
                                Size=new Vector2(1),
                            }
                        },

                        new MenuButton(
                            GlobalStrings.Resume,
                            new Vector2(-150,220),
                            new Vector2(600,200),
                            new Color4(74,183,255,255),
                            Resume,
                            Anchor.CentreLeft,
                            Anchor.CentreLeft
                        )
                        { SFontSize=100,Depth=-1},


                        new MenuButton(
                            GlobalStrings.Retry,
                            new Vector2(-70,0),
                            new Vector2(680,200),
                            new Color4(71,133,255,255),
                            ()=>
                            {
                                // The pause-menu retry follows the same two steps as the
                                // fail-screen retry.
                                _canRestart=true;
                                Restart();
                            },
                            Anchor.CentreLeft,
                            Anchor.CentreLeft
                        )
                        { SFontSize=100,Depth=-1},

                        new MenuButton(
                            GlobalStrings.Quit,
                            new Vector2(10,-220),
                            new Vector2(760,200),
                            new Color4(71,102,255,255),
                            ()=>
                            {
                                // Quitting from the pause menu also exits without submitting a
                                // score, then notifies plugins.
                                this.Exit();
                                PluginManager.SdkInvoke(sdk => sdk.OnPlayExited);
                            },
                            Anchor.CentreLeft,
                            Anchor.CentreLeft
                        )
                        { SFontSize=100,Depth=-1},
                    }
                };
            }

            

            // The replay tag is always added to the screen but is visible only for replays and
            // auto. It is built from BackedScore even in live play.
            Container replayTagContainer=new Container
            {
                AutoSizeAxes=Axes.Both,
                Alpha=IsReplay||Auto?1:0,
                Depth=-1,
                Child=new ReplayTag(BackedScore)
            };

            if(!Testing)
            {
                // Playback controls are never built in testing. Otherwise they appear for replays,
                // for auto, and whenever the Cinematic mod is selected.
                if (IsReplay||GameBase.Mods.HasFlag(Mods.Cinematic)||Auto)
                {
                    // ReplayRate starts at 1 and is clamped to 0.25–2. It is added as a second
                    // frequency adjustment next to MapSpeed, and osu.Framework multiplies
                    // frequency adjustments together, so a MapSpeed of 1.5 with a rate of 2 plays
                    // at 3x.
                    ReplayRate=new BindableDouble(1)
                    {
                        MinValue=0.25,
                        MaxValue=2
                    };

                    AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, ReplayRate);

                    ReplayNavigationMenu navigationMenu;

                    // The playback bar is 110 high with a top-centre origin at the bottom edge,
                    // and Y -10 leaves only its top 10 px on screen until hover moves it to -110.
                    FlexContainer replayCont=new FlexContainer
                    {
                        RelativeSizeAxes=Axes.X,
                        Anchor=Anchor.BottomCentre,
                        Origin=Anchor.TopCentre,
                        Alpha=0,
                        Depth=-2,
                        Y=-10,
                        Height=110,
                        Children=new Drawable[]
                        {
                            new Box
                            {
                                RelativeSizeAxes=Axes.Both,
                                Colour=Colour4.Black,
                                Alpha=.7f,
                                Depth=1
                            },
                            new Box
                            {
                                RelativeSizeAxes=Axes.X,
                                Colour=GameColors.Secondary,
                                Height=10,
                                Depth=1
                            },
                            navigationMenu=new ReplayNavigationMenu
                            {
                                Anchor=Anchor.TopCentre,
                                Origin=Anchor.TopCentre,
                                Y=20,
                                Height=80,
                                Width=1900
                            }
                        }
                    };

                    // Rate changes from the menu write ReplayRate, which clamps them to its range,
                    // and seek offsets go to ReplaySeek.
                    navigationMenu.PlaybackRateEvent+=rate=>ReplayRate.Value=rate;
                    navigationMenu.SeekEvent+=offset=>ReplaySeek(offset);

                    // The OnUpdate lambda captures hovering, so its value persists from frame to
                    // frame.
                    bool hovering=false;

                    OnUpdate+=_=>
                    {
                        // The mouse Y is divided by GameBase.ScreenScaling.Y, and the thresholds
                        // below (900, 970, 1050, 1070) are compared in that scaled space.
                        float ms=(float)(Input.CurrentState.Mouse.Position.Y/GameBase.ScreenScaling.Y);
                        // Approaching the bottom fades the bar in linearly, from 0 at 900 to 1 at
                        // 1050; a cursor at 975 gives (975 - 900) / 150 = 0.5.
                        float opacity=Math.Clamp((ms-900f)/150f,0f,1f);

                        // The proximity fade applies only while the bar is collapsed and no
                        // transform is running, so it does not override the fade-in and fade-out
                        // animations.
                        if(!hovering&&!replayCont.Transforms.Any())
                            replayCont.Alpha=opacity;

                        if(!hovering)
                        {
                            // The bar expands once the cursor passes 1070 and collapses only when
                            // it drops below 970, so a cursor resting near one threshold does not
                            // toggle it every frame.
                            if(ms>1070)
                            {
                                hovering=true;
                                replayCont.MoveToY(-110,200,Easing.OutQuint);
                                replayCont.FadeIn(200);
                            }
                        }
                        else if(ms<970)
                        {
                            hovering=false;
                            replayCont.MoveToY(-10,200,Easing.OutQuint);
                            replayCont.FadeOut(200);
                        }
                    };

                    // The bar is added on its own, and its depth of -2 draws it in front of the
                    // pause and fail screens at -1.1.
                    this.AddInternal(replayCont);
                }
            }

            // Each key listed by InputConfigManager.AllKeys is registered in HandlingKeys as not
            // held.
            foreach(var v in InputConfigManager.AllKeys)
                HandlingKeys.Add(v,false);

            // LoadElements is called after every HUD field above has been assigned and before
            // those fields are added to the screen.
            LoadElements();

            // Drawing order among these comes from Depth, and children with equal depth keep
            // insertion order. musicScheduler joins the screen here together with the visible
            // elements.
            AddRangeInternal(new Drawable[]
            {
                LowerStruct,
                UpperStruct,
                IntroContainer,
                ComboInd,
                ComboIndOV,
                PauseScreen,
                PauseBG,
                FailScreen,
                musicScheduler,
                SkipContainer,
                LeftContainer,
                RightContainer,
                LeftLine,
                RightLine,
                replayTagContainer,
                SongBreakAnimations
            });
                
            


            // The design layers are added last, yet their depths of 1 and -1.01 still put the
            // background behind the HUD and the foreground in front of it.
            this.AddInternal(BGDesignContainer);

            // The foreground layer is added even when it is empty because backgrounds are off or
            // no design was loaded.
            this.AddInternal(FGDesignContainer);

            // PlayerTouchArea is not built in this method; it is added as the final internal
            // child.
            this.AddInternal(PlayerTouchArea);

            // Plugins receive OnPlayStart only after the whole screen tree, including the optional
            // replay bar, has been assembled.
            PluginManager.SdkInvoke(sdk=>sdk.OnPlayStart);
        }
    }
}
