// ReSharper disable InconsistentNaming
namespace Fenlario.NET.Sdk.Core.Types
{
    public enum DeviceType
    {
        Base = 0,
        Headset = 1,
        /// <summary>
        /// Deskstand through Video take consecutive implicit values 2 to 18, so inserting a member
        /// here renumbers every later one.
        /// </summary>
        Deskstand,
        Other,
        Dongle,
        Pc,
        Ehs,
        Usb,
        SpeakerPhone,
        Indicator,
        Mobile,
        None,
        Local,
        Display,
        HsCradle,
        HsCradle2,
        MobileIap,
        Cradle,
        Video,
        /// <summary>
        /// The last four members sit apart at 0xFC to 0xFF, the top of the byte range.
        /// </summary>
        NotGn = 0xFC,
        AnyGn = 0xFD,
        NotInit = 0xFE,
        Any = 0xFF
    }
}
