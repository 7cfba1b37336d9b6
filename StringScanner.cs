/*
 * Moves a cursor through a string without copying it: Peek and PeekAt read ahead without moving,
 * while Advance, the Seek methods and the Skip methods move the position, clamped at the text
 * length. A null source is stored as an empty string. Slice and Rest use absolute indices and
 * ignore the position.
 */
using System;
public class StringScanner {
    string text;
    int position;

    public static char OutOfRangeChar = '\0';

    public StringScanner ()
    {
        Reset(null);
    }

    public StringScanner (string source)
    {
        Reset(source);
    }

    public string Text => text;
    public int get_Position() => position;
    public int get_Remaining() => text.Length - position;

    public void Reset()
    {
        position = 0;
    }

    public void Reset(string source)
    {
        text = source ?? string.Empty;
        position = 0;
    }

    public bool get_EndOfText() => position >= text.Length;

    public char Peek()
    {
        return PeekAt(0);
    }

    public char PeekAt(int ahead)
    {
        int index = position + ahead;
        // Only the upper bound is checked: on "ab" at position 1, PeekAt(0) gives 'b' and
        // PeekAt(1) gives OutOfRangeChar.
        return (index < text.Length) ? text[index] : OutOfRangeChar;
    }

    public string Rest(int start)
    {
        return Slice(start, text.Length);
    }

    public string Slice(int start, int end)
    {
        // end is exclusive, so Slice(1, 3) on "abcd" gives "bc".
        return text.Substring(start, end - start);
    }

    public void Advance()
    {
        AdvanceBy(1);
    }

    public void AdvanceBy(int count)
    {
        // On text of length 5 at position 4, AdvanceBy(3) stops at 5.
        position = Math.Min(position + count, text.Length);
    }

    public void SeekString(string value, bool ignoreCase = false)
    {
        // A match leaves the position on its first character, not after it; with no match the
        // position goes to the end, so EndOfText becomes true.
        position = text.IndexOf(value, position, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

        if (position < 0)
            position = text.Length;
    }

    public void SeekChar(char value)
    {
        position = text.IndexOf(value, position);

        if (position < 0)
            position = text.Length;
    }

    public void SeekAnyOf(char[] chars)
    {
        position = text.IndexOfAny(chars, position);

        if (position < 0)
            position = text.Length;
    }

    public void SkipAnyOf(char[] chars)
    {
        while (IsCharIn(Peek(), chars))
            Advance();
    }

    protected bool IsCharIn(char value, char[] chars)
    {
        foreach (char c in chars)
            if (value == c)
                return true;

        return false;
    }

    public void SkipLine()
    {
        // Stops before '\r' or '\n', leaving the line break for the caller to consume.
        for (char c = Peek(); c != '\r' && c != '\n' && !get_EndOfText(); c = Peek())
            Advance();
    }

    public void SkipWhitespace()
    {
        while (char.IsWhiteSpace(Peek()))
            Advance();
    }
}
