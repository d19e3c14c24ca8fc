/*
 * Runs the fenlario-console helper as a child process and talks to it over its standard streams.
 * Start launches it and begins three background loops: one reads length-prefixed JSON events from
 * stdout and publishes them on ConsoleAppEvent, one drains actions queued by WriteAction into
 * stdin, and one turns stderr lines into log messages. WriteAction only serializes and enqueues,
 * so actions queued before Start simply wait until the writer loop takes them.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using CallControlSupport;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Fenlario.NET.Sdk.Comm
{
    internal class Transport : ITransport
    {
        private readonly ILogEventStream logger;
        /// <summary>
        /// Only the stdout reader loop feeds this subject, so subscribers receive events on that
        /// background thread.
        /// </summary>
        private readonly ISubject<DTOEventBase> events = new Subject<DTOEventBase>();

        public IObservable<DTOEventBase> ConsoleAppEvent => events;
        private readonly ActionSerializer actionSerializer;
        private readonly EventDeserializer eventDeserializer;
        /// <summary>
        /// Queue between WriteAction callers and the single writer loop, so callers never block on
        /// the write to stdin.
        /// </summary>
        private readonly BlockingCollection<string> toConsoleApp = new();

        public Transport(ILogEventStream logger)
        {
            this.logger = logger;
            actionSerializer = new ActionSerializer();
            eventDeserializer = new EventDeserializer(logger);
        }

        public void WriteAction(DTOActionBase action)
        {
            string data = actionSerializer.Serialize(action);
            toConsoleApp.Add(data);
        }

        /// <summary>
        /// Each loop runs on its own task. Launch failures arrive as FenlarioException and are
        /// logged, then rethrown, while errors inside the loops are only logged.
        /// </summary>
        public void Start()
        {
            try
            {
                var (stdOut, stdIn, stdErr, logStdErrAsSdkLog) = SpawnConsoleApp();

                Task.Factory.StartNew(() =>
                {
                    EmitEventsFromConsoleApp(stdOut.BaseStream);
                });

                Task.Factory.StartNew(() =>
                {
                    SendActionsToConsoleApp(stdIn.BaseStream);
                });

                // On Linux, stderr lines are logged at Debug; on the other platforms they are
                // logged as errors.
                var logLevel = logStdErrAsSdkLog ? LogLevel.Debug : LogLevel.Error;
                Task.Factory.StartNew(() =>
                {
                    StdErrLogger(stdErr, logLevel);
                });
            }
            catch (FenlarioException je)
            {
                LogExtensions.LogException(logger, je, StackLayer.NetLib);
                throw;
            }
        }

        private void EmitEventsFromConsoleApp(Stream consoleAppStdOut)
        {
            try
            {
                // Runs until a read or a deserialize throws; the catch then logs the error and the
                // loop ends, so no more events are published. A null result is never published.
                while (true)
                {
                    var data = InputOutputReader.ReadLengthPrefixedJsonFromStream(consoleAppStdOut);
                    var dtoEvent = eventDeserializer.Deserialize(data);
                    if (dtoEvent != null)
                        events.OnNext(dtoEvent);
                }
            }
            catch (Exception e)
            {
                LogExtensions.LogMessage(logger, e.ToString(), LogLevel.Error, StackLayer.NetLib);
            }
        }

        private void SendActionsToConsoleApp(Stream consoleAppStdIn)
        {
            try
            {
                while (true)
                {
                    // Each action is written as one framed message; if a write fails this loop
                    // ends and later actions stay in the queue unsent.
                    var data = toConsoleApp.Take(); //this blocks and waits for items
                    InputOutputReader.WriteLengthPrefixedJsonToStream(data, consoleAppStdIn);
                }
            }
            catch (Exception e)
            {
                LogExtensions.LogMessage(logger, e.Message, LogLevel.Error, StackLayer.NetLib);
            }
        }

        private void StdErrLogger(StreamReader consoleAppStdErr, LogLevel logLevel)
        {
            try
            {
                while (true)
                {
                    // Helper output is logged under the NativeConsole layer, apart from this
                    // class's own NetLib errors.
                    var stdErr = InputOutputReader.ReadErrorFromStdErrStream(consoleAppStdErr);
                    if (!string.IsNullOrEmpty(stdErr))
                        LogExtensions.LogMessage(logger, stdErr, logLevel, StackLayer.NativeConsole);
                }
            }
            catch (Exception e)
            {
                LogExtensions.LogMessage(logger, e.ToString(), LogLevel.Error, StackLayer.NetLib);
            }
        }

        private static (StreamReader StdOut, StreamWriter StdIn, StreamReader StdErr, bool LogStdErrAsSdkLog)
            SpawnConsoleApp()
        {
            var (consoleAppPath, logErrAsSdkLog) = GetOsSpecificConsoleAppInfo();

            // Checked before launch so that a missing binary gives an InitError naming the path
            // rather than a process start failure.
            if (!File.Exists(consoleAppPath))
            {
                throw new FenlarioException(
                    $"The Fenlario Device Connector (fenlario-console) was not found in {consoleAppPath}.\nMake sure your build copies the executable correctly.",
                    ErrorType.InitError);
            }

            try
            {
                // Shell execute must be off for stream redirection, and all three standard streams
                // are redirected so the loops in Start can use them.
                var psi = new ProcessStartInfo
                {
                    FileName = consoleAppPath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                };

                var proc = new Process
                {
                    StartInfo = psi,
                };

                proc.Start();
                // The Process object is not kept; only its three streams and the stderr log flag
                // are returned.
                return (proc.StandardOutput, proc.StandardInput, proc.StandardError, logErrAsSdkLog);
            }
            catch (Exception e)
            {
                throw new FenlarioException(
                    $"Something went wrong with initializing the Fenlario Device Connection (fenlario-console). Full exception: {e}.",
                    ErrorType.InitError);
            }
        }

        /// <summary>
        /// Picks the helper path under the assembly location by OS, for example
        /// location/win32/fenlario-console.exe on Windows. The bool is true only on Linux, and any
        /// other OS throws an InitError.
        /// </summary>
        private static (string, bool) GetOsSpecificConsoleAppInfo()
        {
            var location = AssemblyPathHelper.GetAssemblyPath<IAppPaths>(paths => paths.GetTag());

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return (Path.Combine(location, "linux", "fenlario-console"), true);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return (Path.Combine(location, "darwin", "fenlario-console"), false);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return (Path.Combine(location, "win32", "fenlario-console.exe"), false);

            throw new FenlarioException("Unsupported OS", ErrorType.InitError);
        }
    }
}
