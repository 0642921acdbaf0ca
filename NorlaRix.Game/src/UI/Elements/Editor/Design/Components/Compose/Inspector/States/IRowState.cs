/*
 * Inspector row state that raises a change event and can invalidate its keyframes.
 */
using System;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector.States;

public interface IRowState
{
    event Action OnChangeTriggered;

    void InvalidateKeyframes();
}
