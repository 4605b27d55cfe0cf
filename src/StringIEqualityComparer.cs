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
            // This hash is case-sensitive and so is inconsistent with Equals; it is fine only for
            // linear searches such as Contains, not for hashed collections.
            return obj.GetHashCode();
        }
    }
}
