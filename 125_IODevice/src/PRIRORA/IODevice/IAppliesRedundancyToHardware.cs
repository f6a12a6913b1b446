namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface that driver classes implement to indicate that the device controls redundancy within the hardware.
    /// 
    /// This is as opposed to the 'standard' behaviour of hosting logic taking care of that aspect.
    /// </summary>
    public interface IAppliesRedundancyToHardware
    {
        /// <summary>
        /// The number of redundant status tests that need to be obtained from the host.
        /// </summary>
        int NumReportedStatuses { get; }

        /// <summary>
        /// The number of redundant status states that will be set to the device.
        /// </summary>
        int NumSettableStates { get; }

        /// <summary>
        /// Flag to indicate whether redundancy states supplied over the network are to be taken
        /// as a single array or as a pair-wise array.
        /// </summary>
        /// <remarks>
        /// E.g. an array of { secondary0, primary0, secondary1, primary1 } would be considered to be a pairwise map.
        /// </remarks>
        bool SetsRedundancyInPairs { get; }

        /// <summary>
        /// Obtain a pair of indices to be used the primary/single and secondary redundancy indices when filtering
        /// redundancy statuses from the network.
        /// </summary>
        /// <param name="index">A source index and the pairs available.  Must be less than PairCount</param>
        /// <returns>The redundancy indices to use used for subscribing to.</returns>
        PrimarySecondaryPortIndicesPair GetPrimarySecondaryPortIndicesPair( int index );

        /// <summary>
        /// Apply this device's redundancy states to the hardware.
        /// </summary>
        /// <param name="redundantStates"></param>
        /// <remarks>
        /// Count <paramref name="redundantStates"/> if <see cref="SetsRedundancyInPairs"/> is false, apply directly to hardware
        /// State count should be double the number of source ports.
        /// The actual redundancy to the hardware will need to be determined by the implementer.
        /// </remarks>
        void ApplyRedundantStatesToHardware( bool[] redundantStates );
    }

    /// <summary>
    /// Interface for devices that accept requests to change their redundancy enabled state.
    /// </summary>
    public interface ICanRequestSetRedundancyEnabledState
    {
        /// <summary>
        /// Inform the device that the user is interested in setting redundancy to the supplied state; the device
        /// may take this request into account in accordance with its status.
        /// </summary>
        /// <param name="redundancyEnabled"></param>
        /// <returns>True if the device has accepted the redundancy state, false otherwise</returns>
        bool RequestSetRedundancyEnabled( bool redundancyEnabled );
    }
}
