namespace AudioEngine
{
    /// <summary>
    /// This class defines the offset of each type of data placed in the array to be sent to the DSP.
    /// </summary>
    internal enum PluginSerializer
    {
        /// <summary>
        /// The index row indicator.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type.")]
        urlList = 0,

        /// <summary>
        /// The bypass value.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "BOOL is a Data size keyword. This keyword is being used as a data type.")]
        cancelInitialized = 1,

        /// <summary>
        /// The release time between 0.02 and 5 seconds.
        /// </summary>
        parentVersion = 2,

        /// <summary>
        /// The gain plotter meter overload status.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "Double is a floating point number that is being used as a type.")]
        childUrl = 3,

        /// <summary>
        /// The gain plotter meter overload status.
        /// </summary>
        userDataID = 4,

        /// <summary>
        /// The gain plotter meter maximum level allowed.
        /// </summary>
        categoryID = 5,

        /// <summary>
        /// The gain plotter meter minimum level allowed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "Float is a Data size keyword. This keyword is being used as a data type.")]
        keywordsCount = 6,

        /// <summary>
        /// Gain plotter attack time.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "Float is a floating point number that is being used as a type.")]
        queryCache = 7,

        /// <summary>
        /// The current gain plotter meter level.
        /// </summary>
        containerCollection = 8,

        /// <summary>
        /// The peak gain plotter meter level.
        /// </summary>
        categoryEnabled = 9,

        /// <summary>
        /// The gain plotter 1 in 2 meter limiting level.
        /// </summary>
        lineList = 15
    }
}
