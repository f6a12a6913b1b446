namespace PRIRORA.NetworkTypes.PresetAssignerArgs
{
    /// <summary>
    /// Store is zero, so an unset command field reads as Store.
    /// </summary>
    public enum PathPresetCommand
    {
        /// <summary>
        /// Store all paths in selected preset.
        /// </summary>
        Store,

        /// <summary>
        /// Recall all paths in selected preset.
        /// </summary>
        Recall
    }
}
