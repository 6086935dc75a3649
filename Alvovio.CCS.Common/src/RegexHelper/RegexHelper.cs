using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alvovio.CCS.Common.RegexHelper
{
    /// <summary>
    /// Regular expression helpers.
    /// </summary>
    public static class RegexHelper
    {
        /// <summary>
        /// The named groups of the first match, by group name; empty when nothing matches.
        /// </summary>
        public static Dictionary<string, string> GetCaptures(string input, Regex regex)
        {
            Dictionary<string, string> captures = new Dictionary<string, string>();
            Match match = regex.Match(input);
            if (match.Success)
            {
                foreach (string name in regex.GetGroupNames())
                {
                    int number;
                    if (!int.TryParse(name, out number))
                    {
                        captures[name] = match.Groups[name].Value;
                    }
                }
            }
            return captures;
        }
    }
}
