using App.CallControl;

namespace CallControlSupport;

/// <summary>
/// Returns the controllers for one connection; each method name does not match the type it returns.
/// </summary>
internal interface IServiceAccessors
{
    CallController GetCallControl();
    MuteController GetCallSignals();
    IncomingCallController GetRegistration();
    HoldController GetChannel();
    HoldController2 GetDiscovery();
    CallStateCoordinator GetConfig();
    ILifecycleEvents GetLifecycle();
}
