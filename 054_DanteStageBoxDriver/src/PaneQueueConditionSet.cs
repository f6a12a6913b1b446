namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.NetworkTypes.Control;
    using PRIRORA.TempestDante.IODevice.Control;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class DestInput.
    /// </summary>
    internal abstract class PaneQueueConditionSet : IProvidesAnalogueGainConditioning
    {
        #region IProvidesAnalogueInputGainConditioning Members

        /// <summary>
        /// Gets the auto pad enable.
        /// </summary>
        /// <value>The auto pad enable.</value>
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        /// <summary>
        /// Gets the nominal operating level.
        /// </summary>
        /// <value>The nominal operating level.</value>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Not yet implemented")]
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
        {
            // Reading this through the interface always throws NotSupportedException, so callers
            // that may reach this type must not ask for the operating level.
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
