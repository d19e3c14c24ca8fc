/*
 * Represents one device connection. It holds its id, type, HID channel, request channel,
 * disconnect signal and an optional parent connection, all fixed at construction. The device is
 * the one mutable part: AttachDevice links it after construction and refuses to swap it for a
 * different one. IsEqual matches connections by id, and ToString includes the parent chain.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using CallControlSupport;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Comm.Helpers;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace ConnectionModels
{
    internal class Connection : IConnectionBridge, IConnection, IDisconnectable
    {
        private readonly ConnectionType _type;
        private readonly IConnectionId _id;
        /// <summary>
        /// Not readonly because AttachDevice assigns it after the connection already exists.
        /// </summary>
        private IDevice _device;
        private readonly IHidChannel _hidChannel;
        private readonly IObservableRequestor _requests;
        private readonly IConnection _parentConnection;
        private readonly IObservable<Unit> _onDisconnect;

        public ConnectionType Type => _type;

        public IConnectionId Id => _id;

        public IDevice Device
        {
            get => _device;
            private set => _device = value;
        }

        public IHidChannel HidChannel => _hidChannel;
        public IObservableRequestor Requests => _requests;

        public IConnection ParentConnection => _parentConnection;

        public IObservable<Unit> OnDisconnect => _onDisconnect;

        public Connection(
            IConnectionId id,
            ConnectionType type,
            IHidChannel hidChannel,
            IObservableRequestor requests,
            IObservable<Unit> onDisconnect,
            IConnection parentConnection
            )
        {
            _id = id;
            _type = type;
            _hidChannel = hidChannel;
            _onDisconnect = onDisconnect;
            _parentConnection = parentConnection;
            _requests = requests;
        }

        public void AttachDevice(IDevice device)
        {
            // Attaching the same device instance again is allowed and changes nothing. A different
            // device causes an UnexpectedError that names both ids.
            if (Device != null && Device != device)
            {
                throw new FenlarioException(
                    $"Connection (ID {Id.ToString()}) already has had its device (ID {Device.Id.ToString()}) linked.",
                    ErrorType.UnexpectedError);
            }
            _device=device;
        }

        /// <summary>
        /// Static factory that passes its arguments to the constructor unchanged.
        /// </summary>
        public static Connection Create(IConnectionId id, ConnectionType connectionType,
            IHidChannel hidChannel,
            IObservableRequestor requests,
            IObservable<Unit> onDisconnect,
            IConnection parentConnection)
        {
            return new Connection(id, connectionType, hidChannel, requests, onDisconnect, parentConnection);
        }

        /// <summary>
        /// Matches any IConnection whose Id is equal by that id type's Equals, so two separate
        /// objects for the same id count as one.
        /// </summary>
        public bool IsEqual(IDisconnectable obj)
        {
            return obj is IConnection connection
                   && Id.Equals(connection.Id);
        }

        public override string ToString()
        {
            string parent = "";
            // With a parent, the text nests, for example "Connection: Id: a, Type: T,
            // ParentConnection: Id: b, Type: U".
            if (ParentConnection != null)
            {
                parent = $", Parent{ParentConnection.ToString()}";
            }
            return $"Connection: Id: {Id.ToString()}, Type: {Type.ToString()}{parent}";
        }
    }
}
