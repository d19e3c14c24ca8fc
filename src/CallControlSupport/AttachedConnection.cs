/*
 * Pairs a device's info with the connection the attach streams created for it.
 */
using ConnectionModels;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal class AttachedConnection
    {
        public ChildConnectionInfo DeviceInfo { get; set; }

        public IConnection Connection { get; set; }
    }
}
