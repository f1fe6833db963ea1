/*
 * Keeps an in-memory log of game messages, newest first, and raises OnPrintMessage for each new
 * one. All static Print overloads go through Print(GameLogMessage), so every entry, plain or
 * localized, is capped and announced the same way, and each overload can also flash the text in
 * the global tooltip.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using Logs.Internal;

public class GamePanelLog : Singleton<GamePanelLog>
{
    private LinkedList<GameLogMessage> allMessages = new LinkedList<GameLogMessage>();

    public event Action<GameLogMessage> OnPrintMessage;

    private void DoPrint(GameLogMessage message)
    {
        allMessages.AddFirst(message);
        // Only one entry is dropped per add: with a cap of 50, the 51st message pushes out the
        // oldest.
        if (allMessages.Count > B.gameSettings.gameLogSettings.MaxLogMessagesCount)
        {
            allMessages.RemoveLast();
        }
        if (OnPrintMessage != null)
        {
            OnPrintMessage(message);
        }
    }

    public static void Print(GameLogMessage message, bool showGlobalTooltip = false)
    {
        Instance.DoPrint(message);

        if (showGlobalTooltip)
        {
            GlobalTextTooltip.Show(message.Text);
        }
    }

    public static void Print(string text, bool showGlobalTooltip = false, Action callback = null)
    {
        // This call leaves the tooltip flag at false, so the tooltip is shown only once, by the
        // check below.
        Print(new GameLogMessage(text, callback));
        if (showGlobalTooltip)
        {
            GlobalTextTooltip.Show(text);
        }
    }

    public static void PrintLocalized(string key, bool showGlobalTooltip = false, Action callback = null)
    {
        Print(new GameLogMessage(LC.T(key), callback));
        if (showGlobalTooltip)
        {
            GlobalTextTooltip.Show(LC.T(key));
        }
    }
}
