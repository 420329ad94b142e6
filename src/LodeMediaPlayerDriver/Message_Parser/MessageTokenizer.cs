/*
 * Cuts the remaining message text one segment at a time, deciding where each segment ends from its
 * first characters: a ~ command, a quoted field, a braced array, a comma field or a bare field.
 * Each segment keeps its leading separator so MessageLexer can tell the kinds apart. The remainder
 * is stored back after every cut, so the text can be walked through only once.
 */
using System;
using System.Linq;

namespace LodeMediaPlayerDriver.Message_Parser
{
    /// <summary>
    /// Splits a Lode message string into segments which must be parsed into
    /// types (string, array, int, bool)
    /// </summary>
    public class MessageTokenizer
    {
        /// <summary>
        /// The unread remainder; it is null or empty once every segment has been taken.
        /// </summary>
        string s;
        public MessageTokenizer(String s)
        {
            this.s = s;
        }

        public bool hasNext()
        {
            return (s != null && s != "");
        }

        public string next()
        {
            // Returns null rather than throwing when nothing is left.
            if (s == null || s == "") return null;

            if (s.StartsWith("~"))
            {
                //command
                int pos = s.IndexOf(",");
                if (pos == -1)
                {
                    string r = s;
                    s = null;
                    return r;
                }
                else
                {
                    // For ~cmd,a,b this returns ~cmd and leaves ,a,b; a command with no comma is
                    // returned whole.
                    string r = s.Substring(0, pos);
                    s = s.Substring(pos);
                    return r;
                }
            }
            //special case - quoted values
            else if (s.StartsWith(",\"\""))
            {
                //find the end of the string - will have "", before it
                int end = s.IndexOf("\"\",", 0);

                if (end == -1 && s.EndsWith("\"\"")) //we're at the end of the string
                {
                    string r = s;
                    s = null;
                    return r;
                }
                else
                {
                    // With ,""hi"",x the search finds the closing quotes at 5, so the segment is
                    // ,""hi"" and ,x remains.
                    string r = s.Substring(0, end + 2);
                    s = s.Substring(end + 2);
                    return r;
                }
            }
            //array
            else if (s.StartsWith(",{"))
            {
                // Counts brace depth, starting at 1 for the opening brace; a nested { counts only
                // when it follows a comma, and a } is counted one character late, once it has
                // become the previous character.
                int delimCount = 1;
                int end = -1;
                char last = ' ';
                int pos = 0;
                foreach (char c in s)
                {
                    if (pos >= 2)
                    {
                        if (last == ',' && c == '{')
                        {
                            delimCount++;
                        }
                        if (last == '}')
                        {
                            delimCount--;
                        }
                        // For ,{a,b},x the depth reaches 0 on the comma after the brace, so end is
                        // 6, the segment is ,{a,b} and ,x remains.
                        if (delimCount == 0)
                        {
                            end = pos;
                            break;
                        }
                        last = c;
                        pos++;
                    }
                    else pos++;
                }
                if (end != -1)
                {
                    string r = s.Substring(0, end);
                    s = s.Substring(end);
                    return r;
                }
                else
                {
                    // With no character after it, the closing brace is never counted, so an array
                    // at the end of the text is returned whole.
                    string r = s;
                    s = null;
                    return r;
                }
            }

            else if (s.StartsWith(","))
            {
                // The search starts at index 1 to skip the segment's own comma, so ,a,b gives ,a
                // and leaves ,b.
                int pos = s.IndexOf(",", 1);
                if (pos == -1)
                {
                    string r = s;
                    s = null;
                    return r;
                }
                else
                {
                    string r = s.Substring(0, pos);
                    s = s.Substring(pos);
                    return r;
                }
            }
            else if (s.StartsWith("\"\""))
            {
                // Searching from 1 skips the opening quotes; ""hi"",x gives ""hi"" and leaves ,x.
                int pos = s.IndexOf("\"\",", 1);
                // A quoted field that ends the text has no "", after it.
                if (pos == -1) pos = s.Length - 2;
                string r = s.Substring(0, pos + 2);
                s = s.Substring(pos + 2);
                return r;
            }

            else if (s.Contains(","))
            {
                // The comma stays on the remainder, as after a command, so an empty field that
                // follows is kept, e.g. "a,,b" gives "a", "," and ",b".
                int pos = s.IndexOf(",", 1);
                string r = s.Substring(0, pos);
                s = s.Substring(pos);
                return r;
            }
            else
            {
                string r = s;
                s = null;
                return r;
            }

        }
    }
}
