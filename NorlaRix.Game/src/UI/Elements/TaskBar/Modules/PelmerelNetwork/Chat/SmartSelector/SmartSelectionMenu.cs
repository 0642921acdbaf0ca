/*
 * Drop-down list of suggestions for a chat query. Search asks the resolved engine for candidates
 * of a given type, orders them by edit-distance score against the query, and builds one clickable
 * row per result. Items (the drawn rows) and Selection (the entries) are filled in step, so one
 * position names the same suggestion in both. Index slides a translucent highlight over the chosen
 * row, wrapping at either end, and Commit raises SelectionEvent with the typed text and the chosen
 * entry's value. Setting IsSmartSelecting shows the menu, or hides it and discards every row,
 * which each new search does first.
 */
namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;

using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;

public partial class SmartSelectionMenu : Container
{
    /// <summary>
    /// Supplied by dependency injection before Load runs; the only source of candidate entries for
    /// Search.
    /// </summary>
    [Resolved]
    private MessageIntegrationsEngine Engine { get; set; } = null!;

    /// <summary>
    /// Full query as typed, first character included; handed back unchanged as the first argument
    /// of SelectionEvent.
    /// </summary>
    public string SearchText { get; set; } = string.Empty;
    /// <summary>
    /// Upper bound on rows per search; with the default, results past the ten best-scored are
    /// dropped.
    /// </summary>
    public int MaxResults { get; set; } = 10;

    public List<FlexContainer> Items { get; set; } = [];
    /// <summary>
    /// Parallel to Items: the entry at position i is the one drawn by Items[i], so Index addresses
    /// both lists.
    /// </summary>
    public List<SmartSelection> Selection { get; set; } = [];


    private bool _isSelecting = false;
    private FillFlowContainer ContentFlow { get; set; } = null!;

    /// <summary>
    /// Raised by Commit with the typed text and the chosen entry's Value, before the menu closes.
    /// </summary>
    public event Action<string, string>? SelectionEvent;

    public bool IsSmartSelecting
    {
        get => _isSelecting;
        // True only reveals the existing rows; false also expires and forgets every row, so hidden
        // rows cannot be shown again without a new Search.
        set
        {
            _isSelecting = value;

            if (value)
            {
                Show();
            }
            else
            {
                CloseMenu();
            }
        }
    }

    private int _index = 0;

    public int Index
    {
        get => _index;
        // Wraps rather than clamps: with three rows, -1 becomes 2 and 3 becomes 0. Expects at
        // least one row, because the highlight is then positioned from Items at the new index.
        set
        {
            if (value < 0)
            {
                _index = Items.Count - 1;
            }
            else if (value >= Items.Count)
            {
                _index = 0;
            }
            else
            {
                _index = value;
            }

            SetSelectorBox(_index);
        }
    }

    public Container Selector { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load()
    {
        AutoSizeAxes = Axes.Y;
        // Starts invisible; the menu appears only when IsSmartSelecting is set to true.
        Alpha = 0;
        Masking = true;
        CornerRadius = 5;
        EdgeEffect = new()
        {
            Type = osu.Framework.Graphics.Effects.EdgeEffectType.Shadow,
            Radius = 5,
            Colour = Colour4.Black.Opacity(0.5f)
        };

        ContentFlow = new FillFlowContainer
        {
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Direction = FillDirection.Vertical,
            Spacing = new Vector2(5),
            Margin = new() { Vertical = 5 },
        };

        // Depth 2 keeps the background behind the highlight (depth 1) and the rows, which use the
        // default depth 0.
        AddInternal(new BlockingBox()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 2,
        });

        AddInternal(new FillFlowContainer
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Padding = new MarginPadding { Vertical = 5 },
            Direction = FillDirection.Vertical,
            Spacing = new Vector2(5),
            Children =
            [
                ContentFlow
            ]
        });

