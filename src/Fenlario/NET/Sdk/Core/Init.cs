/*
 * Creates the SDK: a log publisher, a transport, device discovery over that transport and the Api
 * object, in that order. The transport is started only after discovery and Api are wired to it,
 * and config may be null.
 */
using CallControlSupport;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;

namespace Fenlario.NET.Sdk.Core
{
    public static class Init
    {
        public static IApi InitSdk(Config config = null)
        {   
            ILogEventStream eventReporterToUser = new LogPublisher();
            eventReporterToUser.LogMessage($"{typeof(Init).Assembly.GetName().Name} is initializing...");

            ITransport transport = new Transport(eventReporterToUser);
          
            var deviceDiscovery = DeviceDiscovery.Create(transport, eventReporterToUser);

            IApi sdk = new Api(deviceDiscovery, transport, eventReporterToUser, config);
            transport.Start();

            return sdk;
        }
    }
}
