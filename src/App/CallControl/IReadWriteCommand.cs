using CallControlSupport;

namespace App.CallControl;

/// <summary>
/// A command that is both read and written at one index and channel.
/// </summary>
internal interface IReadWriteCommand<R, W> : IProjection<R>, IEncoder<W>
{
}
