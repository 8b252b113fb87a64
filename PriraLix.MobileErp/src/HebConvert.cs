using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Turns right-to-left text between visual order (as drawn, left to right) and logical order
    /// (as read). The same step goes both ways.
    /// </summary>
    public static class HebConvert
    {
        public static string Reverse(string s) => s == null ? null : new string(s.Reverse().ToArray());

        /// <summary>
        /// Reverses a line that holds right-to-left letters, keeping each run of left-to-right
        /// letters and digits (with the . , : / - _ between them) in its own order and mirroring
        /// brackets. "abc 12" stays as it is; "(אב 12)" becomes "(12 בא)".
        /// </summary>
        public static string ConvertHebrewA(string s)
        {
            if (!s.IsRTLString())
                return s;
            var sb = new StringBuilder(s.Length);
            for (int i = s.Length - 1; i >= 0;)
            {
                if (!isLtr(s[i]))
                {
                    sb.Append(mirror(s[i--]));
                    continue;
                }
                int end = i;
                while (i >= 0 && (isLtr(s[i]) || (i > 0 && ".,:/-_".IndexOf(s[i]) >= 0 && isLtr(s[i - 1]))))
                    i--;
                sb.Append(s, i + 1, end - i);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts text that may hold HTML: only the text between tags, line by line.
        /// </summary>
        public static string ConvertHebrew(string s) => s == null ? null : Regex.Replace(s, "(?<=^|>)[^<]+", m => ConvertHebrewLines(m.Value));

        public static string ConvertHebrewLines(string s) => s == null ? null : string.Join("\n", s.Split('\n').Select(ConvertHebrewA));

        /// <summary>
        /// Converts each part of a path or URL on its own, keeping the parts in order.
        /// </summary>
        public static string ConvertHebrewPath(string s) => s == null ? null : string.Join("/", s.Split('/').Select(ConvertHebrewA));

        static bool isLtr(char c) => char.IsLetterOrDigit(c) && !c.IsRTLChar();

        static char mirror(char c)
        {
            int i = "()[]{}<>".IndexOf(c);
            return i < 0 ? c : ")(][}{><"[i];
        }
    }
}
