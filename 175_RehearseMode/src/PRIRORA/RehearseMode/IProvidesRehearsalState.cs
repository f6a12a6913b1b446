namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// Provides the Rehearse Mode state.
    /// </summary>
    public interface IProvidesRehearsalState
    {
        /// <summary>
        /// Gets a value indicating whether Rehearse Mode is engaged.
        /// </summary>
        bool RehearseModeEngaged { get; }
    }
}
