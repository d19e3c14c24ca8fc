/*
 * Pairs an AttachedDevice description with the connection used to reach it.
 */
using ConnectionModels;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal class ConnectionRecord
    {
        public AttachedDevice DeviceInfo { get; set; }

        public IConnection Connection { get; set; }
    }
}
