/*
 * Orders strings so that runs of digits compare by numeric value rather than character by
 * character, while the text between them compares by the current culture. Each string is cut into
 * alternating text and number segments, and the pairs are compared left to right until one pair
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text.RegularExpressions;

namespace LanvoRo.Lib
{
    public class OrdinalStringComparer : IComparer<string>
    {
        /// <summary>
        /// Set once at construction. It decides whether text segments compare with or without case.
        /// </summary>
        private readonly bool _ignoreCase;

        /// <summary>
        /// The parameterless form ignores case.
        /// </summary>
        public OrdinalStringComparer() : this(true)
        {
        }

        public OrdinalStringComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;

        }

        public int Compare(string? x, string? y)
        {

            if (x == null && y == null) return 0;

            // Define null is less than everything. 
            else if (x == null) return -1;
            else if (y == null) return 1;

            else
            {
                // Text segments use the current culture, so the order can differ between machines
                // with different culture settings.
                StringComparison comparisonType = _ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

                // 1, 2, 3, 10, 11 ..
                string[] xStrings = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
                // Spaces are removed first. Because the pattern has a capture group, each split
                // keeps its digit runs, so "file10" becomes ["file","10",""] and "file2" becomes
                // ["file","2",""].
                string[] yStrings = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");

                int nReturn = 0;

                // In that example "file" ties, then 10 against 2 gives a positive result, so
                // "file2" sorts before "file10".
                for (int i = 0; nReturn == 0 && i < xStrings.Length; i++)
                {
                    if (yStrings.Length <= i)
                    {
                        nReturn = 1;
                    }
                    else
                    {
                        if (BigInteger.TryParse(xStrings[i], out var xInt))
                        {
                            if (BigInteger.TryParse(yStrings[i], out var yInt))
                            {
                                // When the values are equal, the longer digit run wins, so "7"
                                // sorts before "007" because 1 - 3 is negative.
                                nReturn = xInt != yInt ? xInt.CompareTo(yInt) : xStrings[i].Length - yStrings[i].Length;
                            }
                            else
                            {
                                // A number segment in x against a text segment in y puts x after
                                // y.
                                nReturn = 1;
                            }
                        }

                        else
                        {
                            nReturn = string.Compare(xStrings[i], yStrings[i], comparisonType);
                        }
                    }
                }

                // When every shared segment ties, the string with fewer segments comes first.
                if (nReturn == 0 && xStrings.Length < yStrings.Length)
                {
                    nReturn = -1;
                }

                return nReturn;
            }
        }

    }
}
