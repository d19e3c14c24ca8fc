/*
 * Checks the GNP packet layer: a packet serialized and parsed back, reassembly from chunks in
 * PacketBuffer, parsing from a stream of HID reports, turning a NACK reply into an error, and the
 * length checks of the string and byte-list readers. Each packet comes from one helper with fixed
 * addressing and sequence number 7.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class GnpPacketTests
{
    /// <summary>
    /// The subcommand is (byte)ResponseCode.Type, which the first test reads back as 16.
    /// </summary>
    private static GnpPacket Packet(byte command, params byte[] payload) =>
        new(ReportFlags.Device, ReportFlags.None, SourceKind.Request, command, (byte)ResponseCode.Type, payload, 7);

    [Fact]
    public void SerializedPacketParsesBackWithTypeAndLengthInByteThree()
    {
        var bytes = PacketSerializer.Serialize(Packet(2, 1, 2, 3, 4));

        // Byte three carries type and length together: 64 + 10 for this request with four payload
        // bytes.
        Assert.Equal(64 + 10, bytes[3]);
        var parsed = PacketParser.ParsePacket(bytes.ToList());
        Assert.Equal((ReportFlags.Device, ReportFlags.None, SourceKind.Request, (byte)2, (byte)16, 7),
            (parsed.Destination, parsed.Source, parsed.Type, parsed.Command, parsed.Subcommand, parsed.SequenceNumber));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, parsed.Payload);
    }

    [Fact]
    public void BufferCompletesAPacketOnlyWhenItsLastChunkArrives()
    {
        // A 40-byte payload makes the packet longer than the first 32-byte chunk. It is complete
        // only after the rest arrives, and reading it empties the buffer.
        var bytes = PacketSerializer.Serialize(Packet(2, Enumerable.Range(1, 40).Select(i => (byte)i).ToArray()));
        var buffer = new PacketBuffer();

        buffer.AppendData(bytes.Take(32).ToList());
        Assert.False(buffer.HasCompletePacket());
        Assert.Throws<FenlarioException>(() => buffer.ReadPacket());

        buffer.AppendData(bytes.Skip(32).ToList());
        Assert.True(buffer.HasCompletePacket());
        Assert.Equal(40, buffer.ReadPacket().Payload.Length);
        Assert.False(buffer.HasCompletePacket());
    }

    [Fact]
    public async Task PacketStreamEndsWithItsReportsAlsoInTheMiddleOfAPacket()
    {
        var reports = new Subject<HidReport>();
        var packets = reports.ParsePackets().ToList().ToTask();

        // Only four bytes of the packet arrive before the reports end. The packet stream then
        // completes empty rather than waiting or failing.
        reports.OnNext(new HidReport { UsagePage = 0xFF00, Usage = 1, Values = PacketSerializer.Serialize(Packet(2, 1, 2, 3)).Take(4).ToArray() });
        reports.OnCompleted();
        Assert.Empty(await packets.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task NackReplyBecomesADeviceError()
    {
        // The second reply, command 254, turns the whole sequence into a DeviceError.
        var replies = new[] { Packet(2, 1), Packet(254) }.ToObservable().ThrowOnNack();

        var error = await Assert.ThrowsAsync<FenlarioException>(async () => await replies.ToList());
        Assert.Equal(ErrorType.DeviceError, error.Type);
    }

    [Fact]
    public void StringCodecChecksTheDeclaredLength()
    {
        // The first payload byte is the declared length, and declaring 4 with only one character
        // present is a DeviceError. Writing adds one length byte, so 55 characters become 56 bytes
        // and 56 characters are refused.
        Assert.Equal("abc", StringCodec.ReadString(Packet(2, 3, (byte)'a', (byte)'b', (byte)'c', 0)));
        Assert.Equal(ErrorType.DeviceError, Assert.Throws<FenlarioException>(() => StringCodec.ReadString(Packet(2, 4, (byte)'a'))).Type);
        Assert.Equal(56, StringCodec.ToLengthPrefixed(new string('x', 55)).Length);
        Assert.Equal(ErrorType.SdkUsageError, Assert.Throws<FenlarioException>(() => StringCodec.ToLengthPrefixed(new string('x', 56))).Type);
    }

    [Fact]
    public void ByteListNeedsAtLeastOneItemAndNoMoreThanReceived()
    {
        // The first byte is the item count: 2 maps 7 and 1 to Invalid and Pending. A count of 0,
        // or a count above the bytes given, throws.
        var parse = ByteListParsers.ToByteList(b => (ErrorCode)b);

        Assert.Equal(new[] { ErrorCode.Invalid, ErrorCode.Pending }, parse(Packet(2, 2, 7, 1)));
        Assert.Throws<FenlarioException>(() => parse(Packet(2, 0)));
        Assert.Throws<FenlarioException>(() => parse(Packet(2, 3, 7, 1)));
    }
}
