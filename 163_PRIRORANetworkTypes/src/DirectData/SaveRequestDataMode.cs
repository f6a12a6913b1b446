namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Describes how save request data is populated.
    /// </summary>
    public enum SaveRequestDataMode
    {
        /// <summary>
        /// The request is for the save operation to save data that is held within the server execution.
        /// </summary>
        SaveData,

        /// <summary>
        /// Functionally the same as SaveData, but it is asserted that the caller already knows the data is supposed to have changed.
        /// </summary>
        SaveOnlyChangedData,

        /// <summary>
        /// The request is for the save operation to be done at some other point, and the associated save data specifies only the label and a client relative file system path.
        /// </summary>
        CopyData
    }
}
