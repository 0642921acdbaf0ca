/*
 * Draws a score rank at a requested height. A LOVE rank shows a square icon texture. Any other
 * rank shows its letter in the rank's colour, followed by a "+" when the rank is a full combo. The
 * container auto-sizes to whichever child it holds.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Colour;
using NorlaRix.Game.Utils;
using osu.Framework.Graphics.Textures;
using NorlaRix.Common.Scores;
using NorlaRix.Common.Enums;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.Ranking
{
    public partial class RankLetter : Container
    {
        public ScoreRank Rank { get; }
        public float TargetHeight { get; }
        
        public RankLetter(ScoreRank rank, float targetHeight)
        {
            Rank = rank;
            // Auto-sizing makes the element take the size of the sprite or text built in Load.
            AutoSizeAxes = Axes.Both;
            TargetHeight = targetHeight;
        }

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            if (Rank.RankLetterType == ScoreRankLetter.LOVE)
            {
                // Square sprite TargetHeight on each side; the return skips the text path
                // entirely.
                AddInternal(new Sprite { Texture = textures.Get("icon.png"), Size = new Vector2(TargetHeight) });
                return;
            }

            // The lambda sets the font and shadow used by parts added to the flow. The negative
            // spacings pull glyphs and parts together. At TargetHeight 100, characters overlap by
            // 35 and parts by 25, which tucks the "+" against the letter.
            AddInternal(new TextFlowContainer(s =>
                        {
                            s.Font = new FontUsage("Varela", TargetHeight);
                            s.Spacing = new Vector2(-TargetHeight / 2 * 0.7f, 0);
                            s.Shadow = true;
                            s.ShadowColour = (Color4)Colour4.Black.Opacity(0.5f);
                            s.ShadowOffset = new Vector2(0.02f);
                        })
                        { AutoSizeAxes = Axes.Both, Anchor = Anchor.Centre, Origin = Anchor.Centre, Spacing = new Vector2(-TargetHeight / 2 * 0.5f, 0)}
                        .With(d =>
                        {
                            // The letter text is the enum member's name, coloured by the rank.
                            d.AddText(new SpriteText() {
                                Text = Rank.RankLetterType.ToString(),
                                Colour = Rank.GetAssociatedColour()
                            });
                            if (Rank.FullCombo)
                                d.AddText("+");
                        })
            );
        }
    }
}
