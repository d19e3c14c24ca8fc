using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Fenlario.NET.Sdk.Modules.EasyCallControl;

/// <summary>
/// Represents the initial state for a single call control scenario.
/// </summary>
public sealed class SingleInitialState
{
    /// <summary>
    /// Gets a value indicating whether there is an active call.
    /// </summary>
    public bool CallActive { get; }

    /// <summary>
    /// Gets a value indicating whether the call is muted.
    /// </summary>
    public bool IsMuted { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleInitialState"/> class.
    /// </summary>
    /// <param name="callActive">Optional initial value for the call-active bit. Defaults to <c>false</c>.</param>
    /// <param name="isMuted">Optional initial value for the mute bit. Defaults to <c>false</c>.</param>
    /// <exception cref="FenlarioException">
    /// Thrown when <paramref name="isMuted"/> is true while <paramref name="callActive"/> is false.
    /// </exception>
    public SingleInitialState(bool callActive = false, bool isMuted = false)
    {
        CallActive = callActive;
        IsMuted    = isMuted;

        // The check runs after both properties are set. A muted state with no active call is
        // rejected, and every other combination is allowed.
        if (!CallActive && IsMuted)
        {
            throw new FenlarioException(
                                     "Invalid parameter: isMuted cannot be true if callActive is false.",
                                     ErrorType.SdkUsageError);
        }
    }
}
