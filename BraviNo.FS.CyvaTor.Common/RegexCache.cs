/*
 * Gives one compiled Regex per distinct pattern through Utils.memoize, so each pattern is compiled
 * once and the instance reused.
 */
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    public static class RegexCache
    {
        /// <summary>One compiled Regex per pattern.</summary>
        public static readonly FSharpFunc<string, Regex> getRegex =
            Utils.memoize(FSharpFunc<string, Regex>.FromConverter(p => new Regex(p, RegexOptions.Compiled)));
    }
}
