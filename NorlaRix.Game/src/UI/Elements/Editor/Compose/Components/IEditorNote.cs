/*
 * A note in the compose editor. The drag start, drag and drag end events pass the note and a
 * Vector2. The note can be selected and deselected, raises its own select and global reload
 * events, and can reload its display and hit sounds. Expire has an optional flag that defaults to
 * false.
 */
using System;
using NorlaRix.Common.Beatmaps.Migrations._1;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public interface IEditorNote
{
	event Action<IEditorNote, Vector2> StartNoteDragging;
	event Action<IEditorNote, Vector2> NoteDragging;
	event Action<IEditorNote, Vector2> EndDragging;
	event Action TriggerGlobalReload;

	HitObject HitObject { get; }

	void Reload();
	void ReloadHitSounds();
	void Select();
	void Deselect();
	event Action<IEditorNote> TriggerSelect;
	void ApplyState(NoteStateApply state);
	void Expire(bool calculateLifetimeStart = false);
}
