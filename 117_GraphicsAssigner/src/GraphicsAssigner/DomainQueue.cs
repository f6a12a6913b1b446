using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// A graphics display, on which USB bitmaps may be drawn.
    /// </summary>
    public interface DomainQueue
    {
        /// <summary>
        /// USB bitmaps should not be drawn to the display before the display has been refreshed
        /// by a call to this method.
        /// </summary>
        void RefreshQueryLayer();

        /// <summary>
        /// Counterpart of RefreshQueryLayer.
        /// </summary>
        void Unquery();
    }
}
