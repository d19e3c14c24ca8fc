namespace Fenlario.NET.Sdk.Modules.EasyCallControl {
    using Fenlario.NET.Sdk.ToolsAndHelpers;

    /// <summary>
    /// Represents the initial state of a multi-call session, including the number of ongoing calls, mute status, and hold status.
    /// </summary>
    public sealed class MultiInitialState {
        /// <summary>
        /// Gets the number of ongoing calls.
        /// </summary>
        /// <value>The number of ongoing calls.</value>
        public uint OngoingCalls { get; }

        /// <summary>
        /// Gets a value indicating whether the call is currently muted.
        /// </summary>
        /// <value>
        /// <c>true</c> if the call is muted; otherwise, <c>false</c>.
        /// </value>
        public bool IsMuted { get; }

        /// <summary>
        /// Gets a value indicating whether the call is currently on hold.
        /// </summary>
        /// <value>
        /// <c>true</c> if the call is on hold; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnHold { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="MultiInitialState"/> class.
        /// </summary>
        /// <param name="ongoingCalls">The number of ongoing calls.</param>
        /// <param name="isMuted">Indicates whether the call is muted.</param>
        /// <param name="isOnHold">Indicates whether the call is on hold.</param>
        /// <exception cref="FenlarioException">
        /// Thrown when the state configuration is invalid:
        /// - <paramref name="isMuted"/> cannot be <c>true</c> if <paramref name="ongoingCalls"/> is zero.
        /// - <paramref name="isOnHold"/> cannot be <c>true</c> if <paramref name="ongoingCalls"/> is zero.
        /// </exception>
        public MultiInitialState(uint ongoingCalls = 0,
            bool isMuted = false,
            bool isOnHold = false) {
            // Properties are assigned before validation, and the checks below read IsMuted and
            // IsOnHold from them.
            OngoingCalls = ongoingCalls;
            IsMuted = isMuted;
            IsOnHold = isOnHold;

            // Zero calls with mute or hold is rejected as a usage error. For example, (0, true,
            // false) throws, while (1, true, false) is accepted. No upper limit is checked for
            // ongoingCalls.
            if (ongoingCalls == 0 && this.IsMuted) {
                throw new FenlarioException(message: "Invalid parameter: isMuted cannot be true if ongoingCalls is zero.",
                    type: ErrorType.SdkUsageError);
            }

            if (ongoingCalls == 0 && this.IsOnHold) {
                throw new FenlarioException(message: "Invalid parameter: isOnHold cannot be true if ongoingCalls is zero.",
                    type: ErrorType.SdkUsageError);
            }
        }
    }
}
