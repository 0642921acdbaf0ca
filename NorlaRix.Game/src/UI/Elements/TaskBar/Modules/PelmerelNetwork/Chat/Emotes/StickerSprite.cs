/*
 * A fixed 100 by 100 image sprite for a sticker. It always takes positional input, so hovering it
 * shows a tooltip with the sticker's name and its registered pack.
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

public partial class StickerSprite : Sprite, IHasTooltip
{
    [Resolved]
    private MessageIntegrationsEngine Engine { get; set; } = null!;

    public override bool HandlePositionalInput => true;

    public Emote Emote { get; }

    public StickerSprite(Emote emote)
    {
        Emote = emote;
        Width = 100;
        Height = 100;
    }

    public LocalisableString? TooltipText => Emote.Name.KebabToPascalCase().SplitCamelCase();
    /// <summary>
    /// The sticker's source must be a key in Engine.StickerSources, or the dictionary lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public LocalisableString? TooltipDesc => PelmerelNetworkStrings.EmoteTooltipDesc(Engine.StickerSources[Emote.Source]);

    public Drawable? CustomTooltip => null;
}
