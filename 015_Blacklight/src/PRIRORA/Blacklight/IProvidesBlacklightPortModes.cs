namespace PRIRORA.Blacklight
{
    /// <summary>
    /// This interface describes what an IBlacklightPort can do regarding BlacklightPortModes
    /// </summary>
    public interface IProvidesBlacklightPortModes
    {
        /// <summary>
        /// The mode asked for, which may differ from ConfiguredBlacklightPortMode until
        /// configuration has been applied.
        /// </summary>
        IProvidesBlacklightPortMode RequestedBlacklightPortMode { get; }
        IProvidesBlacklightPortMode ConfiguredBlacklightPortMode { get; }
    }
}
