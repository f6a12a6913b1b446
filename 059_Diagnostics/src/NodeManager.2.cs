namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Method to call when file is loaded or saved.
    /// Return true if user can override.
    /// If saving file, return false if contents not suitable for saving.
    /// </summary>
    /// <param name="profile">Reference to network for future management</param>
    /// <returns>true if ok</returns>
    internal delegate bool ConnectionDictionary(NodeManager profile);
}
