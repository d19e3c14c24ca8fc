using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Xunit;

// Every test that starts the SDK sets the stand-in's input file in the environment it hands on.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenlario.NET.Sdk.Tests;

/// <summary>
/// The input file of the device connector stand-in: the connector events it forwards, one a line,
/// and the headset's input reports that a test appends later.
/// </summary>
internal sealed class StandIn
{
    public const string Ready = """{"event":"ready","version":"2.4.1","fenlarioDirectInstalled":true}""";

    private readonly string path = Path.GetTempFileName();

    // Each started SDK keeps three thread-pool threads reading and writing its helper's streams, so
    // the pool must not have to grow slowly while one test process starts many of them.
    static StandIn() => ThreadPool.SetMinThreads(200, 200);

    public StandIn(params string[] lines)
    {
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable("FENLARIO_CONSOLE_INPUT", path);
    }

    public IApi Start(Config config = null) => Init.InitSdk(config);

    /// <summary>
    /// Starts the SDK on these lines and waits for the one device they attach.
    /// </summary>
    public static async Task<(StandIn Input, IApi Api, IDevice Device)> Attached(params string[] lines)
    {
        var input = new StandIn(lines);
        var api = input.Start();
        var device = Assert.Single(await Next(api.DeviceList, list => list.Count == 1));
        return (input, api, device);
    }

    public void Append(string line) => File.AppendAllText(path, line + "\n");

    /// <summary>
    /// Presses or releases a headset button: an input report on the call-control page 0xFF30.
    /// </summary>
    public void Press(string id, int usage, int value) =>
        Append($$"""{"event":"hid-input","id":"{{id}}","usagePage":65328,"usage":{{usage}},"value":[{{value}}]}""");

    /// <summary>
    /// A headset with the call-control usages, a GNP report of 32 bytes and, when given, a GNP profile.
    /// </summary>
    public static string Headset(string id, string serial, string gnp = null, bool callLockTaken = false) =>
        Attach(id, 0x0B0E, 0x245A, "Test Headset", serial, CallControlUsages, gnp, callLockTaken);

    public static string Attach(string id, int vid, int pid, string name, string serial, string descriptor, string gnp = null, bool callLockTaken = false) =>
        $$"""{"event":"attach","id":"{{id}}","vid":{{vid}},"pid":{{pid}},"name":"{{name}}","serialNumber":"{{serial}}","descriptor":[{{descriptor}}]{{(gnp == null ? "" : ",\"gnp\":" + gnp)}},"callLockTaken":{{(callLockTaken ? "true" : "false")}}}""";

    public static string Usage(int page, int usage, string reportType, string valueType = "absolute", int size = 1) =>
        $$"""{"usagePage":{{page}},"usage":{{usage}},"reportType":"{{reportType}}","valueType":"{{valueType}}","reportSize":{{size}}}""";

    public const string HeadsetGnp = """{"type":1,"address":1,"lineStates":[7]}""";

    public static readonly string GnpUsages = string.Join(",", Usage(0xFF00, 1, "output", size: 32), Usage(0xFF00, 1, "input", size: 32));

    public static readonly string CallControlUsages = string.Join(",",
        Usage(0xFF40, 23, "output"), Usage(0xFF40, 24, "output"), Usage(0xFF40, 32, "output"), Usage(0xFF40, 33, "output"),
        Usage(0xFF30, 0x20, "input"), Usage(0xFF30, 0x2F, "input", "relative"), Usage(0xFF30, 0x21, "input", "relative"),
        Usage(0xFF30, 0xFFFD, "input", "relative"), GnpUsages);

    /// <summary>
    /// Keeps every value a stream emits, as a softphone that shows the state would see them.
    /// </summary>
    public static List<T> Record<T>(IObservable<T> source)
    {
        var values = new List<T>();
        source.Subscribe(value => { lock (values) values.Add(value); });
        return values;
    }

    /// <summary>
    /// Waits for the first item that matches, failing the test after ten seconds.
    /// </summary>
    public static Task<T> Next<T>(IObservable<T> source, Func<T, bool> match = null) =>
        source.FirstAsync(match ?? (_ => true)).ToTask().WaitAsync(TimeSpan.FromSeconds(10));
}
