/*
 * Sorts strings for display. OrdinalStringComparer removes spaces, splits each string into
 * alternating text and digit runs, and compares them run by run, with digit runs compared by
 * value, so "A2" sorts before "A10". SemiNumericComparer treats each whole string as either one
 * integer or plain text and puts every integer string before any text string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RvtSheetsToDWG.Lib
{
    public class OrdinalStringComparer : IComparer<string>
    {
        private readonly bool _ignoreCase;

        public OrdinalStringComparer() : this(true) { }

        public OrdinalStringComparer(bool ignoreCase) => _ignoreCase = ignoreCase;

        /// <summary>
        /// Comparer first number and second char.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (x == null && y == null) return 0;
            else if (x == null) return -1;
            else if (y == null) return 1;

            var comparisonType = _ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            // The capturing group makes Regex.Split keep the digit runs, so "A10B" becomes "A",
            // "10", "B". A string that starts or ends with digits gets an empty text segment at
            // that end, so "10" becomes "", "10", "".
            var xSegments = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
            var ySegments = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");
            var result = 0;
            // Stops at the first segment that differs. When x has more segments than y, the extra
            // segments make x compare as greater, and when it has fewer, as smaller.
            for (var i = 0; result == 0 && i < xSegments.Length; i++)
            {
                // Trace: for "A2" against "A10" the "A" segments match, then 2 - 10 = -8, so "A2"
                // sorts first. When two digit runs have equal values, the shorter run wins, so
                // "A01" sorts after "A1". A digit run too long for an int is compared as text.
                result = ySegments.Length > i
                    ? int.TryParse(xSegments[i], out var xValue)
                        ? int.TryParse(ySegments[i], out var yValue)
                            ? xValue != yValue
                                ? xValue - yValue
                                : xSegments[i].Length - ySegments[i].Length
                            : 1
                        : string.Compare(xSegments[i], ySegments[i], comparisonType)
                    : 1;
            }
            // Every shared segment matched and y has more segments, so x sorts first.
            return result == 0 && xSegments.Length < ySegments.Length ? -1 : result;
        }
    }

    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string s1, string s2)
        {
            var isNumeric1 = IsNumeric(s1);
            var isNumeric2 = IsNumeric(s2);

            if (isNumeric1 && isNumeric2)
            {
                var i1 = Convert.ToInt32(s1);
                var i2 = Convert.ToInt32(s2);
                if (i1 > i2) return 1;
                if (i1 < i2) return -1; else return 0;
            }

            // When only one side parses as an int, that side sorts first, so "7" comes before "A".
            if (isNumeric1) return -1;

            if (isNumeric2) return 1;

            return string.Compare(s1, s2, true, CultureInfo.InvariantCulture);
        }

        public static bool IsNumeric(string value)
        {
            return int.TryParse(value, out int i);
        }
    }
}
