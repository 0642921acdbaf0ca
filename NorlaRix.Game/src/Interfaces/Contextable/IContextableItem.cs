/*
 * A context menu entry, itself an osu container, with localisable text, an enabled flag and a
 * parameterless click event.
 */
using osu.Framework.Graphics.Containers;
using System;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Interfaces.Contextable;

public interface IContextableItem : IContainer
{
	LocalisableString Text { get; set; }
	bool Enabled { get; set; }

	event Action OnClickEvent;
}
