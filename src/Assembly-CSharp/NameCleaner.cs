/*
 * Removes a fixed set of punctuation characters from a string, then strips leading whitespace,
 * reverses the string and repeats, so both ends are trimmed and the order is restored.
 */
using System;
using System.Text.RegularExpressions;

public static class NameCleaner
{
    /// <summary>
    /// Removes all unwanted characters from a string and trims leading and trailing whitespace.
    /// </summary>
    public static string Clean(string input)
    {
        string sanitized = input;
        sanitized = Regex.Replace(sanitized, @"[<>:""/\|?*%$!.]", string.Empty);

        for (int i = 0; i < 2; i++)
        {
            // x returns to 0 on each pass, so leading whitespace is removed one character at a
            // time.
            for (int x = 0; x < sanitized.Length; x--, x++)
            {
                if (char.IsWhiteSpace(sanitized[x]))
                {
                    sanitized = sanitized.Remove(x, 1);
                }
                else
                    break;
            }
            char[] charArray = sanitized.ToCharArray();
            Array.Reverse(charArray);
            sanitized = new string(charArray);
        }

        return sanitized;
    }
}
