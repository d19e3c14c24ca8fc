/*
 * CodeSet holds fixed numbers, while ConsoleState and ConnectionState count from zero in the
 * declared order.
 */
namespace CallControlSupport;

internal enum CodeSet
{
    Default = 0,
    Maximum = 0xFFFF,
    Special = 7439
}

internal enum ConsoleState
{
    Idle,
    Ringing,
    Accepting,
    Accepted,
    Rejected
}

internal enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected
}
