namespace AudioEngine
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This enum defines 3 input data parameters to be used
    /// by the dspDataManager.processDataReceived function.
    /// </summary>
    internal enum MemoryOptions
    {
        /// <summary>
        /// Input Data 1.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type in the enum defintion.")]
        urlList = 0,

        /// <summary>
        /// Input Data 2.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type in the enum defintion.")]
        cancelInitialized = 1,

        /// <summary>
        /// Input Data 3.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "FLOAT is a Data size keyword. This keyword is being used as a data type in the enum defintion.")]
        parentVersion = 2,

        /// <summary>
        /// Input Data 1 version.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type in the enum defintion.")]
        childUrl = 3,

        /// <summary>
        /// Input Data 2 version.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type in the enum defintion.")]
        userDataID = 4
    }
}
