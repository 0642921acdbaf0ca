using System;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection;

/// <summary>
/// One set in the song carousel: its thumbnail in a rounded frame, outlined while it is the
/// selected set. SongsArea places and scales it.
/// </summary>
public partial class SongButton : Container
{
    private readonly string _thumbnail;
    private readonly Action _action;

    private Sprite _sprite = null!;

    [Resolved]
    private TextureStore Textures { get; set; } = null!;

    /// <summary>
    /// The set this button stands for.
    /// </summary>
    public BeatmapSet Attach { get; init; } = null!;

    /// <summary>
    /// Index of the set in the carousel list.
    /// </summary>
    public int OriginPos { get; init; }

    /// <summary>
    /// When true the button starts covered, and SongsArea fades the cover out as the intro.
    /// </summary>
    public bool IntroAnim { get; init; }

    /// <summary>
    /// Cover drawn over the thumbnail.
    /// </summary>
    public Box Mask { get; private set; } = null!;

    public SongButton(string thumbnail, Action action)
    {
        _thumbnail = thumbnail;
        _action = action;

        Size = new Vector2(140);
        Masking = true;
        CornerRadius = 15;
        BorderColour = GameColors.Secondary;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Children =
        [
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1
            },
            _sprite = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                FillMode = FillMode.Fill,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Alpha = 0
            },
            Mask = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Alpha = IntroAnim ? 1 : 0,
                Depth = -1
            }
        ];

        Task.Run(async () =>
        {
            var texture = (_thumbnail == null ? null : await Textures.GetAsync(_thumbnail)) ?? await Textures.GetAsync("Default.png");

            Schedule(() =>
            {
                _sprite.Texture = texture;
                _sprite.FadeIn(200);
            });
        });
    }

    /// <summary>
    /// Outlines the button when it is the selected one, over the given time in milliseconds.
    /// </summary>
    public void SetSelectedIndex(int selectedIndex, int duration)
    {
        this.TransformTo(nameof(BorderThickness), OriginPos == selectedIndex ? 6f : 0f, duration, Easing.OutQuint);
    }

    protected override bool OnClick(ClickEvent e)
    {
        _action();
        return true;
    }
}
