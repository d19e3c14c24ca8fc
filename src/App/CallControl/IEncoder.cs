/*
 * Pairs a function that encodes a T into bytes with the Index and Channel bytes.
 */
using CallControlSupport;

namespace App.CallControl;

internal interface IEncoder<T> : IByteValues
{
    Func<T, byte[]> Encoder { get; }
}
