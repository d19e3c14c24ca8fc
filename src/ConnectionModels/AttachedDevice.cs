using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;

namespace ConnectionModels
{
    /// <summary>
    /// Adds the GNP address and the device kind to the attach event data. The values are copied
    /// from the parent connection info.
    /// </summary>
    internal class AttachedDevice : DTOEventAttach
    {
        private ReportFlags _gnpAddress;
        private DeviceType _deviceType;

        public ReportFlags GnpAddress
        {
            get { return _gnpAddress; }
            set { _gnpAddress = value; }
        }

        public DeviceType DeviceKind
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public AttachedDevice()
        {
        }
    }
}
