/*
 * Manages exclusive use of the call-control device. AcquireLockAsync asks the device for its call
 * lock once and throws a usage error when another application holds it. The two release methods
 * give the lock back. The held flag is the only state kept here. ReleaseLock frees the lock only
 * when the inherited current state shows no calls, while ReleaseLockIfHeld frees it whenever the
 * flag is set.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace App.CallControl
{
    internal class CallLockManager : CallStateBase
    {
        /// <summary>
        /// Set by a successful acquire, or when acquiring throws; cleared by either release method.
        /// </summary>
        private bool _isCallLocked;
        private readonly ICallControl _deviceController;

        private readonly ILogEventStream _logger;

        public CallLockManager(ICallControl deviceController, BehaviorSubject<CallControlSnapshot> controllerContext, ILogEventStream logger)
            : base(controllerContext)
        {
            _deviceController = deviceController;
            _logger = logger;
        }

        public async Task AcquireLockAsync()
        {
            // Once the lock is held, further calls return without asking the device again.
            if (_isCallLocked)
            {
                return;
            }

            try
            {
                _isCallLocked = await _deviceController.TakeCallLock();
            }
            catch (Exception e)
            {
                // If TakeCallLock throws, the error is logged as a warning and the lock counts as
                // held, so the caller gets no exception.
                _isCallLocked = true;
                LogExtensions.LogMessage(_logger, e.Message, LogLevel.Warning, StackLayer.NetLib);
            }

            if (!_isCallLocked)
            {
                throw new FenlarioException("Device is used by another softphone. Only one application can use the device at a time.", ErrorType.SdkUsageError);
            }
        }

        public void ReleaseLock()
        {
            // When calls remain, neither the device nor the flag changes.
            if (currentState.GetCallCount() == 0)
            {
                _deviceController.ReleaseCallLock();
                _isCallLocked = false;
            }
        }

        public void ReleaseLockIfHeld()
        {
            // Unlike ReleaseLock, this ignores the call count.
            if (_isCallLocked)
            {
                _deviceController.ReleaseCallLock();
                _isCallLocked = false;
            }
        }
    }
}
