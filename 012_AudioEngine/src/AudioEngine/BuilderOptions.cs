namespace AudioEngine
{
    /// <summary>
    /// Implemented by classes that attach to AudioEngine plug-in models.
    /// </summary>
    public interface BuilderOptions
    {
        #region methods
        /// <summary>
        /// Sends the contents of a specified memory writer.
        /// </summary>
        /// <param name="writer">Writer holding the message to send.</param>
        /// <param name="flag">Message option flag.</param>
        void DeleteToolbox(ConfigQueue writer, bool flag = false);
        #endregion methods
    }
}
