/*
 * Turns the song-selection screen into the way into the beatmap editor. The shared play button
 * opens an Editor on MapManager.CurrentDiff, and added buttons create either a new map from a
 * chosen audio file or a new difficulty in the current set. Both creation paths write a .map.json
 * file into the set's folder, register the result with MapManager, and then open the editor
 * through RunEditor, which pauses audio first. LoadScores is overridden so that picking a map only
 * fades in a dark panel and never loads scores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Textures;
using osu.Framework.Logging;
using osu.Framework.Screens;
using osuTK;
using osu.Framework.Audio.Track;
using Environment = System.Environment;

namespace NorlaRix.Game.UI.Screens;

public partial class EditorSelection : SongSelection
    {
        protected override Colour4 ColourScheme => GameColors.Tertiary;

        /// <summary>
        /// Built in Load with Alpha 0 but AlwaysPresent; LoadScores fades it in.
        /// </summary>
        private Container EditorScoreCont { get; set; }

        protected override void Load(TextureStore textures, AudioManager audio)
        {
            base.Load(textures, audio);
            EditorScoreCont = new Container
            {
                Size = new Vector2(830, 420),
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomRight,
                Y = -170,
                X = 1500,
                Masking = true,
                Shear = new Vector2(1, 0),
                Alpha = 0,
                AlwaysPresent = true,
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.Black,
                    Alpha = 0.6f,
                    Depth = 1,
                }
            };
            // Deferred with Schedule, so the controls from base.Load are rewired on the update
            // thread rather than inside Load itself.
            Schedule(() =>
            {
                // The inherited play button now opens the editor instead of starting play.
                PlayButton.OnClickEvent = RunEditor;
                PlayButton.SText.Text = GlobalStrings.Edit;
                UpperMenu.Add(new UIButton(SongSelectionStrings.CreateNewMap,
                    new Vector2(460, 100),
                    new Vector2(490, 70),
                    ColourScheme,
                    CreateNewMap,
                    anchor: Anchor.TopCentre,origin: Anchor.TopLeft)
                {
                    CornerRadiusOverride = 10,
                    IncreaseCTAHighlight = true
                });
                ModsButton.Hide();
                ScoreSection.Alpha = 0;
                UpperMenu.Add(new Stripe
                {
                    Stripes = 30,
                    Height = 10,
                    RelativeSizeAxes = Axes.X,
                    Y = 180,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    StripesColour = ColourScheme,
                    FadeOutOnEdge = true,
                    Background = Colour4.Black,
                });
            });
        }

        /// <summary>
        /// Builds a blank beatmap for the set's audio, copies metadata and media from the current
        /// difficulty, saves it next to the other difficulties and opens it in the editor.
        /// </summary>
        public void CreateNewDifficulty()
        {
            var currentDiff = MapManager.CurrentDiff;
            var newBeatmap = MapManager.GetNewBeatmap(currentDiff.Set.AudioFile);
            // When no live online connection exists, the creator is recorded as "Guest".
            newBeatmap.Creator = OnlineClient.ClientLiveConnected ? OnlineClient.Self.Name : "Guest";
            newBeatmap.Title = currentDiff.Title;
            newBeatmap.Artist = currentDiff.Artist;
            newBeatmap.AudioFile = currentDiff.Set.AudioFile;
            newBeatmap.Preview = currentDiff.Set.PreviewPoint;
            newBeatmap.BackgroundFile = currentDiff.BackgroundFile;
            newBeatmap.ThumbnailFile = currentDiff.ThumbnailFile;
            newBeatmap.VideoFile = currentDiff.VideoFile;
            // The events are round-tripped through JSON with EventJsonConverter, so the new
            // difficulty gets its own event objects rather than sharing the current difficulty's
            // list.
            newBeatmap.Events = JsonConvert.DeserializeObject<List<Event>>(JsonConvert.SerializeObject(currentDiff.Events, new EventJsonConverter()), new EventJsonConverter());

            // Each new difficulty gets a free file name: "new diff", then "new diff (1)", "new diff (2)" and so on.
            var fileName = "new diff";
            // The existence check runs before each rename. For example, if "new diff" and "new
            // diff (1)" already exist, extra=1 gives "(1)", which is taken, then extra=2 gives
            // "new diff (2)", which is free.
            for (var extra = 1; File.Exists(Path.Combine(currentDiff.Set.SetPath, fileName + ".map.json")); extra++)
                fileName = $"new diff ({extra})";
            newBeatmap.File = Path.Combine(currentDiff.Set.SetPath, fileName + ".map" + ".json");
            newBeatmap.Set = currentDiff.Set;
            string serializedBeatmaps = JsonConvert.SerializeObject(newBeatmap);
            File.WriteAllText(newBeatmap.File, serializedBeatmaps);
                    
            // The hash is read from the file just written, so it describes that JSON, which was
            // serialized before BeatmapMD5 was set.
            newBeatmap.BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(newBeatmap.File);
            currentDiff.Set.Beatmaps.Add(newBeatmap);
            // SetDiff makes the new beatmap current, so the scheduled RunEditor opens it. The
            // editor push itself runs after StoreBeatmapSetInDB returns.
            SetDiff(newBeatmap);
            Schedule(RunEditor);
            MapManager.StoreBeatmapSetInDB(currentDiff.Set);
        }

        /// <summary>
        /// The file dialog is awaited on a background task. All disk work and the editor push are
        /// scheduled back onto the update thread.
        /// </summary>
        private void CreateNewMap()
        {
            // Captured by the closures and only assigned once the dialog returns true. Cancelling
            // leaves it empty and does nothing.
            string? filePath = string.Empty;
            Task.Run(async () =>
            {
                var openFileDialog = PlatformProvider.GetFileDialog();
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                openFileDialog.Filters = new[] { ".mp3", ".wav", ".ogg", ".m4a" };
                bool result = await openFileDialog.ShowDialog();
                if (result)
                {
                    Schedule(() =>
                    {
                        filePath = openFileDialog.FilePath;
                        string selectedFileName = Path.GetFileName(filePath);
                        string folderName = "";
                        // The folder is named after the audio file without its extension. If
                        // Maps/song is taken, the loop tries "song - 1", "song - 2" and so on
                        // until one does not exist.
                        if (!Directory.Exists(Path.Combine(PlatformProvider.GamePath, "Maps",Path.GetFileNameWithoutExtension(filePath))))
                        {
                            folderName = Path.GetFileNameWithoutExtension(filePath);
                        }
                        else
                        {
                            bool exists = false;
                            int count = 1;
                            while (!exists)
                            {
                                if (!Directory.Exists(Path.Combine(PlatformProvider.GamePath, "Maps",
                                        Path.GetFileNameWithoutExtension(filePath) + " - " + count)))
                                {
                                    folderName = Path.GetFileNameWithoutExtension(filePath) + " - " + count;
                                    exists = true;
                                }
                                else
                                {
                                    count++;
                                }
                            }
                        }
                        Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Maps",folderName));
                        string folderPath = Path.Combine(PlatformProvider.GamePath, "Maps",folderName);
                        File.Copy(filePath, Path.Combine(folderPath, selectedFileName));
                        BeatmapSet newMap = MapManager.CreateNewBeatmap(folderPath, selectedFileName);
                        newMap.Beatmaps.First().Creator = OnlineClient.ClientLiveConnected ? OnlineClient.Self.Name : "Guest";
                        MapManager.BeatmapSets.Add(newMap);
                        // The default difficulty is written as "default diff.map.json" in the new
                        // folder. Its File path is assigned only afterwards, just before RunEditor
                        // opens it.
                        File.WriteAllText(Path.Combine(PlatformProvider.GamePath, "Maps",folderName, "default diff" + ".map" + ".json"), JsonConvert.SerializeObject(newMap.Beatmaps[0]));
                        AudioManager.StartSong(newMap, true, false);
                        newMap.Beatmaps.First().File = Path.Combine(folderPath, "default diff" + ".map" + ".json");
                        RunEditor();
                    });
                }
            });
        }

        /// <summary>
        /// Adds a "create new difficulty" button beneath the set's difficulty list after the base
        /// class fills it.
        /// </summary>
        protected override void LoadDiffs(BeatmapSet song)
        {
            base.LoadDiffs(song);
            // The Y offset moves down 90 units per existing difficulty. For example, 3
            // difficulties give 20 + 3 * 90 = 290.
            var button = new UIButton(SongSelectionStrings.CreateNewDiff,
                new Vector2(15, 20 + song.Beatmaps.Count * 90),
                new Vector2(500, 50),
                ColourScheme, CreateNewDifficulty,
                anchor: Anchor.TopLeft,origin: Anchor.TopLeft);
            DiffsArea.Add(button);
            // The text shear is applied once the button has finished loading, not at construction.
            button.OnLoadComplete += _ =>
            {
                button.SText.Shear = new Vector2(1, 0);
            };
        }

        private void RunEditor()
        {
            // Playback is paused before the editor screen is pushed for the current difficulty.
            AudioManager.Pause(false);
            this.Push(new Editor(MapManager.CurrentDiff));
        }

        /// <summary>
        /// beatmapID is ignored. No scores are fetched, and the returned task is already complete.
        /// </summary>
        public override Task LoadScores(long beatmapID = -5)
        {
            EditorScoreCont.FadeIn();
            return Task.CompletedTask;
        }

        public EditorSelection()
        {
        }
    }
