namespace Fenlario.NET.Sdk.Modules.CallControl.Signals;

/// <summary>
/// The type of change that occured from the ICallControlSignal on, compared to the last ICallControlSignal for the specific signal type.
/// </summary>
public enum ValueChangeType
{
    /// <summary>
    /// Absolute on the device, OR on the deviceconnector. This emitted ICallControlSignal was the result of the Value attribute changing.
    /// </summary>
    Absolute,

    /// <summary>
    /// Relative on the device, OR on the deviceconnector.  This emitted ICallControlSignal was the result of a button being pressed, regardless that the Value did not change.
    /// </summary>
    Relative,
}
