/*
 * Builds a tooltip panel with a bold title and an optional dimmer description stacked vertically
 * over a half-transparent black box, and the whole control sizes itself to its text.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Overlays;

public class BasicTooltip : Container
{
  public LocalisableString Text { get; set; }
  public LocalisableString Description { get; set; }

  /// <summary>
  /// Text and Description are read only once, in Load, so they must be set before the tooltip
  /// loads; later changes are not shown.
  /// </summary>
  public BasicTooltip(LocalisableString text)
  {
    Text = text;
  }

  [BackgroundDependencyLoader]
  private void Load()
  {
    AutoSizeAxes = Axes.Both;

    FillFlowContainer mainCont = new()
    {
      Direction = FillDirection.Vertical,
      Spacing = new Vector2(0, 2.5f),
      Padding = new MarginPadding(10),
      AutoSizeAxes = Axes.Both
    };

    TextFlowContainer textFlowContainer = new(t => t.Font = new("Varela", 30, "Bold"))
    {
      Text = Text,
      AutoSizeAxes = Axes.Both,
      MaximumSize = new Vector2(700, 1000),
      Depth = -1
    };

    // Added before the text container so it sits beneath it, and its relative size fills the
    // auto-sized panel, padding included.
    AddInternal(new Box
    {
      RelativeSizeAxes = Axes.Both,
      Colour = Colour4.Black,
      Alpha = 0.5f,
    });

    mainCont.Add(textFlowContainer);
    AddInternal(mainCont);

    // An empty description adds no second line, so the panel holds just the title.
    if (string.IsNullOrEmpty(Description.ToString())) return;

    var descriptionFlowContainer = new TextFlowContainer(t => t.Font = new("Varela", 30))
    {
      AutoSizeAxes = Axes.Both,
      MaximumSize = new Vector2(700, 1000),
      Depth = -1,
      Colour = Colour4.White.Darken(0.3f),
    };

    descriptionFlowContainer.AddText(Description);

    mainCont.Add(descriptionFlowContainer);
  }
}
