using System;
using System.Collections.Generic;

#pragma warning disable 1591


namespace Fenlario.NET.Sdk.Core
{
    /// <summary>
    /// Identifies a physical device by vendor id, product id and serial number; two ids are equal
    /// when either is a prefix of the other.
    /// </summary>
    public sealed class DeviceId
    {
        public string Id {get; private set;}

        internal DeviceId(string id)
        {
            Id = id;
        }

        internal bool SubsetOf(DeviceId deviceId)
        {
            return Id.StartsWith(deviceId.Id);
        }

        public override bool Equals(object obj)
        {
            var comparerObj = obj as DeviceId;
            // Prefix match both ways, so "0A12:0003:" equals "0A12:0003:ABC".
            return comparerObj != null && (SubsetOf(comparerObj) || comparerObj.SubsetOf((this)));
        }

        public override string ToString()
        {
            return Id;
        }

        public override int GetHashCode()
        {
            // Equal ids share the shorter one as a prefix. Every id that DeviceIdFromData builds,
            // a partial one too, starts with "VVVV:PPPP", so only that part is hashed.
            var hashCode = 2108858624;
            hashCode = hashCode + EqualityComparer<string>.Default.GetHashCode(Id.Length > 9 ? Id.Substring(0, 9) : Id);
            return hashCode;
        }

        internal static DeviceId DeviceIdFromData(int vid, int pid, string serialNumber)
        {
            // Formats as four uppercase hex digits, e.g. vid 2578 becomes "0A12".
            var vidString = vid.ToString("X4").ToUpper();
            var pidString = pid.ToString("X4").ToUpper();
            var id = new DeviceId($"{vidString}:{pidString}:{serialNumber}");
            return id;
        }
    }
}
