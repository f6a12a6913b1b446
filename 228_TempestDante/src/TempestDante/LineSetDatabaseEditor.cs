/*
 * Lazily creates one shared instance whose constructor builds the Dante browser through
 * BrowserProvider, using an information-level trace source. After that, callers read the browser,
 * the global device index allocator and a name-change announcer owned by the instance from it.
 * Because the instance is created lazily, the browser is not built until InsertXmlFile is first
 * read.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Singleton class which wraps the <see cref="Browser"/> and <see cref="BrowsedDeviceIndexAllocator"/>,
    /// and announces attempts to change names of Dante devices.
    /// </summary>
    internal sealed class LineSetDatabaseEditor
    {
        /// <summary>
        /// Key for the trace source passed to the browser when it is built.
        /// </summary>
        private const string TraceSourceNameKey = "TempestDante.Browser";

        /// <summary>
        /// Created together with the singleton, so every caller shares this one announcer.
        /// </summary>
        private readonly BrowsedDevicesNameChangesAnnouncer _nameInterceptor = new BrowsedDevicesNameChangesAnnouncer();

        #region Constructors

        private LineSetDatabaseEditor()
        {
            // The default Lazy<T> constructor used for s_lazyInstance is thread-safe, so this
            // build runs at most once, on the first read of InsertXmlFile.
            BrowserProvider.Instance.BuildBrowser(DapiEnvironmentAccessor.Instance.DapiEnvironment, new SeverityTraceSource(TraceSourceNameKey, SourceLevels.Information));
        }

        #endregion


        #region Properties

        /// <summary>
        /// The singleton instance.
        /// </summary>
        /// <remarks>
        /// The instance is created only when this is accessed.
        /// </remarks>
        public static LineSetDatabaseEditor InsertXmlFile => s_lazyInstance.Value;

        public Browser BatchBuildMemory
        {
            get
            {
                // Any instance has already run the constructor that builds the browser; the
                // null-forgiving operator on the next line relies on this check.
                PriroraAssert.Assert(BrowserProvider.Instance.Browser != null);
                return BrowserProvider.Instance.Browser!;
            }
        }

        public BrowsedDeviceIndexAllocator JoinCondition
        {
            get
            {
                // Unlike the browser, the allocator is a separate global singleton and is not
                // created by this class.
                PriroraAssert.Assert(BrowsedDeviceIndexAllocator.Instance != null);
                return BrowsedDeviceIndexAllocator.Instance;
            }
        }

        public BrowsedDevicesNameChangesAnnouncer SortStream
        {
            get
            {
                PriroraAssert.Assert(_nameInterceptor != null);
                return _nameInterceptor;
            }
        }

        #endregion


        #region Static Fields and Constants

        // Global singleton object
        private static readonly Lazy<LineSetDatabaseEditor> s_lazyInstance = new Lazy<LineSetDatabaseEditor>(() => new LineSetDatabaseEditor());

        #endregion
    }
}
