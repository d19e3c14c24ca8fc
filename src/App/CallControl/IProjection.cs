/*
 * Pairs a function that reads a T from a GnpPacket with the Index and Channel bytes.
 */
using CallControlSupport;

namespace App.CallControl;

internal interface IProjection<T> : IByteValues
{
    Func<GnpPacket, T> Projection { get; }
}
