/*
 * Identifies a top-level connection by its transport id string. Equality and hashing both use
 * IsChild and the transport id, so equal ids hash alike, and ToString returns just the transport
 * id.
 */
using System.Collections.Generic;
using Fenlario.NET.Sdk.Core.Types;

namespace Implementation
{
    internal class TransportConnectionId : IConnectionId
    {
        /// <summary>
        /// Never assigned, so IsChild is always false for this type.
        /// </summary>
        private readonly bool _isChild;
        private readonly string _transportId;

        public bool IsChild => _isChild;
        public string TransportId => _transportId;

        public TransportConnectionId(string transportId)
        {
            _transportId = transportId;
        }

        /// <summary>
        /// The string == comparison is ordinal and case-sensitive, so "abc" and "ABC" are different
        /// ids.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TransportConnectionId connectionId &&
                   IsChild == connectionId.IsChild &&
                   TransportId == connectionId.TransportId;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, which keeps equal ids in the same
        /// hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -638337484;
            hashCode = hashCode * -1521134295 + IsChild.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TransportId);
            return hashCode;
        }

        public override string ToString()
        {
            // The bare transport id, with no type prefix, for example "abc".
            return TransportId;
        }
    }
}
