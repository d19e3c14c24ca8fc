using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;

namespace ConnectionModels
{
    /// <summary>
    /// Adds the report descriptor flags and the device kind to the attach event data. The values
    /// are copied from the parent connection info.
    /// </summary>
    internal class AttachedDevice : DTOEventAttach
    {
        private ReportFlags _descriptorInfo;
        private DeviceType _deviceType;

        public ReportFlags DescriptorInfo
        {
            get { return _descriptorInfo; }
            set { _descriptorInfo = value; }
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
