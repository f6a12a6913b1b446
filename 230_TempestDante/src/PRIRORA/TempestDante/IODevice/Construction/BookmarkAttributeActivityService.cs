using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Defines an interface for processing network subscription requests from Dante partition manager.
    /// </summary>
    interface BookmarkAttributeActivityService
    {
        /// <summary>
        /// The method in an implementation of this interface is called when a
        /// Dante partition needs to be removed from the Dante network.
        /// </summary>
        /// <param name="partition">The network subscription to remove from the network.</param>
        void UnregisterPartition(Client partition);
    }
}
