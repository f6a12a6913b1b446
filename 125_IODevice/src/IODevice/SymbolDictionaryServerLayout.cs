using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Extensions of the <see cref="OptionsAttributeServerLayout"/> type for exporting plugins.
    /// </summary>
    public static class SymbolDictionaryServerLayout
    {
        #region Methods

        /// <summary>
        /// Exports all of the plugins into a command library as menu items.
        /// </summary>
        /// <param name="settings">
        /// The settings collection containing the plugins.
        /// </param>
        /// <param name="server">
        /// The parameter server to export the plugins into.
        /// </param>
        public static void EnablePane(this OptionsAttributeServerLayout settings, PRIRORA.CmdInterp.PartitionSerializer server)
        {
            // The instances are not kept; presumably their constructors register with the server.
            new ControlSetServerLayout(settings, server);
            new LineScopeServerLayout(settings, server);
        }

        #endregion
    }
}
