using System.Text;
using System.Text.Json.Nodes;

namespace FenlarioConsole;

/// <summary>
/// One attached device of the stand-in. Its GNP profile answers the requests sent to its own
/// address and, for a dongle, to the addresses of the children behind it.
/// </summary>
internal sealed class Device
{
    // Packet types, commands and subcommands of the GNP packets that the SDK sends.
    private const byte Event = 0, Request = 1, Response = 2;
    private const byte Read = 2, ReadWrite = 7, Configuration = 13, Nack = 254;
    private const byte IntValue = 0, SupportedFeatures = 1, StringValue = 2, Type = 16, Flag = 17, Text = 34;

    private readonly List<JsonObject> targets = new();
    private readonly Dictionary<int, byte> lineStates = new();
    private readonly List<byte> buffer = new();
    private readonly int reportSize;
    private readonly int address;

    public JsonObject? Gnp { get; }

    public bool CallLockTaken { get; }

    public Device(JsonObject attach, JsonObject? gnp, bool callLockTaken)
    {
        Gnp = gnp;
        CallLockTaken = callLockTaken;
        reportSize = attach["descriptor"]!.AsArray()
            .Where(u => (int)u!["usagePage"]! == 0xFF00 && (int)u["usage"]! == 1)
            .Select(u => (int)u!["reportSize"]!)
            .FirstOrDefault(64);
        if (gnp == null)
            return;
        address = (int)gnp["address"]!;
        // The device itself answers with the name, pid and serial number of its attach event.
        var self = new JsonObject { ["pid"] = (int)attach["pid"]!, ["name"] = (string?)attach["name"], ["serialNumber"] = (string?)attach["serialNumber"] };
        foreach (var field in gnp.Where(f => f.Key != "children"))
            self[field.Key] = field.Value?.DeepClone();
        targets.Add(self);
        targets.AddRange(Children);
    }

    private IEnumerable<JsonObject> Children => Gnp?["children"]?.AsArray().Select(c => c!.AsObject()) ?? [];

    /// <summary>
    /// Collects one HID output chunk; once a whole packet is there, returns the input reports that
    /// answer it.
    /// </summary>
    public IEnumerable<byte[]> Receive(IEnumerable<byte> chunk)
    {
        buffer.AddRange(chunk);
        if (buffer.Count < 6 || buffer.Count < (buffer[3] & 63))
            return [];
        var packet = buffer.ToArray();
        buffer.Clear();
        return Handle(packet).SelectMany(ToReports).ToList();
    }

    /// <summary>
    /// Header: destination, source, sequence, type (top two bits) with the length counting the
    /// header (low six bits), command, subcommand; the payload follows.
    /// </summary>
    private IEnumerable<byte[]> Handle(byte[] p)
    {
        byte destination = p[0], source = p[1], sequence = p[2], command = p[4], subcommand = p[5];
        var type = p[3] >> 6;
        var payload = p[6..(p[3] & 63)];

        // The configuration write makes a dongle announce every device behind it.
        if (type == Event && command == Configuration && destination == address)
            foreach (var child in Children)
                yield return Packet(0, (byte)address, 0, Event, Configuration, 1, [(byte)(int)child["type"]!, (byte)(int)child["address"]!]);

        var target = targets.FirstOrDefault(t => (int)t["address"]! == destination);
        if (type != Request || target == null)
            yield break;
        var answer = Reply(target, command, subcommand, payload);
        yield return answer == null
            ? Packet(source, destination, sequence, Response, Nack, command, [])
            : Packet(source, destination, sequence, Response, command, subcommand, answer);
    }

    private byte[]? Reply(JsonObject target, byte command, byte subcommand, byte[] payload)
    {
        var states = target["lineStates"]?.AsArray().Select(s => (byte)(int)s!).ToArray() ?? [];
        var targetAddress = (int)target["address"]!;
        switch (command, subcommand)
        {
            case (Read, Type):
                return [1, (byte)(int)target["type"]!];
            case (Read, IntValue):
                var pid = (int)target["pid"]!;
                return [(byte)pid, (byte)(pid >> 8)];
            case (Read, StringValue):
                return LengthPrefixed((string)target["name"]!);
            case (Read, Text):
                return LengthPrefixed((string)target["serialNumber"]!);
            case (Read, SupportedFeatures):
                return [(byte)states.Length, .. states];
            case (ReadWrite, Flag):
                if (payload.Length > 0)
                    lineStates[targetAddress] = payload[0];
                return [lineStates.GetValueOrDefault(targetAddress)];
            default:
                return null;
        }
    }

    private static byte[] LengthPrefixed(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        return [(byte)bytes.Length, .. bytes];
    }

    private static byte[] Packet(byte destination, byte source, byte sequence, byte type, byte command, byte subcommand, byte[] payload)
        => [destination, source, sequence, (byte)((type << 6) + payload.Length + 6), command, subcommand, .. payload];

    /// <summary>
    /// Input reports have the report's full size, so the last chunk is padded with zeros.
    /// </summary>
    private IEnumerable<byte[]> ToReports(byte[] packet)
    {
        for (var start = 0; start < packet.Length; start += reportSize)
        {
            var report = new byte[reportSize];
            Array.Copy(packet, start, report, 0, Math.Min(reportSize, packet.Length - start));
            yield return report;
        }
    }
}
