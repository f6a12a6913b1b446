namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// The strength of a particular <see cref="Resolution"/>, which is the fundamental constituent used to compute a <see cref="DeviceConfidence"/>.
    /// </summary>
    public enum ResolutionStrength
    {
        /// <summary>
        /// No match on the qualification criteria could be made.
        /// </summary>
        None = 0,

        /// <summary>
        /// A match could be made, but there may be ambiguity that may require additional resolutions to disambiguate, because the match was only based on a
        /// device and/or network Name filter.
        /// </summary>
        Weak = 1,

        /// <summary>
        /// A match could be made on all associated filters: they varied from the expected setup and either another or no device stands a chance of
        /// additionally matching on all the same criteria as this device perfectly does.
        /// </summary>
        Strong = 2,

        /// <summary>
        /// There are closely competiting matches - two or more which exceed the value of Weak but which none exceeds Strong, such that a resolution of maximal strength
        /// can't be achieved and intervention is required.
        /// </summary>
        Indeterminate = 3
    }
}
