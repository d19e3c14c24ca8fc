namespace CallControlSupport;

internal enum ErrorCode
{
    Success = 0,
    Pending = 1,
    Failed = 2,
    Timeout = 3,
    Cancelled = 4,
    Denied = 5,
    NotSupported = 6,
    Invalid = 7,
    Conflict = 8,
    Unavailable = 9,
    Overflow = 10,
    Aborted = 11,
    Unexpected = 12,
    Unknown = 255
}

/// <summary>
/// The numbers are not all single bits: Talk (10) is Core-free 8|2, and Device (21) is
/// 16|4|1. They are not safe to combine as independent flags.
/// </summary>
internal enum ReportFlags : byte
{
    None = 0,
    Core = 1,
    Busylight = 4,
    UserControl = 8,
    Talk = 10,
    Device = 21
}

internal enum ReportKind : byte
{
    Read = 2,
    ReadWrite = 7,
    Configuration = 13,
    Huge = 15,
    Tiny = 18,
    Mini = 19,
    Reserved = 254,
    Any = 255
}

/// <summary>
/// SupportedFeatures and AckAlt are both 1, and StringValue and RetryAlt are both 2, so converting
/// a number back to a name can give either one.
/// </summary>
internal enum ResponseCode
{
    Text = 34,
    SupportedFeatures = 1,
    Type = 16,
    StringValue = 2,
    IntValue = 0,
    Flag = 17,
    AckAlt = 1,
    RetryAlt = 2
}

internal enum ResultFlag
{
    Present = 1
}

internal enum MaskValue
{
    Mask = 0xFF00
}

internal enum SourceKind
{
    Event = 0,
    Request = 1,
    Response = 2,
    Three = 3
}
