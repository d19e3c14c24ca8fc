/*
 * Each getter hands out one collaborator by type. GetSwapController returns HoldController2, which
 * is separate from the HoldController that GetHoldController returns, and GetLifecycle returns the
 * disconnect state as ILifecycleEvents.
 */
using App.CallControl;

namespace CallControlSupport;

/// <summary>
/// Returns the controllers for one connection.
/// </summary>
internal interface IServiceAccessors
{
    CallController GetCallController();
    MuteController GetMuteController();
    IncomingCallController GetIncomingCallController();
    HoldController GetHoldController();
    HoldController2 GetSwapController();
    CallStateCoordinator GetStateCoordinator();
    ILifecycleEvents GetLifecycle();
}
