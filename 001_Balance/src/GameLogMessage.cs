/*
 * Immutable log entry: its text and an optional action run on click.
 */
using System;

public class GameLogMessage
{
    public GameLogMessage(string text, Action callback = null)
    {
        Text = text;
        Callback = callback;
    }

    public string Text { get; private set; }
    public Action Callback { get; private set; }
}
