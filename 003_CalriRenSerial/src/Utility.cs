/*
 * A Contains overload that accepts null: a null source gives false, because null >= 0 is false.
 */
using System;

namespace CalriRen.Serial
{
    internal static class Utility
    {
        internal static bool Contains(this string? source, string toCheck, StringComparison stringComparison)
        {
            return source?.IndexOf(toCheck, stringComparison) >= 0;
        }
    }
}
