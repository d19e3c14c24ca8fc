namespace Fenlario.NET.Sdk.Modules.CallControl.Signals;

/// <summary>
/// A signal from the device.
/// </summary>
public interface ICallControlSignal
{
    /// <summary>
    /// Represents the type of the signal. 
    /// </summary>
    public SignalType Type { get; }

    /// <summary>
    /// Represents wheter the signal is Active ( true ) or not Active ( false ).
    /// </summary>
    public bool Value { get; }

    /// <summary>
    /// Represent wheter the signal is an Absolute or Relative signal. Absolute signals should be checked for the Value property, otherwise you will answer to the same button multiple times. 
    /// </summary>
    public ValueChangeType ValueChangeType { get; }

    /// <summary>
    /// Restated here so that implementations provide their own text.
    /// </summary>
    public string ToString();
}
