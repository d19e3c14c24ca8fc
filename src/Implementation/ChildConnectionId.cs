using System.Collections.Generic;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;

namespace Implementation
{
    /// <summary>
    /// Id of a sub-connection inside one transport connection, told apart by its GNP address;
    /// its TransportId is copied from the parent.
    /// </summary>
    internal class ChildConnectionId : IConnectionId
    {
        private readonly bool _isChild=true;
        private readonly string _transportId;
        private readonly TransportConnectionId _parentConnectionId;
        private readonly ReportFlags _gnpAddress;

        public bool IsChild => _isChild;
        public string TransportId => _transportId;

        public ChildConnectionId(TransportConnectionId parentConnectionId, ReportFlags gnpAddress)
        {
            _parentConnectionId = parentConnectionId;
            _gnpAddress = gnpAddress;
            _transportId = parentConnectionId.TransportId;
        }

        /// <summary>
        /// Equality uses the parent id and the GNP address; TransportId is not compared separately
        /// because it comes from the parent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ChildConnectionId connectionId 
                && _parentConnectionId.Equals(connectionId._parentConnectionId)
                   && _gnpAddress == connectionId._gnpAddress
                   ;
        }

        public override int GetHashCode()
        {
            int hashCode = 261155716;
            hashCode = hashCode * -1521134295 + IsChild.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TransportId);
            hashCode = hashCode * -1521134295 + EqualityComparer<TransportConnectionId>.Default.GetHashCode(_parentConnectionId);
            hashCode = hashCode * -1521134295 + _gnpAddress.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Printed as address@transport, for example address 0x05 on transport "abc" gives
            // "0x05@abc"; the cast to byte drops any higher bits.
            return $"0x{((byte)_gnpAddress):X2}@{TransportId}";
        }
    }
}
