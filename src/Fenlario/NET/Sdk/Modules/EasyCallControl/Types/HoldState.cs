/*
 * Hold status, with a separate value for when no call is ongoing.
 */
namespace Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

public enum HoldState
{
    OnHold,
    NotOnHold,
    NoOngoingCalls
}
