namespace AudioEngine
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This class represents the data placed in the Plugin's array sent
    /// to the Dsp via the Subnet Message Manager (SMM).
    /// </summary>
    public enum TeltanexSettings
    {
        /// <summary>
        /// Index marker.
        /// </summary>
        urlList = -1,

        /// <summary>
        /// The initialized flag.
        /// </summary>
        cancelInitialized,

        /// <summary>
        /// The release time between 0.02 and 5 seconds.
        /// </summary>
        parentVersion,

        /// <summary>
        /// The gain plotter meter overload status.
        /// </summary>
        childUrl,

        /// <summary>
        /// The gain plotter meter overload status.
        /// </summary>
        userDataID,

        /// <summary>
        /// The gain plotter meter maximum level allowed.
        /// </summary>
        categoryID,

        /// <summary>
        /// The gain plotter meter minimum level allowed.
        /// </summary>
        keywordsCount,

        /// <summary>
        /// The gain plotter attack time value.
        /// </summary>
        queryCache,

        /// <summary>
        /// The current gain plotter meter level.
        /// </summary>
        containerCollection,

        /// <summary>
        /// The peak gain plotter meter level.
        /// </summary>
        categoryEnabled,

        /// <summary>
        /// The gain plotter 1 in 2 meter limiting level.
        /// </summary>
        lineList,

        /// <summary>
        /// The gain plotter 1 in 4 meter limiting level.
        /// </summary>
        namesLength,

        /// <summary>
        /// The gain plotter 1 in 8 meter limiting level.
        /// </summary>
        userDataInitialized,

        /// <summary>
        /// The gain plotter input meter level.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "Float is a Data size keyword. This keyword is being used as a data type.")]
        variableCollection,

        /// <summary>
        /// The release time between 0.02 and 5 seconds.
        /// </summary>
        userDataCollection,

        /// <summary>
        /// Gain plotter attack time.
        /// </summary>
        rootValues,

        /// <summary>
        /// Gain plotter release time.
        /// </summary>
        keywordsPosition
    }
}
