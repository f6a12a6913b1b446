namespace AudioEngine
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This class defines a commandNum and 3 input data parameters to be received by the email queue.
    /// The class defines the input received from the email queue.
    /// </summary>
    public enum CommandManager
    {
        /// <summary>
        /// Command Number.
        /// </summary>
        urlList = 0,

        /// <summary>
        /// Input Data 1.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "INT is a Data size keyword. This keyword is being used as a data type variable.")]
        cancelInitialized = 1,

        /// <summary>
        /// Input Data 2.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type variable.")]
        parentVersion = 2,

        /// <summary>
        /// Input Data 3.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "FLOAT is a Data size keyword. This keyword is being used as a data type variable.")]
        childUrl = 3
    }
}
