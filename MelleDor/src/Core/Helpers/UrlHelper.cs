using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelleDor.Core.Helpers
{
    public static class UrlHelper
    {
        static readonly Regex Link = new Regex(@"\b(?:https?://|www\.)[^\s<>""']+", RegexOptions.IgnoreCase);

        /// <summary>
        /// The web links in a text, in order; a link starting with "www." gets "http://" in front.
        /// </summary>
        public static List<string> GetLinks(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }
            return Link.Matches(text).Select(m => m.Value.TrimEnd('.', ',', ')', ';', ':', '!', '?'))
                .Select(l => l.StartsWith("www.", System.StringComparison.OrdinalIgnoreCase) ? "http://" + l : l).ToList();
        }
    }
}
