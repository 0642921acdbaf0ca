/*
 * A smart selector provider with a display name, a selector type, and a Search method that maps a
 * query string to selections.
 */
using System.Collections.Generic;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Models.Online.Chat;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;

public interface ISmartSelectorElement
{
	string DisplayName { get; }

	MessageIntegrationSmartSelectorType Type { get; }

	IEnumerable<SmartSelection> Search(string query);
}
