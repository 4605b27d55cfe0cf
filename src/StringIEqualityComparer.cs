using System;
using System.Collections.Generic;

namespace melsaTor
{
    /// <summary>
    /// Case-insensitive string equality; throws on a null x.
    /// </summary>
    public class StringIEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            // Strings that differ only in case get the same hash, as Equals holds them equal.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
