/*
 * Shrinks the panel's JSON model by replacing each defense row the page already holds unchanged
 * with a string holding just its id. Next scans the top-level "defenses" array and records each
 * row's exact text by id in a pending map. Sent makes that map what the page holds, and Forget
 * empties it so the next model goes out whole. Calls must go Next, then Sent once the page has the
 * result. A Next with no Sent after it is simply replaced by the following Next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DefenseManager.Core;

/// <summary>
/// Sends the model with every defense row the page was already given
/// replaced by a reference carrying just its id.
///
/// When no row can be left out, the model goes out whole: the first
/// refresh for a world, or the first after the page or the game reloaded.
///
/// Only a top level row of "defenses" is ever left out, and only when it
/// is byte for byte what the page was last sent. Anything else comes out
/// as it went in.
/// </summary>
public sealed class ViewDelta
{
    /// <summary>
    /// Both markers are matched as exact text with no whitespace allowed. A model written any other
    /// way is sent whole.
    /// </summary>
    private const string RowsStart = "\"defenses\":[";
    private const string IdStart = "{\"id\":\"";

    /// <summary>
    /// _held maps an id to the exact text of the row the page confirmed receiving. _next holds the
    /// rows from the last Next, waiting for Sent. Sent swaps the two maps rather than copying them.
    /// </summary>
    private Dictionary<long, string> _held = [];
    private Dictionary<long, string> _next = [];
    private readonly StringBuilder _text = new(4096);

    /// <summary>
    /// The model with every defense the page was already given replaced by
    /// a reference carrying just its id. Built from the raw model, so what
    /// the page holds is byte for byte what it was sent.
    /// </summary>
    public string Next(string view)
    {
        // Clearing first means a later Sent only ever promotes rows from this call, even when the
        // call returns early.
        _next.Clear();

        int rows = view.IndexOf(RowsStart, StringComparison.Ordinal);
        if (rows < 0)
        {
            // No defenses row at all: send the model unchanged.
            return view;
        }

        int start = rows + RowsStart.Length;
        bool slimmed = false;
        _text.Clear();
        // Everything up to and including the array's opening bracket is copied as it stands.
        _text.Append(view, 0, start);

        int at = start;
        // The scan goes on only while a row begins exactly at the current position. Whitespace, a
        // closing bracket or a non-object stops it, and the rest of the model is then copied
        // unchanged.
        while (at < view.Length && view[at] == '{')
        {
            int end = ObjectEnd(view, at);
            // An unclosed row, a row not beginning with a numeric id, or an id seen twice sends
            // the whole model. _next is emptied so a Sent afterwards leaves the page holding
            // nothing, and the next refresh also goes out whole.
            if (end < 0
                || !TryId(view, at, out long id, out (int Start, int Length) member)
                || _next.ContainsKey(id))
            {
                // Not the shape this is written for. Send it all rather than
                // send something the page cannot tell apart from the model.
                _next.Clear();
                return view;
            }

            int length = end - at;
            // A row is held only if its length and its ordinal comparison both match what the page
            // was sent, which means it is byte for byte the same.
            if (_held.TryGetValue(id, out string? had) && had.Length == length && string.CompareOrdinal(view, at, had, 0, length) == 0)
            {
                _next[id] = had;
                // The id is copied as it was written. A held row {"id":"42","hp":10} goes out as
                // "42", so the page can tell a reference from a row because it is a string rather
                // than an object.
                _text.Append('"').Append(view, member.Start, member.Length).Append('"');
                slimmed = true;
            }
            else
            {
                // A new or changed row is stored as its exact text, so the next comparison is made
                // against what the page actually received.
                _next[id] = view.Substring(at, length);
                _text.Append(view, at, length);
            }

            at = end;
            // Only a comma directly after a row continues the scan.
            if (at < view.Length && view[at] == ',')
            {
                _text.Append(',');
                at++;
            }
        }

        // _next still holds every row scanned, so a Sent after an unslimmed model records them
        // all.
        if (!slimmed)
        {
            // Nothing was held, so the thing sent is the model itself.
            return view;
        }

        // The closing bracket and everything after it come out unchanged.
        _text.Append(view, at, view.Length - at);
        return _text.ToString();
    }

    /// <summary>
    /// The page received what Next produced. Everything in it is now what
    /// the game holds, which is what a slimmed refresh relies on.
    /// </summary>
    public void Sent()
    {
        (_next, _held) = (_held, _next);
        // After the swap, _held is exactly the rows just sent. A defense missing from this model
        // drops out of it, and the old map is reused as an empty _next.
        _next.Clear();
    }

    /// <summary>
    /// The page was lost, such as when the whole game reloaded under it.
    /// The next model goes out whole once.
    /// </summary>
    public void Forget()
    {
        // Both maps are cleared, so a Sent arriving after Forget promotes nothing.
        _held.Clear();
        _next.Clear();
    }

    /// <summary>
    /// One past the {...} or [...] at <paramref name="start"/>, or -1 when it
    /// does not end.
    /// </summary>
    private static int ObjectEnd(string json, int start)
    {
        // Braces and brackets are counted together without checking that they pair. The first
        // return to depth zero ends the value.
        int depth = 0;
        bool inText = false;

        for (int i = start; i < json.Length; i++)
        {
            char c = json[i];

            if (inText)
            {
                // Skipping the character after a backslash keeps an escaped quote, as in "a\"}",
                // from ending the text.
                if (c == '\\')
                {
                    // The next character, whatever it is, does not end the text.
                    i++;
                }
                else if (c == '"')
                {
                    inText = false;
                }
            }
            else
            {
                switch (c)
                {
                    case '"':
                        inText = true;
                        break;
                    case '{':
                    case '[':
                        depth++;
                        break;
                    case '}':
                    case ']':
                        depth--;
                        // For {"a":[1,2]} at 0, depth goes 1, 2, 1, 0, and the call returns 11,
                        // the length of the object.
                        if (depth == 0)
                        {
                            return i + 1;
                        }
                        break;
                }
            }
        }

        // Running out of text returns -1, and Next then sends the model whole.
        return -1;
    }

    /// <summary>
    /// The id of the defense whose object begins at <paramref name="start"/>.
    /// Every row begins with its id, and only a defense row is slimmed, so
    /// that is what is asked of it. Anything else answers no.
    /// </summary>
    private static bool TryId(string json, int start, out long id, out (int Start, int Length) text)
    {
        id = 0;
        text = default;

        // The row must start with exactly {"id":" followed by the id, with no whitespace, and the
        // id must come first.
        if (string.CompareOrdinal(json, start, IdStart, 0, IdStart.Length) != 0)
        {
            return false;
        }

        int value = start + IdStart.Length;
        int close = json.IndexOf('"', value);
        // close equal to value means an empty id. -1 means no closing quote. Both are refused.
        if (close <= value)
        {
            return false;
        }

        text = (value, close - value);
        // Only a leading sign is allowed, so "-7" parses, while " 7" or "7.0" fails and the model
        // goes out whole.
        return long.TryParse(json.AsSpan(value, close - value), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out id);
    }
}
