/*
 * Requests and releases named locks over a transport by writing lock actions, then matching the
 * tokens that come back in acquired-lock events. The constructor builds one shared stream of
 * acquired tokens. Each Acquire call tags its request with a fresh token and filters that stream
 * for it, while Release just writes the release action.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;
using CallControlSupport;

namespace App.CallControl
{
    internal class GnpLockChannel : IKeyValueStore
    {
        private readonly IObservable<string> _tokens;
        private readonly ITransport _transport;

        public GnpLockChannel(ITransport transport)
        {
            _transport = transport;
            // The shared stream replays the last token it saw, so a caller that subscribes to
            // Acquire's result after the action has been written can still receive the reply,
            // provided no other token arrived in between.
            _tokens = ObservableOperators.ShareReplayAndConnect(_transport.ConsoleAppEvent.OfType<DTOEventGnpLockAcquired>().Select(e => e.Token), 1);
        }

        public IObservable<string> Acquire(string id)
        {
            // A new GUID per call lets the reply be told apart from replies to any other Acquire.
            var newToken = Guid.NewGuid().ToString();

            var action = new DTOActionGNPLock { Id = id, Token = newToken };

            // Emits the matching token once and completes; no timeout is applied, so if no
            // matching event arrives it never completes.
            var result =_tokens.Where(token => token == newToken).Take(1);

            _transport.WriteAction(action);

            return result;
        }

        /// <summary>
        /// Releases the lock named by id; the token must be the one Acquire returned.
        /// </summary>
        public void Release(string id, string token)
        {
            var action = new DTOActionGNPRelease { Id = id, Token = token };
            _transport.WriteAction(action);
        }
    }
}
