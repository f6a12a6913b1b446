/*
 * Holds five shared, read-only references of one pane-site type, reachable without creating an
 * instance.
 */
namespace USBTiles
{
    public static partial class PageDesignerPaneSite {

        /// <summary>
        /// Static readonly, so these fields can be set only by this class's static initializers or
        /// static constructor.
        /// </summary>
        public static readonly OptionsCollectionPaneSite childHandler;
        public static readonly OptionsCollectionPaneSite sessionPosition;
        public static readonly OptionsCollectionPaneSite idInstance;
        public static readonly OptionsCollectionPaneSite userDataAvailable;
        public static readonly OptionsCollectionPaneSite containerInstance;
    }
}
