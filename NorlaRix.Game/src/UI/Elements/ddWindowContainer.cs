/*
 * Builds a collapsible panel whose height animates between zero and OriginHeight, with a strip of
 * two shaded triangles hanging below its bottom edge. Content added through Add, Children or
 * AddInternal goes into InternalContainer, inside the masked MainContainer, while the panel's own
 * parts are attached with base.AddInternal. Show, Hide and the instant variants need load to have
 * run first, as the triangles are created there.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Transforms;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements
{
    public class ddWindowContainer : Container
    {
        public readonly Container InternalContainer;
        public float OriginHeight { get; set; }

        /// <summary>
        /// Hides the base member so reads and assignments touch only the panel's content, not its
        /// frame.
        /// </summary>
        protected new IReadOnlyList<Drawable> InternalChildren
        {
            get => InternalContainer.Children;
            set => InternalContainer.Children = value;
        }


        public new IReadOnlyList<Drawable> Children
        {
            get => InternalContainer.Children;
            set => InternalContainer.Children = value;
        }

        /// <summary>
        /// Read when load builds the accent line and triangles, so a later change does not recolour
        /// them.
        /// </summary>
        public Colour4 UIColor = GameColors.Secondary;


        protected QuadrilaterSprite LeftTriangle;
        protected QuadrilaterSprite RightTriangle;

        protected Container TriangleContainer;
        protected Container MainContainer;

        public float TriangleHeight;

        public ddWindowContainer()
        {
            MainContainer = new Container() { RelativeSizeAxes = Axes.Both, Masking = true };
            InternalContainer = new Container() { RelativeSizeAxes = Axes.Both, Depth = 0 };

            // base.AddInternal skips this class's override, which would place these parts inside
            // InternalContainer.
            base.AddInternal(MainContainer);
            MainContainer.Add(InternalContainer);
            base.AddInternal(new TaskBar.BlockingBox
            {
                Colour = GameColors.Background,
                RelativeSizeAxes = Axes.Both,
                Depth = 1
            });
        }

        [BackgroundDependencyLoader]
        private void load()
        {
            // Defaults come from the laid-out size: DrawHeight 500 gives OriginHeight 150 and,
            // below, TriangleHeight 45.
            if(OriginHeight == 0f)
                OriginHeight = DrawHeight * 0.3f;

            if(TriangleHeight == 0f)
                TriangleHeight = OriginHeight * 0.3f;
            // A BottomCentre anchor with a TopCentre origin puts the strip's top on the panel's
            // bottom edge, outside MainContainer's masking. Its own masking clips triangles slid
            // upward by Hide.
            TriangleContainer = new Container
            {
                Name = "TriangleContainer",
                Height = TriangleHeight,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.TopCentre,
                RelativeSizeAxes = Axes.X,
                Depth = 1.1f,
                Masking = true,
            };

            base.AddInternal(TriangleContainer);

            base.AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 3,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Colour = UIColor
            });

            // The fourth point repeats the third, leaving three distinct corners at top-left,
            // top-right and bottom-left: a triangle over 70% of the strip's width, darkened by
            // 0.2.
            TriangleContainer.Add(LeftTriangle = new QuadrilaterSprite(new osu.Framework.Graphics.Primitives.Quad(
                new Vector2(0, 0),
                new Vector2(1, 0),
                new Vector2(0, 1),
                new Vector2(0, 1)
            ))
            {
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                Width = 0.7f,
                RelativeSizeAxes = Axes.Both,
                Height = 1f,
                Colour = UIColor.Darken(0.2f),
                Depth = 0,

            });

             // Its corners are top-left, bottom-right and top-right, over the right half of the
             // strip, darkened by 0.4.
             TriangleContainer.Add(RightTriangle = new QuadrilaterSprite(new osu.Framework.Graphics.Primitives.Quad(
            new Vector2(0, 0),
            new Vector2(1, 1),
            new Vector2(1, 0),
            new Vector2(1, 0)
             ))
            {
                Anchor = Anchor.BottomRight,
                Origin = Anchor.BottomRight,
                Width = 0.5f,
                RelativeSizeAxes = Axes.Both,
                Height = 1,
                Colour = UIColor.Darken(0.4f),
                Depth = 1,
            });
        }

        public override void Show()
        {
            this.FadeIn(300, Easing.None);
            this.ResizeHeightTo(OriginHeight, 400, Easing.Out);
            LeftTriangle.ScaleTo(Vector2.One, 100, Easing.None)
                        .Then().MoveToY(0, 700f, Easing.Out);


            RightTriangle.MoveToY(0, 600, Easing.Out);
        }

        public override void Hide()
        {
            this.FadeOut(300, Easing.None);
            this.ResizeHeightTo(0, 300, Easing.Out);
            // Moves the triangles up by 200 and 250 units; with TriangleHeight 45, both end fully
            // outside the masked strip.
            LeftTriangle.MoveToY(-200, 400, Easing.Out);
            RightTriangle.MoveToY(-250, 400, Easing.Out);
        }

        /// <summary>
        /// Reaches the positions, height and fade of Show and Hide with zero durations, for placing
        /// the panel without animation.
        /// </summary>
        public void InstantShow()
        {
            this.FadeIn(0, Easing.None);
            this.ResizeHeightTo(OriginHeight, 0, Easing.None);
            LeftTriangle.MoveToY(0, 0, Easing.None);
            RightTriangle.MoveToY(0, 0, Easing.None);
        }

        public void InstantHide()
        {
            this.FadeOut(0, Easing.None);
            this.ResizeHeightTo(0, 0, Easing.None);
            LeftTriangle.MoveToY(-200, 0, Easing.None);
            RightTriangle.MoveToY(-250, 0, Easing.None);
        }

        public override void Add(Drawable drawable)
        {
            InternalContainer.Add(drawable);
        }

        public override bool Remove(Drawable drawable, bool dispose = true)
        {
            return InternalContainer.Remove(drawable, dispose);
        }

        public void RemoveAll(Predicate<Drawable> predicate, bool dispose = true)
        {
            InternalContainer.RemoveAll(predicate, dispose);
        }

        /// <summary>
        /// Redirecting AddInternal as well means parts added this way by subclasses also land in
        /// the masked content area.
        /// </summary>
        protected override void AddInternal(Drawable drawable)
        {
            InternalContainer.Add(drawable);
        }

    }
}
