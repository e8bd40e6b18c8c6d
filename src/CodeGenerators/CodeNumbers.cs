using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalrinix.SparePartManagement.CodeGenerators
{
    /// <summary>
    /// Reads the numbers of codes made of a prefix and digits, so a new code follows the highest
    /// one in use rather than the row count, which drops after a delete.
    /// </summary>
    public static class CodeNumbers
    {
        /// <summary>
        /// The highest number among the codes that are the prefix followed by digits only, or 0.
        /// </summary>
        public static long GetLast(IEnumerable<string> codes, string prefix)
        {
            return codes
                .Select(x => x != null && x.StartsWith(prefix, StringComparison.Ordinal)
                    && long.TryParse(x.AsSpan(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : 0)
                .DefaultIfEmpty(0)
                .Max();
        }
    }
}
