/*
 * Says whether accepting an incoming call holds or ends the current call.
 */
namespace Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

public enum AcceptIncomingCallBehavior
{
    HoldCurrent,
    EndCurrent
}
