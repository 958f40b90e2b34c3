/*
 * Sorts strings so that those parsing as int come first in numeric order, and the rest follow
 * alphabetically ignoring case. For example, "b", "10", "A", "2" ends as "2", "10", "A", "b".
 */
using System.Collections.Generic;
using System;

namespace LanvoRo.Lib
{
    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string? s1, string? s2)
        {
            // int.TryParse returns false for null, so a null sorts after every number. Among the
            // other text, string.Compare places it first.
            bool IsNumeric1 = IsNumeric(s1!);
            bool IsNumeric2 = IsNumeric(s2!);

            if (IsNumeric1 && IsNumeric2)
            {
                int i1 = Convert.ToInt32(s1);
                int i2 = Convert.ToInt32(s2);

                if (i1 > i2)
                {
                    return 1;
                }

                if (i1 < i2)
                {
                    return -1;
                }

                else
                {
                    return 0;
                }
            }

            if (IsNumeric1)
            {
                return -1;
            }

            if (IsNumeric2)
            {
                return 1;
            }

            return string.Compare(s1, s2, true, System.Globalization.CultureInfo.InvariantCulture);

        }

        /// <summary>
        /// Convert.ToInt32 above accepts the same strings this check passes.
        /// </summary>
        public static bool IsNumeric(string value) => int.TryParse(value, out _);

    }
}
