// Stand-in for UnityEngine.Hash128: a 128-bit hash written as 32 hex digits.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong hi, lo;

        // Up to 32 hex digits; missing trailing digits count as zero, anything unreadable gives the zero hash.
        public static Hash128 Parse(string hashString)
        {
            Hash128 h = new Hash128();
            string s = (hashString ?? "").Trim();
            if (s.Length == 0 || s.Length > 32) return h;
            s = s.PadRight(32, '0');
            if (!ulong.TryParse(s.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h.hi) ||
                !ulong.TryParse(s.Substring(16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h.lo))
                return new Hash128();
            return h;
        }

        public override string ToString() => hi.ToString("x16") + lo.ToString("x16");
        public bool Equals(Hash128 o) => hi == o.hi && lo == o.lo;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(hi, lo);
    }
}
