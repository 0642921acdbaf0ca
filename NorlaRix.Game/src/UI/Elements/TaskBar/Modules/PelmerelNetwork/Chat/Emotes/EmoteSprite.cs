/*
 * A text sprite that shows one chat emote glyph and, while hover handling is on, offers a tooltip
 * built from the emote's name and the entry of its registered source.
 */
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;

public partial class EmoteSprite(Emote emote) : SpriteText, IHasTooltip
{
    [Resolved]
    private MessageIntegrationsEngine Engine { get; set; } = null!;

    /// <summary>
    /// Setting HandleHover to false stops positional input, which also stops the tooltip from
    /// appearing.
    /// </summary>
    public override bool HandlePositionalInput => HandleHover;

    public Emote Emote { get; } = emote;
    public bool HandleHover { get; set; } = true;

    public LocalisableString? TooltipText => Emote.Name.KebabToPascalCase().SplitCamelCase();
    /// <summary>
    /// The emote's source must be a key in Engine.EmoteSources, or the dictionary lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public LocalisableString? TooltipDesc => PelmerelNetworkStrings.EmoteTooltipDesc(Engine.EmoteSources[Emote.Source]);

    public Drawable? CustomTooltip => null;
}
