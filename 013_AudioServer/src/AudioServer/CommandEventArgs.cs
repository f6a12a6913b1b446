using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Boolean function to switch the display of signal metering from path output
    /// or a meter stub.
    /// </summary>
    internal class CommandEventArgs : DiskConverter, StreamStack
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandEventArgs" /> class.
        /// </summary>
        /// <param name="functionId">The block ID for this function.</param>
        /// <param name="assignerGroup">The assigner group to add this function to.</param>
        /// <param name="xPosition">The x position for the assigner for this function.</param>
        /// <param name="yPosition">The y position for the assigner for this function.</param>
        /// <param name="assignerNames">The strings to use as the assigner data.</param>
        /// <param name="defaultValue">The default value to use for this function.</param>
        /// <param name="settings">The settings block that owns this function.</param>
        public CommandEventArgs(string functionId, AssignerRegularity assignerGroup, int xPosition, int yPosition, string[] assignerNames, BoolValueEventArgs defaultValue, AspectInvoker settings) : base(functionId, assignerGroup, xPosition, yPosition, assignerNames, defaultValue, settings)
        {
        }

        #region Public Functions

        /// <summary>
        /// Gets a value indicating whether this function is on and the owning settings block is live.
        /// </summary>
        public override bool ClearControl
        {
            get
            {
                // Effective only when the base condition and the owning settings block are both
                // live.
                return base.ClearControl && nextLine.ExitVector;
            }
        }

        /// <summary>
        /// Refreshes the hardware.
        /// </summary>
        void StreamStack.PublishGroup()
        {
            // Re-sends so the live-gated value is applied after live state changes.
            base.RefreshHardware();
        }

        #endregion
    }
}