        // Highlight bar kept outside the flow so it can slide freely; it stays one unit tall until
        // SetSelectorBox sizes it to a row.
        AddInternal(
            Selector = new BlockingBox()
            {
                RelativeSizeAxes = Axes.X,
                Height = 1,
                Masking = true,
                CornerRadius = 5,
                Alpha = 0.2f,
                EdgeEffect = new()
                {
                    Type = osu.Framework.Graphics.Effects.EdgeEffectType.Shadow,
                    Radius = 5,
                    Colour = Colour4.Black.Opacity(0.5f)
                },
                Depth = 1,
            }
        );
    }

    public void Search(MessageIntegrationSmartSelectorType type, string query)
    {
        // Clears earlier rows first, so a query that is too short also leaves the menu closed and
        // empty.
        IsSmartSelecting = false;
        // At least four characters are needed, so at least three remain after the first is
        // dropped, e.g. "xabc" is searched as "abc".
        if (query.Length < 4)
            return;

        SearchText = query;
        query = query[1..];

        // Ordered by the score from StringUtils.LevenshteinDistance, smallest first; OrderBy is
        // stable, so equal scores keep the engine's order before Take cuts to MaxResults.
        var result = Engine.GetSmartSelection(type, query)
            .OrderBy(s => StringUtils.LevenshteinDistance(s.SearchableValue, query))
            .Take(MaxResults);

        int index = 0;
        foreach (var entry in result)
        {
            // Row is inset 10 units on each side: X = 10 with width DrawWidth - 20, e.g. a
            // 300-wide menu gives rows spanning x 10 to 290.
            var flex = new FlexContainer
            {
                Width = DrawWidth - 20,
                X = 10,
                Height = 40,
            };

            entry.Icon.Anchor = Anchor.CentreLeft;
            entry.Icon.Origin = Anchor.CentreLeft;

            var innerFlex = new FillFlowContainer
            {
                Direction = FillDirection.Horizontal,
                AutoSizeAxes = Axes.X,
                Height = 30,
                X = 5,
                Spacing = new Vector2(5, 0),
                Children =
                [
                    entry.Icon,
                    new SpriteText
                    {
                        Text = entry.DisplayName,
                        Font = new FontUsage("Varela", 30),
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                    },
            ]
            };

            // The label pill is added only when the label's text is non-empty; otherwise the
            // source text follows the name directly.
            if (!string.IsNullOrEmpty(entry.Label.ToString()))
            {
                innerFlex.Add(new Container
                {
                    AutoSizeAxes = Axes.Both,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Masking = true,
                    CornerRadius = 5,
                    Children =
                    [
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            Colour = GameColors.Tertiary.Opacity(0.2f),
                            Depth = 1,
                        },
                        new SpriteText
                        {
                            Text = entry.Label,
                            Font = new FontUsage("Varela", 20),
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.CentreLeft,
                            Margin = new() { Vertical = 2, Horizontal = 5},
                        },
                    ]
                });
            }

            innerFlex.Add(new SpriteText
            {
                Text = entry.Source,
                Font = new FontUsage("Varela", 20),
                Colour = Colour4.Gray,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
            });

            flex.Add(innerFlex);

            flex.Add(new SpriteText
            {
                Text = entry.FullSourceName,
                Anchor = Anchor.BottomRight,
                Origin = Anchor.BottomRight,
                X = -5,
                Y = -5,
                Font = new FontUsage("Varela", 20),
                Colour = Colour4.Gray
            });

            // Hover overlay, invisible until hovered; depth 1 keeps it behind the row's text.
            var bg = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Alpha = 0,
                Depth = 1,
            };
            flex.Add(bg);

            // Copies the loop counter so each click handler keeps its own row position; capturing
            // index itself would give every handler the final count.
            int itemIndex = index;
            flex.OnHoverEvent += (_) => bg.FadeTo(0.2f, 100);
            flex.OnHoverLostEvent += (_) => bg.FadeOut(100);
            flex.OnClickEvent += (_) =>
            {
                Index = itemIndex;
                Commit();
            };


            // Items, ContentFlow and Selection are appended together, keeping positions aligned.
            Items.Add(flex);
            ContentFlow.Add(flex);
            Selection.Add(entry);
            index++;
        }

        // With no results the menu stays hidden and Index is never set, so SetSelectorBox never
        // looks up a row in an empty list.
        if (Items.Count == 0)
            return;

        IsSmartSelecting = true;
        // Set after Show so the highlight lands on the best-scored row.
        Index = 0;
    }

    public void Commit()
    {
        // Fires before closing because closing clears Selection; reversing the order would index
        // an empty list.
        SelectionEvent?.Invoke(SearchText, Selection[Index].Value);
        IsSmartSelecting = false;
    }

    private void CloseMenu()
    {
        Hide();
        // Expire removes each row from ContentFlow; clearing both lists keeps them aligned for the
        // next search.
        Items.ForEach(i => i.Expire());
        Items.Clear();
        Selection.Clear();
    }

    private void SetSelectorBox(int index)
    {
        // Uses the row's Y within ContentFlow and its drawn height, animating the move and the
        // resize over 100 ms each.
        Selector.MoveToY(Items[index].Y, 100);
        Selector.ResizeHeightTo(Items[index].DrawHeight, 100);
    }
}
