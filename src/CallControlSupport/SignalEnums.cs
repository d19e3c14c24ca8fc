/*
 * Plain numeric codes for usages, signals and legacy signal types, with no flag semantics.
 */
namespace CallControlSupport;

internal enum UsageCode
{
    Volume = 9,
    Hook = 12,
    Ring = 8,
    Flash = 11,
    /// <summary>
    /// Pickup through Speaker sit in the 0xFF00 page, above the single-byte codes, and are not
    /// listed in numeric order.
    /// </summary>
    Pickup = 0xFF20,
    Hangup = 0xFF50,
    Redial = 0xFF40,
    Mute = 0xFF60,
    Speaker = 0xFF30
}

internal enum SignalCode
{
    Status = 9,
    Alert = 23,
    Error = 24,
    Warning = 25,
    Hold = 32,
    Resume = 33,
    Connected = 42,
    Disconnected = 43
}

internal enum LegacySignalType
{
    /// <summary>
    /// OffHookSignal through VolumeDownSignal, and RejectSignal, share their numbers with
    /// SignalType members, so a cast by number lands on the matching name. 0xFFFE, which is
    /// SignalType's UnknownSignal, has no member here.
    /// </summary>
    OffHookSignal = 0x20,
    FlashSignal = 0x21,
    HoldSignal = 0x23,
    RedialSignal = 0x24,
    OnlineSignal = 0x2A,
    SpeakerSignal = 0x2B,
    MuteSignal = 0x2F,
    SendSignal = 0x31,
    SpeedDialSignal = 0x50,
    VoiceMailSignal = 0x70,
    AnswerSignal = 0x74,
    BusySignal = 0x97,
    RingerSignal = 0x9E,
    Key0 = 0xB0,
    Key1 = 0xB1,
    Key2 = 0xB2,
    Key3 = 0xB3,
    Key4 = 0xB4,
    Key5 = 0xB5,
    Key6 = 0xB6,
    Key7 = 0xB7,
    Key8 = 0xB8,
    Key9 = 0xB9,
    KeyStar = 0xBA,
    KeyPound = 0xBB,
    VolumeUpSignal = 0xE9,
    VolumeDownSignal = 0xEA,
    ReservedLow = 0xFFFB,
    ReservedHigh = 0xFFFC,
    RejectSignal = 0xFFFD,
    InvalidSignal = 0xFFFF
}
