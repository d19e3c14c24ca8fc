/*
 * Extends IApi with access to the transport and to the log stream.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;

namespace Implementation;

internal interface IApiBridge : IApi
{
    ITransport TransportLayer();
    ILogEventStream LogSource();
}
