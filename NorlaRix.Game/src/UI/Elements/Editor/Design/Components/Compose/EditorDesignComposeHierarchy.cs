/*
 * Shows a beatmap design's background and foreground layers as two folders, with a scenery entry
 * between them, and turns folder events into edits of the design model and the viewer. Selecting
 * in one folder clears the other folder's selection and the scenery highlight, while selecting
 * scenery clears both folders. Create and delete requests update either the matching layer list or
 * a parent container's children, refresh the viewer engine and the hierarchy, then raise
 * OnChangeTrigger. The folders are only built in Load when a design is present, so
 * InvalidateDrawOrder depends on that having happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose
{
    public partial class EditorDesignComposeHierarchy : Container
    {
        /// <summary>
        /// Supplies the current audio time that stamps each new element and its default keyframes.
        /// </summary>
        [Resolved]
        private AudioManager AudioManager { get; set; }
        private DesignEngineEditorViewer Viewer { get; }
        private BeatmapDesign Design { get; }
        private DesignHierarchyFolder BgFolder { get; set; }
        private DesignHierarchyFolder FgFolder { get; set; }
        /// <summary>
        /// Raised with null whenever the selection is cleared, as after a delete or when scenery is
        /// chosen.
        /// </summary>
        public event Action<DesignableDrawable> OnSelect;
        public event Action OnScenerySelect;
        public event Action OnChangeTrigger;
        private FillFlowContainer FlowingContent { get; set; }
        private ScrollableSection Section { get; set; }
        private DesignHierarchyElement SceneryElement { get; set; }

        public EditorDesignComposeHierarchy(DesignEngineEditorViewer viewer, BeatmapDesign design)
        {
            Viewer = viewer;
            Design = design;
        }
        [BackgroundDependencyLoader]
        private void Load()
        {
            AddInternal(new SpriteText
            {
                Text = "Hierarchy",
                Font = new FontUsage("Varela", 30),
                X = 10
            });
            
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 1,
                Width = 0.99f,
                Y = 35,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre
            });
            // The section is anchored to the bottom, and Update sizes it each frame to leave 40
            // units for the title and the rule at Y 35.
            Section = new ScrollableSection(Direction.Vertical)
            {
                RelativeSizeAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre
            };
            AddInternal(Section);
            FlowingContent = new FillFlowContainer
            {
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
                Padding = new MarginPadding(10),
                Spacing = new Vector2(0, 5)
            };
            Section.Add(FlowingContent);
            // Without a design, only the header and an empty scroll area exist, and both folders
            // stay null.
            if (Design == null) return;
            BgFolder = new DesignHierarchyFolder(Viewer.Background, Design.BackgroundLayer, DesignLayer.Background);
            FgFolder = new DesignHierarchyFolder(Viewer.Foreground, Design.ForegroundLayer, DesignLayer.Foreground);
            SubscribeToFolderEvents(BgFolder, FgFolder);
            // Each folder is wired with the other as its opposite, so a pick in either one clears
            // the other.
            SubscribeToFolderEvents(FgFolder, BgFolder);
            FlowingContent.Add(BgFolder);
            FlowingContent.Add(SceneryElement = DesignHierarchyElement.SceneryElement);
            FlowingContent.Add(FgFolder);
            
            SceneryElement.OnSelect += _ =>
            {
                SelectScenery();
            };
        }

        /// <summary>
        /// Rebuilds both folders' listings, so a change in element order shows in the hierarchy.
        /// </summary>
        public void InvalidateDrawOrder()
        {
            BgFolder.InvalidateContent();
            FgFolder.InvalidateContent();
        }
        private void SubscribeToFolderEvents(DesignHierarchyFolder folder, DesignHierarchyFolder oppositeFolder)
        {
            folder.OnSelect += SelectDrawable;
            folder.OnSelect += _ =>
            {
                oppositeFolder.SelectElement(null, false);
            };
            folder.OnSelect += _ =>
            {
                HideScenery();
            };
            folder.OnCreating += (drawable, type) =>
            {
                CreateDrawable(drawable, type, folder);
            };
            folder.OnDeleting += (container, drawable) =>
            {
                DeleteDrawable(container, drawable, folder);
            };
        }

        /// <summary>
        /// A non-null container means the element is nested and is removed from that container's
        /// children; otherwise it is removed from the layer list chosen by the folder's layer.
        /// </summary>
        private void DeleteDrawable(DesignableContainerDrawable container, DesignableDrawable drawable, DesignHierarchyFolder folder)
        {
            if (container != null)
            {
                container.Element.Children.Remove(drawable.Element);
                container.InvalidateContent();
            }
            else
            {
                switch (folder.Layer)
                {
                    case DesignLayer.Background:
                        Design.BackgroundLayer.Remove(drawable.Element);
                        break;
                    case DesignLayer.Foreground:
                        Design.ForegroundLayer.Remove(drawable.Element);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // After the model change, the drawable expires, the folder drops its entry and the
            // layer's engine redraws. OnSelect(null) runs because the deleted element may have
            // been the selected one.
            drawable.Expire();
            folder.DeleteElement(drawable.Element);
            (folder.Layer switch
            {
                DesignLayer.Background => Viewer.Background,
                DesignLayer.Foreground => Viewer.Foreground,
                _ => throw new ArgumentOutOfRangeException()
            }).InvalidateDesign();
            OnSelect?.Invoke(null);
            OnChangeTrigger?.Invoke();
        }

        private void CreateDrawable(DesignableContainerDrawable container, DesignableElementType type, DesignHierarchyFolder folder)
        {
            // The engine is resolved first, so an unknown layer throws before any element is built
            // or added.
            var engine = folder.Layer switch
            {
                DesignLayer.Background => Viewer.Background,
                DesignLayer.Foreground => Viewer.Foreground,
                _ => throw new ArgumentOutOfRangeException()
            };
            DesignableElement element = type switch
            {
                DesignableElementType.Box => new DesignableBox(),
                DesignableElementType.Sprite => new DesignableSprite
                {
                    SpritePath = string.Empty,
                },
                DesignableElementType.Text => new DesignableText
                {
                    Text = "Sample Text",
                },
                DesignableElementType.Container => new DesignableContainer(),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
            // New elements span 1000 from the current audio time. For example, at 5000 they run
            // from 5000 to 6000.
            element.StartTime = AudioManager.AudioTime;
            element.EndTime = AudioManager.AudioTime + 1000;
            element.Keyframes.AddRange(GetDefaultKeyframes());
            // Text elements keep only the alpha and height defaults, because their Width keyframe
            // is removed.
            if (element.Type == DesignableElementType.Text)
                element.Keyframes.RemoveAll(s => s.Transformation == DesignableTransformationType.Width);
            if (container != null)
            {
                container.Element.Children.Add(element);
                container.InvalidateContent();
                // InvalidateContent rebuilds the container's children, so the new drawable can be
                // found by matching its Element and then selected. First throws if no child
                // matches.
                SelectDrawable(container.Cast<DesignableDrawable>().First(s => s.Element == element));
            }
            else
            {
                switch (folder.Layer)
                {
                    case DesignLayer.Background:
                        Design.BackgroundLayer.Add(element);
                        break;
                    case DesignLayer.Foreground:
                        Design.ForegroundLayer.Add(element);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Only root-level additions redraw the engine here; nested ones go through
                // container.InvalidateContent above.
                engine.InvalidateDesign();
            }

            folder.InvalidateContent();
            OnChangeTrigger?.Invoke();
        }

        /// <summary>
        /// Each call builds new keyframes at the current audio time: alpha 1, width 100 and height
        /// 100.
        /// </summary>
        private IEnumerable<DesignKeyframe> GetDefaultKeyframes() =>
        [
            new DesignKeyframe()
            {
                Transformation = DesignableTransformationType.Alpha,
                AudioTime = AudioManager.AudioTime,
                Value = 1f
            },
            new DesignKeyframe()
            {
                Transformation = DesignableTransformationType.Width,
                AudioTime = AudioManager.AudioTime,
                Value = 100f
            },
            new DesignKeyframe()
            {
                Transformation = DesignableTransformationType.Height,
                AudioTime = AudioManager.AudioTime,
                Value = 100f
            },
        ];
        private void HideScenery()
        {
            SceneryElement.SetVisual(false);
        }

        private void SelectDrawable(DesignableDrawable obj)
        {
            OnSelect?.Invoke(obj);
        }

        /// <summary>
        /// Clears the drawable selection, reports the scenery pick, deselects every element in both
        /// folders and highlights the scenery entry.
        /// </summary>
        private void SelectScenery()
        {
            OnSelect?.Invoke(null);
            OnScenerySelect?.Invoke();
            FlowingContent.OfType<DesignHierarchyFolder>().ToList().ForEach(folder => folder.SelectElement(null, false));
            SceneryElement.SetVisual(true);
        }

        protected override void Update()
        {
            base.Update();
            // Keeps the scroll area under the 40-unit header. For example, a DrawHeight of 500
            // gives a section height of 460.
            Section.Height = DrawHeight - 40;
        }
    }
}
