/*
 * Starts the link to the console app, streams its events out, and accepts outgoing actions.
 */
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;

namespace Fenlario.NET.Sdk.Comm
{
    internal interface ITransport
    {
        void Start();

        IObservable<DTOEventBase> ConsoleAppEvent { get; }
        void WriteAction(DTOActionBase action);
    }
}
