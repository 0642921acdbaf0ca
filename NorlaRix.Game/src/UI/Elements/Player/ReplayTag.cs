/*
 * Draws a slanted name tag for a replay. It shows a diamond-masked user avatar and a diagonal
 * accent bar. The player name, beatmap title, difficulty, creator and artist sit on staggered
 * lines over a sheared, tinted backdrop. Everything is built once in Load from the Score given to
 * the constructor, and the width sizes itself to the content.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Player;

public partial class ReplayTag : Container
{
  public Score Score { get; }

  public ReplayTag(Score score)
  {
    Score = score;
  }

  [BackgroundDependencyLoader]
  private void Load(TextureStore textures)
  {
    // Without a score the tag stays empty.
    if (Score is null) return;
    AutoSizeAxes = Axes.X;
    Height = 130;

    var avatar = new Sprite
    {
      Size = new Vector2(Height),
      Anchor = Anchor.Centre,
      Rotation = 45,
    };

    // The 184 px square is turned -45° and masks the avatar, which is turned back by +45° so the
    // image stays upright inside a diamond.
    AddInternal(new Container
    {
      Size = new Vector2(184),
      Masking = true,
      Origin = Anchor.BottomLeft,
      Y = Height,
      Rotation = -45,
      Child = avatar
    });

    // The avatar texture loads asynchronously with a default fallback, and the task's result is
    // handed to Schedule so it runs on the drawable's update thread.
    avatar.LoadAsyncSprite(textures, ApiUris.UserAvatar(Score.UserID),
      AssetsConstants.DefaultAvatar, 100, new CancellationToken(), 1000).ContinueWith(s => Schedule(s.Result));

    AddInternal(new Box
    {
      Width = 300,
      Height = 10,
      Rotation = -45,
      Origin = Anchor.CentreLeft,
      Y = 130 + 5,
      Colour = GameColors.Secondary,
      X = -5
    });

    // X shrinks as Y grows (125, 80, 40) so the lines follow the 45° slant, and the growing right
    // margins widen the auto-sized tag past each line's end.
    AddInternal(new SpriteText
    {
      Text = Score.Username,
      Font = new("Varela", 50, "Bold"),
      Y = 15,
      X = 125,
      Margin = new MarginPadding { Right = 30 }
    });
    AddInternal(new SpriteText
    {
      Text =
        $"{Score.Beatmap.Title} [{Score.Beatmap.DifficultyName}] // {Score.Beatmap.Creator}",
      Font = new("Varela", 30),
      Colour = GameColors.Secondary,
      Y = 60,
      X = 80,
      Margin = new MarginPadding { Right = 130 }
    });

    AddInternal(new SpriteText
    {
      Text = Score.Beatmap.Artist,
      Font = new("Varela", 30),
      Colour = GameColors.SecondarySubtle,
      Y = 95,
      X = 40,
      Margin = new MarginPadding { Right = 180 }
    });
    // Depth 1 puts this behind the other children, and a shear of 1 slants its edges at 45° to
    // match the avatar and the bar.
    AddInternal(new Container
    {
      Depth = 1,
      Colour = GameColors.Secondary,
      RelativeSizeAxes = Axes.Both,
      Shear = new Vector2(1, 0),
      Children = new Drawable[]
      {
        new Box
        {
          RelativeSizeAxes = Axes.X,
          Height = 10
        },
        new Box
        {
          RelativeSizeAxes = Axes.Both,
          Alpha = 0.3f,
          Colour = ColourInfo.GradientVertical(Colour4.White, Colour4.Transparent)
        }
      }
    });
  }
}
