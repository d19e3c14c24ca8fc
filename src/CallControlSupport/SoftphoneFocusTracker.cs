/*
 * Tracks whether the softphone is in focus and registers the app's identity over the transport.
 * Focus comes from in-focus events on the console app event stream, starting as false and
 * replaying the latest value to new subscribers. Registration derives a name-based GUID from the
 * partner key and app id and sends it with a display name.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Comm.Helpers;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;

namespace CallControlSupport
{
    internal class SoftphoneFocusTracker
    {
        private readonly IObservable<bool> hasFocus;
        private readonly ITransport transport;
        private readonly ILogEventStream logger;

        public IObservable<bool> GetSoftphoneInFocus() => hasFocus;

        public SoftphoneFocusTracker(ITransport transport, ILogEventStream logger)
        {
            this.transport = transport;
            this.logger = logger;
            // A replay size of 1 lets late subscribers, such as sessions created later, start from
            // the current focus instead of waiting for the next event.
            hasFocus = ObservableOperators.ShareReplayAndConnect(transport
                .ConsoleAppEvent
                .OfType<DTOEventSoftphoneInFocus>()
                .Select(focus => focus.InFocus)
                .StartWith(false), 1);
        }

        public void RegisterWithFenlarioDirect(Config? config = null)
        {
            // Both keys are required; a missing one logs a warning and skips registration without
            // throwing.
            if (config?.PartnerKey == null)
            {
                LogExtensions.LogMessage(logger, "Unable to register with Fenlario Direct: PartnerKey missing in Config.", LogLevel.Warning, StackLayer.NetLib);
                return;
            }

            if (config?.AppId == null)
            {
                LogExtensions.LogMessage(logger, "Unable to register with Fenlario Direct: AppId missing in Config.", LogLevel.Warning, StackLayer.NetLib);
                return;
            }


            // The keys are joined with no separator, so the same config always yields the same id.
            var hashKey = config.PartnerKey + config.AppId;
            var id = GuidFactory.FromName(GuidFactory.SoftphoneNamespace, hashKey);
            var appName = string.IsNullOrEmpty(config.AppName) ? config.AppId : config.AppName;

            if (string.IsNullOrEmpty(config.AppName))
            {
                LogExtensions.LogMessage(logger, "AppName missing in Config. Falling back to use AppId as AppName.", LogLevel.Warning, StackLayer.NetLib);
            }

            var action = new DTOActionSetSoftphoneInfo(id.ToString(), appName);
            transport.WriteAction(action);
        }
    }
}
