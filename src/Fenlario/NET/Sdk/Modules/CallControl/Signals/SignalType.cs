namespace Fenlario.NET.Sdk.Modules.CallControl.Signals;

/// <summary>
/// Defines the HID usages of known signals for Call Control. Use full to understand which signal type is emitted for the call control.
/// </summary>
public enum SignalType
{
    /// <summary>
    /// Device goes on-hook or off-hook. Value == true results in device off-hook.
    /// </summary>
    HookSwitch = 0x20,

    /// <summary>
    /// Button flash pressed.
    /// </summary>
    Flash = 0x21,

    /// <summary>
    /// Device goes on or off hold
    /// </summary>
    AltHold = 0x23,

    /// <summary>
    /// Button redial pressed. The device must redial the last number.
    /// </summary>
    Redial = 0x24,

    /// <summary>
    /// Device taking or stopping a call. The device must enable call setup or termination during the call.
    /// </summary>
    Online = 0x2A,

    /// <summary>
    /// Button speaker pressed. The device must go on speaker or off speaker accordingly.
    /// </summary>
    SpeakerPhone = 0x2B,

    /// <summary>
    /// Button mute pressed.
    /// </summary>
    PhoneMute = 0x2F,

    /// <summary>
    /// Button send pressed. Applies to multiline telephones or telephones that have a send button. The device must dial the number anticipated, and not the dialed number, except in the case of telephones that must send and dial constantly.
    /// </summary>
    Send = 0x31,

    /// <summary>
    /// Button speed dial pressed.
    /// </summary>
    SpeedDial = 0x50,

    /// <summary>
    /// Voice mail lamp on report from device. Indicates there is a new voice mail message.
    /// </summary>
    VoiceMail = 0x70,

    /// <summary>
    /// Device on-hook and ready for an incoming call. Value of true results in device on-hook and ready to receive incoming call. 
    /// </summary>
    AnswerOnOff = 0x74,

    /// <summary>
    /// Button busy pressed.Indication of line busy on device.
    /// </summary>
    LineBusy = 0x97,

    /// <summary>
    /// Incoming call. Value true results in incoming calls.
    /// </summary>
    Ringer = 0x9E,

    /// <summary>
    /// Key 0.
    /// </summary>
    PhoneKey0 = 0xb0,

    /// <summary>
    /// Key 1.
    /// </summary>
    PhoneKey1 = 0xB1,

    /// <summary>
    /// Key 2.
    /// </summary>
    PhoneKey2 = 0xB2,
    
    /// <summary>
    /// Key 3.
    /// </summary>
    PhoneKey3 = 0xB3,
    
    /// <summary>
    /// Key 4.
    /// </summary>
    PhoneKey4 = 0xB4,
    
    /// <summary>
    /// Key 5.
    /// </summary>
    PhoneKey5 = 0xB5,

    /// <summary>
    /// Key 6.
    /// </summary>
    PhoneKey6 = 0xB6,

    /// <summary>
    /// Key 7.
    /// </summary>
    PhoneKey7 = 0xB7,

    /// <summary>
    /// Key 8.
    /// </summary>
    PhoneKey8 = 0xB8,

    /// <summary>
    /// Key 9.
    /// </summary>
    PhoneKey9 = 0xB9,

    /// <summary>
    /// Key Star ( * ).
    /// </summary>
    PhoneKeyStar = 0xBA,

    /// <summary>
    /// Key Pound ( # ).
    /// </summary>
    PhoneKeyPound = 0xBB,

    /// <summary>
    /// Button volume up pressed. Alternative volume up without unit increments, i.e for software phone volume control.
    /// </summary>
    AltVolumeUp = 0xE9,

    /// <summary>
    /// Button volume down pressed. Alternative volume down without unit increments, i.e for software phone volume control.
    /// </summary>
    AltVolumeDown = 0xEA,

    /// <summary>
    /// Device reports rejected call from 3rd party control device
    /// </summary>
    RejectCall = 0xFFFD,

    /// <summary>
    /// Used for signals that the SDK does not know. The full HID Usage number is listed in the ICallControlSignal
    /// </summary>
    UnknownSignal = 0xFFFE,
}
