namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    ///     Contains information about whether a filter is valid for certain inputs. In this context,
    ///     valid means that an assignment with automation disabled will override any automation
    ///     data to the specified time value.
    /// </summary>
    public class FilterValidity
    {
        /// <summary>
        /// The three flags are fixed at construction, so a validity object never changes and one
        /// instance per section can be shared by every caller.
        /// </summary>
        private readonly bool _startTimeValid;
        private readonly bool _durationValid;
        private readonly bool _switchAtValid;

        /// <summary>
        ///     Prepares a new object containing validity data.
        /// </summary>
        /// <param name="durationValid">Whether or not the assignment has duration.</param>
        /// <param name="startTimeValid">Whether or not the assignment has a start time.</param>
        /// <param name="switchAtValid">
        ///     Whether or not the assignment has a time (in cue) when the
        ///     source switches.
        /// </param>
        public FilterValidity(bool durationValid, bool startTimeValid, bool switchAtValid)
        {
            // The parameter order is duration, start time, switch at, which differs from the field
            // order; callers such as the section table depend on this order.
            _durationValid = durationValid;
            _startTimeValid = startTimeValid;
            _switchAtValid = switchAtValid;
        }

        /// <summary>
        ///     Gets whether or not a filter has a valid start time.
        /// </summary>
        public bool StartTimeValid => _startTimeValid;

        /// <summary>
        ///     Gets whether or not a filter has valid duration.
        /// </summary>
        public bool DurationValid => _durationValid;

        /// <summary>
        ///     Gets whether or not a filter has valid "switch at".
        /// </summary>
        public bool SwitchAtValid => _switchAtValid;

        /// <summary>
        ///     Gets whether it is valid to specify any time at all.
        /// </summary>
        public bool AnyTimeValid => StartTimeValid || DurationValid || SwitchAtValid;
    }
}
