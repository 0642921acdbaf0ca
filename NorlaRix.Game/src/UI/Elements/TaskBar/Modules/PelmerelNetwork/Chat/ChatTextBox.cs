/*
 * Drives a smart selection menu from a chat text box. Each text edit or caret move rescans the
 * text before the caret for a word that starts with a trigger character and passes that word to
 * the menu's search. While the menu is selecting, navigation keys go to the menu instead of the
 * text box. When the menu raises its selection event, the typed word is replaced with the chosen
 * text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Allocation;
using osu.Framework.Input.Events;
using osuTK.Input;
using NorlaRix.Game.Enums.Online.Chat;
using osu.Framework.Input;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;

public partial class ChatTextBox : NorlaRixTextBox
{
    /// <summary>
    /// Maps each trigger character to the selector type passed to the menu when a word begins with
    /// it.
    /// </summary>
    public Dictionary<char, MessageIntegrationSmartSelectorType> SmartSelectorActivationsCharacters { get; } = new()
    {
        { ':', MessageIntegrationSmartSelectorType.Emotable },
        { '@', MessageIntegrationSmartSelectorType.Ping },
    };

    /// <summary>
    /// Must be assigned before loading, because Load subscribes to it and the key and focus
    /// handlers use it without a null check.
    /// </summary>
    public SmartSelectionMenu SmartSelectionMenu { get; set; }

    /// <summary>
    /// Reads the base TextBox's private selection bounds through reflection. When both bounds are
    /// equal, the caret has no selection.
    /// </summary>
    private int SelectionStart => (int) typeof(osu.Framework.Graphics.UserInterface.TextBox)
        .GetField("selectionStart", BindingFlags.NonPublic | BindingFlags.Instance)
        ?.GetValue(this);

    private int SelectionEnd => (int) typeof(osu.Framework.Graphics.UserInterface.TextBox)
        .GetField("selectionEnd", BindingFlags.NonPublic | BindingFlags.Instance)
        ?.GetValue(this);

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        // Keys only go to the menu while it is selecting; otherwise normal text editing applies.
        if (!SmartSelectionMenu.IsSmartSelecting) return base.OnKeyDown(e);

        switch (e.Key)
        {
            case Key.Escape:
                SmartSelectionMenu.IsSmartSelecting = false;
                return true;

            case Key.Enter:
                SmartSelectionMenu.Commit();
                return true;

            case Key.Up:
                SmartSelectionMenu.Index--;
                return true;

            case Key.Down:
            case Key.Tab:
                SmartSelectionMenu.Index++;
                return true;

            case Key.PageUp:
            case Key.Home:
                SmartSelectionMenu.Index = 0;
                return true;

            case Key.PageDown:
            case Key.End:
                // Setting the index to -1 here is left to the menu's own Index handling.
                SmartSelectionMenu.Index = -1;
                return true;

            default:
                return base.OnKeyDown(e);
        }
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        SmartSelectionMenu.SelectionEvent += SmartSelectionReplace;
    }

    protected override void OnUserTextAdded(string added)
    {
        PerformSmartSelectionDetection();
        base.OnUserTextAdded(added);
    }

    protected override void OnUserTextRemoved(string removed)
    {
        PerformSmartSelectionDetection();
        base.OnUserTextRemoved(removed);
    }

    protected override void OnCaretMoved(bool selecting)
    {
        PerformSmartSelectionDetection();
        base.OnCaretMoved(selecting);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        SmartSelectionMenu.IsSmartSelecting = false;
        base.OnFocusLost(e);
    }

    /// <summary>
    /// Removes the from.Length characters just before the caret, then inserts the replacement and a
    /// space. For example, "hi :sm" with the caret at 6 and from ":sm" gives "hi " + to + " ".
    /// </summary>
    private void SmartSelectionReplace(string from, string to)
    {
        var textBefore = Text[..SelectionStart];
        var textEnd = Text[SelectionStart..];

        Text = textBefore[..^from.Length] + to + " " + textEnd;
    }

    private void PerformSmartSelectionDetection()
    {
        // A non-empty selection closes the menu and skips the search.
        if (SelectionStart != SelectionEnd)
        {
            SmartSelectionMenu.IsSmartSelecting = false;
            return;
        }

        var currentSearch = string.Empty;
        var currentEmotableType = MessageIntegrationSmartSelectorType.Emotable;

        // Only text left of the caret counts, so editing mid-message searches the word under the
        // caret.
        for (var i = 0; i < SelectionStart; i++)
        {
            char currentCharacter = Text[i];

            switch (currentCharacter)
            {
                // A space closes the menu and ends the current word, so only the last word before
                // the caret can be searched.
                case ' ':
                    SmartSelectionMenu.IsSmartSelecting = false;
                    currentSearch = string.Empty;
                    continue;

                default:
                {
                    // For "hey @bo", the space clears the search, '@' starts it as Ping, and 'b'
                    // and 'o' are appended, giving "@bo".
                    if (!string.IsNullOrEmpty(currentSearch))
                        currentSearch += currentCharacter;
                    else
                    {
                        if (SmartSelectorActivationsCharacters.TryGetValue(currentCharacter, out currentEmotableType))
                            currentSearch += currentCharacter;
                    }

                    break;
                }
            }
        }

        // Runs even when the search is empty, so the menu always gets the latest state.
        SmartSelectionMenu.Search(currentEmotableType, currentSearch);
    }
}
