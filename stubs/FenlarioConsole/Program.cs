// Stand-in for the Fenlario Device Connector (fenlario-console) and the headsets behind it, which
// cannot be had here. The SDK starts it exactly as it starts the real helper and talks to it in
// 4-byte little-endian length-prefixed UTF-8 JSON on stdin and stdout.
// - Events: the file named by FENLARIO_CONSOLE_INPUT holds one connector event a line; each line is
//   forwarded as it is read, and lines appended later are forwarded when they appear. An attach line
//   may carry two fields that stay here: "gnp" (the device's GNP profile: type, address, lineStates,
//   children with type, address, pid, name and serialNumber) and "callLockTaken" (another softphone
//   holds the call lock).
// - Actions: every action is noted on stderr, one line each, and answered from the request and the
//   profile: call lock, GNP lock, HID features, and GNP requests on the report 0xFF00/1.
// - It exits when its stdin closes.
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FenlarioConsole;

internal static class Program
{
    private static readonly Stream StdOut = Console.OpenStandardOutput();
    private static readonly Dictionary<string, Device> Devices = new();
    private static readonly Dictionary<string, int> Features = new();

    public static void Main()
    {
        var input = Environment.GetEnvironmentVariable("FENLARIO_CONSOLE_INPUT");
        if (!string.IsNullOrEmpty(input))
            new Thread(() => FollowInput(input)) { IsBackground = true }.Start();

        var stdIn = Console.OpenStandardInput();
        while (ReadFrame(stdIn) is { } json)
        {
            Console.Error.WriteLine($"action: {json}");
            lock (Devices)
                Answer(JsonNode.Parse(json)!.AsObject());
        }
    }

    /// <summary>
    /// Reads the input file like tail -f: whole lines only, waiting for more at its end.
    /// </summary>
    private static void FollowInput(string path)
    {
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        var line = new StringBuilder();
        while (true)
        {
            var c = reader.Read();
            if (c == -1)
            {
                Thread.Sleep(20);
                continue;
            }
            if (c != '\n')
            {
                line.Append((char)c);
                continue;
            }
            var text = line.ToString().Trim();
            line.Clear();
            if (text.Length > 0)
                lock (Devices)
                    Forward(JsonNode.Parse(text)!.AsObject());
        }
    }

    private static void Forward(JsonObject evt)
    {
        var id = (string?)evt["id"];
        switch ((string?)evt["event"])
        {
            case "attach":
                Devices[id!] = new Device(evt, evt["gnp"]?.AsObject(), (bool?)evt["callLockTaken"] ?? false);
                evt.Remove("gnp");
                evt.Remove("callLockTaken");
                break;
            case "detach":
                Devices.Remove(id!);
                break;
        }
        Write(evt);
    }

    private static void Answer(JsonObject action)
    {
        var id = (string?)action["id"];
        Devices.TryGetValue(id ?? "", out var device);
        var featureKey = $"{id}/{action["usagePage"]}/{action["usage"]}";
        switch ((string?)action["action"])
        {
            case "request-call-lock":
                Write(new JsonObject { ["event"] = "response-call-lock", ["id"] = id, ["acquired"] = device is { CallLockTaken: false } });
                break;
            case "request-gnp-lock":
                Write(new JsonObject { ["event"] = "response-gnp-lock", ["token"] = (string?)action["token"] });
                break;
            case "set-hid-feature":
                Features[featureKey] = (int)action["value"]!;
                break;
            case "request-hid-feature":
                Write(new JsonObject { ["event"] = "response-hid-feature", ["token"] = (string?)action["token"], ["value"] = Features.GetValueOrDefault(featureKey) });
                break;
            case "hid-output" when device?.Gnp != null && (int)action["usagePage"]! == 0xFF00 && (int)action["usage"]! == 1:
                var value = action["value"]!;
                var bytes = value is JsonArray array ? array.Select(b => (byte)(int)b!) : new[] { (byte)(int)value };
                foreach (var packet in device.Receive(bytes))
                    Write(new JsonObject { ["event"] = "hid-input", ["id"] = id, ["usagePage"] = 0xFF00, ["usage"] = 1, ["value"] = new JsonArray(packet.Select(b => (JsonNode)(int)b).ToArray()) });
                break;
        }
    }

    private static string? ReadFrame(Stream stream)
    {
        var header = ReadExactly(stream, 4);
        if (header == null)
            return null;
        var body = ReadExactly(stream, BinaryPrimitives.ReadInt32LittleEndian(header));
        return body == null ? null : Encoding.UTF8.GetString(body);
    }

    private static byte[]? ReadExactly(Stream stream, int count)
    {
        var buffer = new byte[count];
        for (var read = 0; read < count;)
        {
            var n = stream.Read(buffer, read, count - read);
            if (n == 0)
                return null;
            read += n;
        }
        return buffer;
    }

    private static void Write(JsonNode evt)
    {
        var body = Encoding.UTF8.GetBytes(evt.ToJsonString());
        lock (StdOut)
        {
            var header = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(header, body.Length);
            StdOut.Write(header);
            StdOut.Write(body);
            StdOut.Flush();
        }
    }
}
