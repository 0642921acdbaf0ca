/*
 * A gameplay note with an input binding, a direction, a position, an integer offset and length,
 * and the music clock it follows. It can be hit, missed, rolled back or silently skipped, and
 * marked as double or jump.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Game.Enums.Settings;
using osu.Framework.Timing;

namespace NorlaRix.Game.UI.Elements.Gameplay;

public interface INote
{
	InputSettings Handling { get; set; }
	NoteDirection Direction { get; set; }
	NotePosition NotePosition { get; set; }

	int Offset { get; set; }
	int Length { get; set; }

	IClock MusicClock { get; set; }

	void Hit();
	void Miss();
	void Rollback();

	void SilentSkip();
	void SetDouble();
	void SetJump();
}
