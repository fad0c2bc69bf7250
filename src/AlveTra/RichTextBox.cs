/*
 * Keeps its content only as plain text in Text and converts when asked. The Rtf getter builds a
 * minimal RTF document from Text, the Rtf setter runs ToText over RTF input, and Lines splits Text
 * at line breaks. ToText walks the RTF once and tracks for each group whether its content is
 * skipped. It turns escapes and a few control words into characters and drops all other markup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlveTra.PseudoInteractions;

namespace AlveTra
{
    /// <summary>
    /// Holds a text given as RTF (notes, page header and legend texts) and gives it back as plain text in Text and Lines
    /// </summary>
    public class RichTextBox : Control
    {
        /// <summary>
        /// Control words whose group holds no body text. Once one is seen, the rest of its group is
        /// dropped until the closing brace restores the outer state.
        /// </summary>
        private static readonly string[] mSkippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "listtable", "listoverridetable" };

        public RichTextBox()
        {
            Text = "";
        }

        /// <summary>The text as RTF; a value that is not RTF is taken as plain text</summary>
        public string Rtf
        {
            get
            {
                StringBuilder sb = new StringBuilder("{\\rtf1\\ansi ");
                foreach (char c in Text)
                {
                    if (c == '\\' || c == '{' || c == '}')
                        sb.Append('\\').Append(c);
                    else if (c == '\n')
                        sb.Append("\\par ");
                    else if (c > 127)
                        sb.Append("\\u").Append((int)(short)c).Append('?');
                    else if (c != '\r')
                        sb.Append(c);
                }
                return sb.Append('}').ToString();
            }
            set
            {
                value = value ?? "";
                // Only text starting with "{\rtf" is parsed; anything else is stored as it is.
                Text = value.StartsWith("{\\rtf") ? ToText(value) : value;
            }
        }

        public string[] Lines
        {
            // Empty text gives no lines rather than one empty line.
            get { return Text.Length == 0 ? new string[0] : Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None); }
        }

        public void AppendText(string text)
        {
            Text += text;
        }

        private static string ToText(string rtf)
        {
            StringBuilder sb = new StringBuilder();
            // Holds the skip state in force at each '{', which is restored at the matching '}'. An
            // unmatched '}' resets skip to false.
            Stack<bool> groups = new Stack<bool>();
            bool skip = false;
            int fallback = 0;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                string add = null;
                if (c == '{')
                    groups.Push(skip);
                else if (c == '}')
                    skip = groups.Count > 0 && groups.Pop();
                else if (c == '\r' || c == '\n')
                    continue;
                else if (c != '\\' || i + 1 == rtf.Length)
                    add = c.ToString();
                else
                {
                    // A backslash as the very last character was kept as text above, so a
                    // following character always exists here.
                    c = rtf[++i];
                    if (c == '\\' || c == '{' || c == '}')
                        add = c.ToString();
                    else if (c == '~')
                        add = " ";
                    else if (c == '_')
                        add = "-";
                    else if (c == '*')
                        skip = true;
                    else if (c == '\'' && i + 2 < rtf.Length)
                    {
                        // \'hh gives the character whose code is the two hex digits, so \'e9 gives
                        // 'é'.
                        add = ((char)Convert.ToInt32(rtf.Substring(i + 1, 2), 16)).ToString();
                        i += 2;
                    }
                    else if (char.IsLetter(c))
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i]))
                            i++;
                        string word = rtf.Substring(start, i - start);
                        int numStart = i;
                        if (i < rtf.Length && rtf[i] == '-')
                            i++;
                        while (i < rtf.Length && char.IsDigit(rtf[i]))
                            i++;
                        string num = rtf.Substring(numStart, i - numStart);
                        // One space after a control word is its delimiter and is consumed.
                        // Otherwise i steps back, so the loop's increment lands on the next
                        // character.
                        if (i >= rtf.Length || rtf[i] != ' ')
                            i--;
                        if (word == "par" || word == "line")
                            add = "\n";
                        else if (word == "tab")
                            add = "\t";
                        else if (word == "u" && num.Length > 0)
                        {
                            if (!skip)
                                sb.Append((char)(short)int.Parse(num));
                            fallback = 1;
                        }
                        else if (Array.IndexOf(mSkippedGroups, word) >= 0)
                            skip = true;
                    }
                }
                // Skipped or empty steps leave the fallback count untouched.
                if (add == null || skip)
                    continue;
                if (fallback > 0)
                    fallback--;
                else
                    sb.Append(add);
            }
            return sb.ToString();
        }
    }
}
