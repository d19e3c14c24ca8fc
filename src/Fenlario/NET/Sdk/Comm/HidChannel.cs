/*
 * Gives one device on a shared transport a HID interface: input reports, output reports, feature
 * get and set, and descriptor lookup. Each outgoing action is tagged with the device's transport
 * id. Input is filtered from the transport's event stream by that same id. Feature reads are
 * matched to their reply by a fresh token rather than by id. The descriptor list is kept as given
 * and only searched, never changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;

namespace Fenlario.NET.Sdk.Comm
{
    internal class HidChannel : IHidChannel
    {
        private readonly string transportId;
        private readonly ITransport transport;

        public List<HidUsage> Descriptor { get; }

        public IObservable<HidReport> Input { get; }

        public HidChannel(IConnectionId connectionId, List<HidUsage> descriptor, ITransport transport)
        {            
            transportId = connectionId.TransportId;
            this.transport = transport;            
            Descriptor = descriptor;

            // Only HID input events whose id equals this device's transport id are turned into
            // reports.
            Input = transport.ConsoleAppEvent.OfType<DTOEventHIDInput>().Where(x => x.Id == transportId).Select(HidReport.Deserialize);
        }

        public void Output(int usagePage, int usage, byte[] values)
        {
            var action = new DTOActionHIDOutput { Id = transportId, UsagePage = usagePage, Usage = usage, Value = values };            
            transport.WriteAction(action);
        }

        public IObservable<int> GetFeatureReport(int usagePage, int usage)
        {
            // A new GUID per call lets concurrent reads of the same usage each receive their own
            // reply.
            var token = System.Guid.NewGuid().ToString();
            var action = new DTOActionHIDGetFeature { Id = transportId, Token = token, UsagePage = usagePage, Usage = usage };
            // The reply listener is set up before the action is written, so a reply that arrives
            // at once is not lost. Take(1) ends the result after the first value.
            var result = ObservableOperators.ShareLastAndConnect(transport.ConsoleAppEvent.OfType<DTOEventHIDFeatureValue>().Where(e => e.Token == token).Select(e => e.Value).Take(1));

            transport.WriteAction(action);
            return result;
        }

        public void SetFeatureReport(int usagePage, int usage, byte value)
        {
            var action = new DTOActionHIDSetFeature { Id = transportId, UsagePage = usagePage, Usage = usage, Value = value };
            transport.WriteAction(action);
        }

        public HidUsage FindDescriptor(int usagePage, int usage, ReportType type)
        {
            // List.Find returns the first usage matching page, usage and report type, or the
            // type's default value when none matches.
            return Descriptor.Find(d => d.UsagePage == usagePage && d.Usage == usage && d.ReportType == type);
        }

    }
}
