/*
 * Holds a lazily created single instance whose constructor asks BrowserProvider to build a browser
 * from the DAPI environment, with its own trace source. The properties then hand out that built
 * browser, the shared device index allocator and this instance's name-change announcer, asserting
 * each is not null. With the default Lazy mode, the constructor runs only once even if several
 * threads read PublishGroup at the same time.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    internal sealed class SelectionInvokerGroupAttribute
    {
        private const string TraceSourceName = "TempestDante.Browser";

        /// <summary>
        /// Field initializers run before the constructor body, so the announcer exists before the
        /// browser is built.
        /// </summary>
        private readonly PRIRORA.TempestDante.Browsing.BrowsedDevicesNameChangesAnnouncer nameChangesAnnouncer = new PRIRORA.TempestDante.Browsing.BrowsedDevicesNameChangesAnnouncer();

        private SelectionInvokerGroupAttribute() => BrowserProvider.Instance.BuildBrowser(DapiEnvironmentAccessor.Instance.DapiEnvironment, new SeverityTraceSource(TraceSourceName, System.Diagnostics.SourceLevels.Information));

        private static readonly Lazy<SelectionInvokerGroupAttribute> instance = new Lazy<SelectionInvokerGroupAttribute>(() => new SelectionInvokerGroupAttribute());

        public static SelectionInvokerGroupAttribute PublishGroup => instance.Value;

        public Browser AddSelection
        {
            get
            {
                PriroraAssert.Assert(BrowserProvider.Instance.Browser != null);
                return BrowserProvider.Instance.Browser;
            }
        }

        public BrowsedDeviceIndexAllocator ShowTreeNode
        {
            get
            {
                PriroraAssert.Assert(BrowsedDeviceIndexAllocator.Instance != null);
                return BrowsedDeviceIndexAllocator.Instance;
            }
        }

        public PRIRORA.TempestDante.Browsing.BrowsedDevicesNameChangesAnnouncer RemoveDrive
        {
            get
            {
                PriroraAssert.Assert(nameChangesAnnouncer != null);
                return nameChangesAnnouncer;
            }
        }
    }
}
