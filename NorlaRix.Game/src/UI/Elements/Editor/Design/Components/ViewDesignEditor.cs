/*
 * Shows a beatmap set's design files in a picker beside a design viewer, and loads the chosen file
 * into a BeatmapDesign that is handed out through OnDesignSelect. The left column stacks the
 * loader strip (dropdown, background box, New button) over an ActiveElementsHierarchy. Load builds
 * that column, but the dropdown only exists once RegenerateLoaderContainer has run. A dropdown
 * change calls SelectDesign, which puts a loading overlay on the parent DesignMenu and then parses
 * the file on the update thread. New designs are named in a dialog, written as an empty JSON file,
 * and then preselected and loaded. Update re-fits the viewer and left column to the scaled aspect
 * ratio every frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.View;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Development;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Logging;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components
{
    public partial class ViewDesignEditor : Container
    {
        /// <summary>
        /// Name of the JSON file written when a legacy .ddb design is imported. Once this file
        /// exists in the set folder, GenerateDropDown stops offering the "&lt;Import Legacy&gt;"
        /// entry.
        /// </summary>
        private const string LEGACY_FILE_NAME = "Imported Legacy.design.json";

        public DesignEngineEditorViewer Viewer { get; }

        public Beatmap WorkingBeatmap { get; }

        public BindableDouble AudioTime { get; }

        /// <summary>
        /// Raised with the loaded design, or with null when "&lt;None&gt;" is chosen.
        /// </summary>
        public event Action<BeatmapDesign> OnDesignSelect;

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private OverlayManager Overlays { get; set; }

        public ActiveElementsHierarchy ActiveElementsHierarchy { get; private set; }

        /// <summary>
        /// Holds the dropdown, its background box and the New button. RegenerateLoaderContainer
        /// empties and refills it.
        /// </summary>
        private Container LoaderContainer { get; set; }

        private Container LeftSection { get; set; }

        private DropDown<FileInfo> DropDown { get; set; }

        public ViewDesignEditor(DesignEngineEditorViewer viewer, Beatmap workingBeatmap, BindableDouble audioTime)
        {
            Viewer = viewer;
            WorkingBeatmap = workingBeatmap;
            AudioTime = audioTime;
        }

        /// <summary>
        /// Depth -1 on LoaderContainer draws it in front of the hierarchy added afterwards.
        /// DropDown is still null at the end of this method, so RegenerateLoaderContainer must run
        /// before anything reads it.
        /// </summary>
        [BackgroundDependencyLoader]
        private void Load()
        {
            LeftSection = new Container
            {
                Width = 500,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft
            };

            LoaderContainer = new Container
            {
                Height = 70,
                RelativeSizeAxes = Axes.X,
                Depth = -1
            };
            LeftSection.Add(LoaderContainer);

            AddInternal(LeftSection);

            ActiveElementsHierarchy = new ActiveElementsHierarchy(WorkingBeatmap, AudioTime)
            {
                RelativeSizeAxes = Axes.X
            };

            LeftSection.Add(ActiveElementsHierarchy);
        }

        /// <summary>
        /// Maps each display label to a file. The "&lt;None&gt;" entry maps to null, and choosing
        /// it clears the current design. For a folder holding a.design.json and old.ddb, the result
        /// is "&lt;None&gt;", "a.design.json" and "&lt;Import Legacy&gt;".
        /// </summary>
        public Dictionary<string, FileInfo> GenerateDropDown()
        {
            Dictionary<string, FileInfo> items = new Dictionary<string, FileInfo>
            {
                { "<None>", null }
            };

            var directory = WorkingBeatmap.Set.SetPath;
            // Select is lazy, so the Any check below builds a new set of FileInfo objects over the
            // same file array.
            var designs = Directory.GetFiles(directory, "*.design.json").Select(s => new FileInfo(s));

            foreach (var design in designs)
            {
                string key = design.Name;

                items[key] = design;
            }

            // Only the first .ddb file found is offered for import.
            var oldDesign = Directory.GetFiles(directory, "*.ddb").FirstOrDefault();

            if (oldDesign != null)
            {
                if (!designs.Any(s => s.Name == LEGACY_FILE_NAME))
                {
                    items["<Import Legacy>"] = new FileInfo(oldDesign);
                }
            }

            return items;
        }

        public void RegenerateLoaderContainer()
        {
            // Clearing drops the old dropdown together with its handlers, so the handlers attached
            // below are never stacked.
            LoaderContainer.Clear();

            var items = GenerateDropDown();

            // Preselects the entry whose file name equals DesignboardFile; this is null when
            // nothing matches. After an import or a new design, this is how the new file ends up
            // selected.
            var current = items.Values.FirstOrDefault((s) => s != null && s.Name == WorkingBeatmap.DesignboardFile);

            DropDown = new DropDown<FileInfo>(
                items , current
            )
            {
                RelativeSizeAxes = Axes.X,
                Width = .5f,
                RelativePositionAxes = Axes.X,
                X = .05f,
                Height = 50,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.TopLeft,
                Y = -25,
                Depth = 0,
            };

            LoaderContainer.Add(DropDown);

            LoaderContainer.Add(new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground1,
                Depth = 1
            });

            LoaderContainer.Add(new UIButton(
                "New",
                new Vector2(-.05f, 0),
                new Vector2(.35f, 60),
                GameColors.Tertiary,
                CreateNewDesign,
                Anchor.CentreRight,
                Anchor.CentreRight
            )
            {
                RelativePositionAxes = Axes.X,
                RelativeSizeAxes = Axes.X
            });

            // Each update, sizes the dropdown's scroll area to the header height minus 20 and the
            // draw width minus 40.
            DropDown.OnUpdate += (_) =>
            {
                DropDown.AutoScrollContainer.Height = DropDown.HeaderHeight - 20;
                DropDown.AutoScrollContainer.Width = DropDown.DrawWidth - 40;
            };

            DropDown.OnChange += SelectDesign;
        }

        /// <summary>
        /// Reads the current dropdown choice and turns it into a BeatmapDesign. It also updates
        /// WorkingBeatmap.DesignboardFile and raises OnDesignSelect. It runs from the callback
        /// scheduled in SelectDesign.
        /// </summary>
        private void SelectDesignTask()
        {
            var file = DropDown.Selected;

            if (file == null)
            {
                WorkingBeatmap.DesignboardFile = null;
                OnDesignSelect?.Invoke(null);
                return;
            }

            BeatmapDesign beatmapDesign;

            try
            {
                // For the legacy branch, the design comes from EditorUtils reading WorkingBeatmap,
                // not from the FileInfo itself. The result is saved as indented JSON next to the
                // .ddb file.
                if (file.Extension.ToLower() == ".ddb")
                {
                    beatmapDesign = EditorUtils.ReadAndConvertLegacyDesign(WorkingBeatmap);

                    if (beatmapDesign != null)
                    {
                        var generatedFile = LEGACY_FILE_NAME;

                        var serialized = JsonConvert.SerializeObject(beatmapDesign, Formatting.Indented);
                        File.WriteAllText(Path.Combine(file.Directory.FullName, generatedFile), serialized);

                        // DesignboardFile is set before the rebuild so the regenerated dropdown
                        // preselects the imported file. The import entry also drops out because
                        // the file now exists.
                        WorkingBeatmap.DesignboardFile = generatedFile;
                        // This replaces the DropDown field, so any ChangeSelected call below acts
                        // on the new dropdown.
                        RegenerateLoaderContainer();
                    }
                }
                else {
                    using var streamReader = file.OpenText();
                    using var reader = new JsonTextReader(streamReader);

                    beatmapDesign = new JsonSerializer().Deserialize<BeatmapDesign>(reader);
                }

                // A null design sends the selection back to "<None>" without raising
                // OnDesignSelect. This happens when conversion returns nothing or the JSON is the
                // literal null.
                if (beatmapDesign == null)
                {
                    DropDown.ChangeSelected(null);
                    return;
                }

            }
            catch (JsonException e)
            {
                // Only JSON parse errors are caught here. Debug builds log the full exception,
                // other builds log a short message, and in both cases the selection returns to
                // "<None>".
                const string dataType = "BeatmapDesign";

                if (DebugUtils.IsDebugBuild)
                    Logger.Error(e, $"while parsing {dataType} <{file.FullName}>");
                else
                    Logger.Log($"Couldn't parse {dataType} from .design.json <{file.FullName}>");

                DropDown.ChangeSelected(null);
                return;
            }

            // The legacy branch keeps the generated name set earlier instead of the .ddb file name.
            if (file.Extension.ToLower() != ".ddb")
                WorkingBeatmap.DesignboardFile = file?.Name;

            // Listeners see DesignboardFile already updated for the chosen file.
            OnDesignSelect?.Invoke(beatmapDesign);
        }

        /// <summary>
        /// Adds a "Loading Designboard" overlay at Depth -5 to the parent DesignMenu. The actual
        /// load waits until the overlay has finished loading and is then scheduled onto this
        /// drawable's update thread, so the overlay is in place before the synchronous parse
        /// starts.
        /// </summary>
        public void SelectDesign()
        {
            var cont = new Container
            {
                Masking = true,
                CornerRadius = 25,
                AutoSizeAxes = Axes.Both,
                Origin = Anchor.Centre,
                Anchor = Anchor.Centre,
                Depth = -5,
                Children = new Drawable[] {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1,
                        Colour = osuTK.Graphics.Color4.Black,
                        Alpha = .8f
                    },
                    new SpriteText
                    {
                        Text = "Loading Designboard",
                        Margin = new(50),
                        Font = new("Varela", fixedWidth: false, size: 50)
                    }
                }
            };

            (Parent as DesignMenu).Add(cont);

            cont.OnLoadComplete += (_) =>
            {
                Schedule(() =>
                {
                    SelectDesignTask();
                    // The overlay expires after the load whether or not the load succeeded,
                    // because the parse failures handled above return normally.
                    cont.Expire();
                });
            };
        }

        /// <summary>
        /// Prevents a second naming dialog from opening. It is cleared only when the backdrop's
        /// click handler runs.
        /// </summary>
        private bool _newNaming = false;

        private void CreateNewDesign()
        {
            if (_newNaming)
                return;

            _newNaming = true;
            // The dialog drawables are built on a thread-pool thread. Only attaching them to the
            // tree is scheduled back onto the update thread, at the end of RequestNewDesignInput.
            Task.Run(RequestNewDesignInput);
        }

        /// <summary>
        /// Builds the naming dialog: a dimmed backdrop that closes the dialog on click, and a
        /// 500×130 panel with the text box, a ".design.json" suffix, OK and Close.
        /// </summary>
        private void RequestNewDesignInput()
        {
            var closeBox = new BlockingBox()
            {
                Alpha = 1,
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background.Opacity(.8f),
                Depth = 1,
            };

            var cont = new Container()
            {
                RelativeSizeAxes = Axes.Both,
                Depth = -2,
                Child = closeBox
            };

            // The OK and Close buttons both go through this handler via TriggerClick. That makes
            // it the single place where the guard is reset and the dialog fades out.
            closeBox.OnClickEvent += (_) => {
                _newNaming = false;
                cont.FadeOut(100).Expire();
            };

            var textboxContainer = new Container()
            {
                Width = 500,
                Height = 130,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Masking = true,
                CornerRadius = 10,
                Child = new BlockingBox()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1
                }
            };

            cont.Add(textboxContainer);

            var textboxCover = new Container()
            {
                RelativeSizeAxes = Axes.X,
                Height = 70,
                Depth = -1
            };

            textboxContainer.Add(textboxCover);

            var textBox = new NorlaRixTextBox
            {
                PlaceholderText = "Name your design",
                Height = 50,
                Width = 200,
                X = 10,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                BackgroundColour = GameColors.Background.Darken(.5f)
            };

            textboxCover.Add(textBox);

            var extension = new SpriteText()
            {
                Text = ".design.json",
                Font = new("Varela", fixedWidth: false, size: 30),
                Anchor = Anchor.BottomRight,
                Origin = Anchor.BottomRight,
                X = -15,
                Depth = -1
            };

            extension.OnLoadComplete += (_) => {
                // Shrinks the text box so it does not overlap the suffix. For example, a 150-pixel
                // suffix gives 500 − (150 + 25) = 325.
                textBox.Width = textboxContainer.Width - (extension.DrawWidth + 25);
            };

            textboxCover.Add(extension);

            UIButton okButton = new UIButton(
                GlobalStrings.Ok,
                new Vector2(-10),
                new Vector2(235, 50),
                GameColors.Tertiary,
                () => {
                    // A blank or whitespace name shakes the box (x 18 → 4 → 10 in 40 ms steps),
                    // refocuses it and turns its border red. The dialog stays open.
                    if (string.IsNullOrWhiteSpace(textBox.Text))
                    {
                        textBox.MoveToX(18, 40, Easing.OutQuart)
                            .Then()
                            .MoveToX(4, 40, Easing.InSine)
                            .Then()
                            .MoveToX(10, 40, Easing.InSine)
                            .Then();

                        Schedule(() => {
                            GetContainingInputManager().ChangeFocus(textBox);
                            textBox.BorderColour = osu.Framework.Graphics.Colour4.Red;
                        });
                    }
                    else
                    {
                        // The dialog closes after this call even when CreateNewDesign rejects the
                        // name and shows a message.
                        CreateNewDesign(textBox.Text);
                        closeBox.TriggerClick();
                    }
                },
                Anchor.BottomLeft,
                Anchor.BottomLeft
            );

            UIButton closeButton = new UIButton(
                GlobalStrings.Close,
                new Vector2(10, -10),
                new Vector2(235, 50),
                GameColors.Primary,
                () => closeBox.TriggerClick(),
                Anchor.TopRight,
                Anchor.TopRight
            );

            textboxContainer.AddRange([okButton, closeButton]);

            // Attached through Schedule because this method runs off the update thread.
            Schedule(() => {
                AddInternal(cont);
            });
        }

        /// <summary>
        /// Names holding characters that are invalid in a file name are refused with a message, so
        /// the file stays in the set folder. An existing file is never overwritten; the user
        /// gets a five-second message instead.
        /// </summary>
        private void CreateNewDesign(string name)
        {
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Overlays.ShowMessage("Design name " + name + " is not a valid file name", osu.Framework.Graphics.Colour4.Red, 5000);
                return;
            }

            var fileName = name + ".design.json";
            var filepath = Path.Combine(WorkingBeatmap.Set.SetPath, fileName);

            if (File.Exists(filepath))
            {
                Overlays.ShowMessage("Design " + fileName + " already exists", osu.Framework.Graphics.Colour4.Red, 5000);
                return;
            }

            // The new file holds a serialized default BeatmapDesign. DesignboardFile is set before
            // the rebuild so the new dropdown preselects this file, and SelectDesign then loads
            // it.
            File.WriteAllText(filepath, JsonConvert.SerializeObject(new BeatmapDesign(), Formatting.Indented));

            WorkingBeatmap.DesignboardFile = fileName;

            RegenerateLoaderContainer();
            SelectDesign();
        }

        /// <summary>
        /// Lays out the viewer and left column every frame from the scaled aspect ratio.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            var aspect = GameBase.ScaledWidth / GameBase.ScaledHeight;

            // Below 16:9 the viewer width is fixed at 1333 and the height follows the aspect. For
            // example, 4:3 (aspect ≈ 1.333) gives a height of about 1000.
            if (aspect < 16f / 9)
            {
                Viewer.RelativeSizeAxes = Axes.None;
                Viewer.Height = 1333 / aspect;
                Viewer.Width = 1333;
                Viewer.Anchor = Anchor.CentreRight;
                Viewer.Origin = Anchor.CentreRight;
                Viewer.X = -25;
                Viewer.Y = 0;

                LeftSection.Height = 1333 / aspect;
                LeftSection.X = 25;
            }
            else
            {
                // At 16:9 or wider the height is fixed at 750 and the width follows the aspect.
                // For example, an aspect of 2.333 gives a width of about 1750.
                Viewer.RelativeSizeAxes = Axes.None;
                Viewer.Height = 750;
                Viewer.Width = 750f * aspect;
                Viewer.Anchor = Anchor.CentreRight;
                Viewer.Origin = Anchor.CentreRight;
                Viewer.X = -25;
                Viewer.Y = 0;

                LeftSection.Height = 750;
                LeftSection.X = 25;
            }

            // The left column takes whatever width remains after the viewer and three 25-pixel
            // gaps: left edge, between the two, and right edge. The hierarchy gets the column
            // height minus 90, leaving room for the 70-pixel loader strip.
            LeftSection.Width = DrawWidth - 75 - Viewer.Width;
            ActiveElementsHierarchy.Height = LeftSection.Height - 90;
        }

        /// <summary>
        /// Passes the design straight on to the hierarchy panel.
        /// </summary>
        internal void SetDesign(BeatmapDesign design)
        {
            ActiveElementsHierarchy.SetDesign(design);
        }
    }
}
