namespace PRIRORA.IODevice
{
    /// <summary>
    /// Method used to write a redundancy state to the hardware of the given element.
    /// </summary>
    public delegate void SetHardwareRedundancyStatus( IHasConfigurableHardwareRedundancy element, bool status );

    /// <summary>
    /// A device which redundancy can be controlled in the hardware (not just a logical setting).
    /// </summary>
    public interface IHasConfigurableHardwareRedundancy : IHasRedundancy, ICanRequestSetRedundancyEnabledState
    {
        /// <summary>
        /// Notify the device that the given delegate can be used to write redundancy states to the hardware.
        /// </summary>
        /// <param name="value">The method to use to write the state to the hardware.</param>
        void StoreRedundancyEnabledStateSetter( SetHardwareRedundancyStatus value );
    }
}
