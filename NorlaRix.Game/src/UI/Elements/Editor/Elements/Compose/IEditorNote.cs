/*
 * Declares what the compose editor needs from a placed note. This covers the HitObject it shows
 * and drag start, move and end events that pass the note and a Vector2. It also covers a selection
 * request, a request for all notes to reload, and calls to reload, change selection, apply a state
 * and expire.
 */
using System;
using NorlaRix.Common.Collections;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Notifications;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Containers;
using NorlaRix.Game.UI.Elements.Editor.Elements.Pages;
using NorlaRix.Game.UI.Elements.Editor.Elements.Timelines;
using osu.Framework.Allocation;
using osu.Framework.Containers;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Textures;
using osuTK;
using osu.Framework.Graphics.Sprites;
using osuTK.Graphics;
using osu.Framework.Graphics.Colour;
using NorlaRix.Game.UI.Elements.Editor.Elements.Entities;
using osu.Framework.Extensions.Color4Extensions;

namespace NorlaRix.Game.UI.Elements.Editor.Elements.Compose;

public interface IEditorNote
{
    event Action<IEditorNote,Vector2> StartNoteDragging;
    event Action<IEditorNote,Vector2> NoteDragging;
    event Action<IEditorNote,Vector2> EndDragging;
    event Action TriggerGlobalReload;
    HitObject HitObject { get; }
    void Reload();
    void ReloadHitSounds();
    void Select();
    void Deselect();
    /// <summary>
    /// Passes the note itself, so one listener wired to many notes can tell which note asked.
    /// </summary>
    event Action<IEditorNote> TriggerSelect;
    void ApplyState(NoteStateApply state);
    void Expire(bool calculateLifetimeStart = false);
}
