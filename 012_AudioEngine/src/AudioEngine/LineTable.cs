namespace AudioEngine
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This interface must be implemented in order to be able to read and write the mic level settings of the DSP in the Subnet Message Manager (SMM).
    /// </summary>
    public interface LineTable
    {
        #region Properties
        /// <summary>
        /// Gets or sets mic level standby gain.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type.")]
        uint IncreaseTreeNode
        {
            // This can only be set. The gain is passed as a raw uint.
            set;
        }

        /// <summary>
        /// Gets or sets mic level standby transition value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "UINT is a Data size keyword. This keyword is being used as a data type.")]
        uint ReduceControl
        {
            // This can only be set. The transition value is passed as a raw uint.
            set;
        }
        #endregion Properties
    }
}
