using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides commands regarding plugins.
    /// </summary>
    public class PluginCollectionServerLayout
    {
        #region Fields

        private readonly RegistryScopeServerLayout library;
        private readonly int index;

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates a plugin command subtree.
        /// </summary>
        /// <param name="library">
        /// The device library.
        /// </param>
        /// <param name="index">
        /// The device index.
        /// </param>
        /// <param name="server">
        /// The parameter server.
        /// </param>
        public PluginCollectionServerLayout(RegistryScopeServerLayout library, int index,
                                       PartitionSerializer server)
        {
            this.library = library;
            this.index = index;

            // The command is registered at construction, so creating the object is enough to add
            // it.
            server.CheckMenuItem(
                        new TreeNodeSerializer(
                               "NAME",
                               string.Format("Displays the name of the device at index {0}", index),
                               PrintName));
        }

        #endregion

        #region Private Methods

        private void PrintName()
        {
            // The device is looked up when the command runs, not at construction, so it reflects
            // the current library.
            var device = library.CheckMenuItem(index);

            if (device != null)
            {
                Console.WriteLine(@"Device at {0}: ""{1}""", index, device.ConnectDatabase);
            }
            else
            {
                Console.WriteLine(@"No device at index {0}", index);
            }
        }

        #endregion
    }
}
