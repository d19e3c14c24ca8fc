/*
 * Holds two byte values, Index and Channel, which both encoders and projections inherit.
 */
namespace CallControlSupport;

internal interface IByteValues
{
    byte Index { get; }
    byte Channel { get; }
}
