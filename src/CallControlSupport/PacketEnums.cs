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
/// The numbers are not all single bits: Compressed (10) is Basic-free 8|2, and Verbose (21) is
/// 16|4|1. They are not safe to combine as independent flags.
/// </summary>
internal enum ReportFlags : byte
{
    None = 0,
    Basic = 1,
    Extended = 4,
    Secure = 8,
    Compressed = 10,
    Verbose = 21
}

internal enum ReportKind : byte
{
    Small = 2,
    Medium = 7,
    Large = 13,
    Huge = 15,
    Tiny = 18,
    Mini = 19,
    Reserved = 254,
    Any = 255
}

/// <summary>
/// Ack and AckAlt are both 1, and Retry and RetryAlt are both 2, so converting a number back to a
/// name can give either one.
/// </summary>
internal enum ResponseCode
{
    Reply = 34,
    Ack = 1,
    Nack = 16,
    Retry = 2,
    Ok = 0,
    Fail = 17,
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
    Zero = 0,
    One = 1,
    Two = 2,
    Three = 3
}
