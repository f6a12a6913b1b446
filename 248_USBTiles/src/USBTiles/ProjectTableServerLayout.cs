/*
 * Keeps seven static read-only FileInfoServerLayout fields in a static partial class; the language
 * lets them be set only while the class is statically initialized, never afterwards.
 */
namespace USBTiles
    {
    public static partial class ProjectTableServerLayout
        {
        private static readonly FileInfoServerLayout nextPropStore;
        private static readonly FileInfoServerLayout syncObjectCache;
        private static readonly FileInfoServerLayout activeManager;
        private static readonly FileInfoServerLayout wrapperDisposed;
        private static readonly FileInfoServerLayout firstName;
        private static readonly FileInfoServerLayout filterInitialized;
        private static readonly FileInfoServerLayout timerInstance;
        }
    }
