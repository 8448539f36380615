/*
 * Wraps a long as an identifier with value equality: two IDs are equal exactly when their numbers
 * match, and the hash code and operators follow that number.
 */
using System;

namespace Battlehub.RTCommon
{
    public struct ID : IEquatable<ID>
    {
        public static readonly ID Empty = new ID(0);

        private readonly long m_id;

        public ID(long id) => m_id = id;

        public bool Equals(ID other) => m_id == other.m_id;

        public override bool Equals(object obj) => obj is ID other && Equals(other);

        public override int GetHashCode() => m_id.GetHashCode();

        public override string ToString() => m_id.ToString();

        public static bool operator ==(ID a, ID b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ID a, ID b)
        {
            return !a.Equals(b);
        }
    }
}
