/*
 * Runs the Dante BulkIO family by building one generic range driver and one controller per range.
 * In FinishInit it hooks the connection, sample-rate, SRC-in and interop events and adds the SrcIn
 * and rehearse mode functions. Every event leads to a few update methods that recompute state from
 * the first range driver: the range connection status, the driver's online flag, the sub host's
 * connected and network status, and the console channel count trace. Those methods read
 * FirstRangeDriver, so they only work once the range controllers exist.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using AudioEngine;
using DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO
{
    /// <summary>
    /// Top level BulkIO controller for Dante that adds the SRC-in function and
    /// the rehearse mode functions, and configures the online and network
    /// status of its range driver from the console's connection, sample rates
    /// and interop mode.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (GlobalController))]
    public sealed class GlobalDanteBulkIOController : BulkIOFamilyController
    {
        /// <summary>
        /// Only range 0 gets its connection status set.
        /// </summary>
        private const int FirstRangeIndex = 0;
        private readonly AspectEventArgsServerLayout sampleRateStatus;
        private readonly IProvidesInteropMode interopModeProvider;
        private readonly QueueLoader rehearseModeFunctions;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalDanteBulkIOController"/> class.
        /// </summary>
        [ImportingConstructor]
        private GlobalDanteBulkIOController(ConsoleSampleRateStatus status,
                                            IProvidesInteropMode interopModeProvider,
                                            QueueLoader rehearseModeFunctions) :
            base(new MadiIoRange(MadiPortIndices, status),
                 GlobalSampleRate)
        {
            // Kept for RestrictedChannelCount and the rate event subscription in FinishInit; the
            // same object is also handed to MadiIoRange.
            this.sampleRateStatus = status;
            this.interopModeProvider = interopModeProvider;
            this.rehearseModeFunctions = rehearseModeFunctions;


            // This handler is subscribed in the constructor, while the others are attached in
            // FinishInit, so it can run before the controllers exist.
            // ImposeChannelCountRestriction tolerates that case.
            GlobalSampleRate.timerInstance +=
                GlobalSampleRateChanged;
        }

        /// <summary>
        /// Static, so it is initialized before the constructor passes it to MadiIoRange; its length
        /// is NumMadiPortsPerRange.
        /// </summary>
        private static readonly int[] MadiPortIndices = Enumerable.ToArray(DockingPaneFactory.EnableResource);

        private static AspectEventArgsServerLayout GlobalSampleRate
        {
            get { return DockingPaneFactory.SplitFile.CloseControl; }
        }

        private static AspectEditorServerLayout SrcInSource
        {
            get { return DockingPaneFactory.SplitFile.OrderResource; }
        }

        protected override void FinishInit()
        {
            // The steps below read FirstRangeDriver, which throws while MadiPortRangeControllers
            // is null.
            base.FinishInit();
            DockingPaneFactory.SplitFile.CloseControl.firstName += GlobalConnectionChanged;
            AddSrcInFunction();
            this.sampleRateStatus.timerInstance += SampleRateChanged;
            this.interopModeProvider.InteropModeChanged += InteropModeChanged;
            // Order matters here because UpdateDriverOnline sets FindReference before
            // UpdateSubHost copies it into the sub host.
            UpdateConnectionStatus();
            UpdateDriverOnline();
            UpdateSubHost();
            AddRehearseModeFunctions();
            ImposeChannelCountRestriction();
        }

        private bool IsRangeConnected
        {
            get
            {
                // && binds tighter than ||. Off a console, and not pretending to be on one, the
                // range is always connected; on a console it follows DisconnectAspect.
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole ||
                       DockingPaneFactory.SplitFile.CloseControl.DisconnectAspect;
            }
        }

        private bool IsDriverOnline
        {
            // Interop mode keeps the driver online even when CheckMenu is false.
            get { return this.FirstRangeDriver.CheckMenu || this.interopModeProvider.InInteropMode; }
        }

        protected override AssignerRegularity Regularity
        {
            get { return AssignerRegularity.Dante; }
        }

        public override int NumMadiPortsPerRange
        {
            get { return MadiPortIndices.Length; }
        }

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            return
                Enumerable.ToArray(Enumerable.Cast<MadiPortRangeDriver>(Enumerable.Select(base.RangeIndices, delegate(int rangeIndex) {
            GenericMadiPortRangeDriver driver = new GenericMadiPortRangeDriver("Dante", rangeIndex, base.GetMadiConnectors(rangeIndex), Regularity, "Dante");
            driver.queryHandle += DriverConnectionChanged;
            driver.activeKeywords += DriverOnlineChanged;
            return driver;
            })));
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            MadiPortRangeDriver[] madiPortRangeDrivers2 = madiPortRangeDrivers;
            return
                Enumerable.ToArray(Enumerable.Select(madiPortRangeDrivers2,
                                                         delegate(MadiPortRangeDriver driver)
                                                             {
                                                                 // Each controller wraps exactly one driver, which
                                                                 // keeps the arrays index-aligned. FirstRangeDriver
                                                                 // relies on this by reading element 0.
                                                                 return new MadiPortRangeController(driver,
                                                                                                    null);
                                                             }));
        }

        private void AddSrcInFunction()
        {
            var srcInSource = SrcInSource;
            // Changes to the SRC-in source re-run the channel count step.
            srcInSource.wrapperDisposed += SrcInChanged;
            new SrcInFunction(new FunctionId("SrcIn", Regularity, Regularity.Min(), 0), srcInSource);
        }

        private void AddRehearseModeFunctions()
        {
            // Only the first port of the first range is used; its domains back the rehearse mode
            // pane.
            var first = Enumerable.First(
                FirstRangeDriver.MadiPorts) as MainDspCorePrimaryMadiPortDriver;
            rehearseModeFunctions.SearchPartition(first.MadiPortNetDomains);
        }

        private MadiPortRangeDriver FirstRangeDriver
        {
            get
                {
                    MadiPortRangeController[] madiPortRangeControllers = MadiPortRangeControllers;
                    if (madiPortRangeControllers == null)
                        {
                            throw new InvalidOperationException("Controllers have not yet been built.");
                        }
                    return madiPortRangeControllers[0].MadiPortRangeDriver;
                }
        }

        private NetworkStatus DriverNetStatus
        {
            get
                {
                    // Off a console only FindReference counts, but on a console CheckMenu must
                    // also be true. For example, FindReference true and CheckMenu false gives
                    // StatusInvalid.
                    bool isOnline = FirstRangeDriver.FindReference;
                    if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                        {
                            isOnline &= FirstRangeDriver.CheckMenu;
                        }
                    return isOnline ? NetworkStatus.StatusOk : NetworkStatus.StatusInvalid;
                }
        }

        private ushort? RestrictedChannelCount
        {
            get
                {
                    if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                        {
                            // Takes the smaller of the two channel counts, so 64 and 56 give 56.
                            // Null off a console means no restriction.
                            return Math.Min(this.sampleRateStatus.SortReference.MadiConnectionChannelCount(),
                                            GlobalDanteBulkIOController.GlobalSampleRate.SortReference.
                                                MadiConnectionChannelCount());
                        }

                    return null;
                }
        }

        private void UpdateSubHost()
        {
            SubHost subHost = base.SubHost;
            // FindReference is the value UpdateDriverOnline last wrote, so this runs after it in
            // both FinishInit and DriverOnlineChanged.
            subHost.IsConnected = this.FirstRangeDriver.FindReference;
            subHost.NetStatus = this.DriverNetStatus;
        }

        private void UpdateConnectionStatus()
        {
            base.SetConnectionStatus(FirstRangeIndex, this.IsRangeConnected);
        }

        private void UpdateDriverOnline()
        {
            this.FirstRangeDriver.FindReference = this.IsDriverOnline;
        }

        private void ImposeChannelCountRestriction()
        {
            // Nothing happens off a console.
            if (!RestrictedChannelCount.HasValue)
            {
                return;
            }
            // The drivers held by the controllers; there are none before the controllers are built.
            var madiPortRangeDrivers = Enumerable.Select(MadiPortRangeControllers ?? new MadiPortRangeController[0], delegate(MadiPortRangeController controller) { return controller.MadiPortRangeDriver; });
            // Emits one information trace for each primary port driver across all ranges, passing
            // the driver as the format argument.
            foreach (PrimaryMadiPortDriver item in Enumerable.SelectMany(madiPortRangeDrivers, delegate(MadiPortRangeDriver driver) {
            return driver.PrimaryMadiPortDrivers;
            }))
            {
                BulkIOFamilyController.Trace.TraceEvent(TraceEventType.Information, 0, "Imposing restricted channel count of {0}.", item);
            }
        }

        private void GlobalSampleRateChanged(object sender, FunctionStreamServerLayout e)
        {
            this.ImposeChannelCountRestriction();
        }

        /// <summary>
        /// Console sample rate changes, like global ones, only re-run the channel count step.
        /// </summary>
        private void SampleRateChanged(object sender, FunctionStreamServerLayout e)
        {
            this.ImposeChannelCountRestriction();
        }

        /// <summary>
        /// A global connection change affects both the range status and the channel count.
        /// </summary>
        private void GlobalConnectionChanged(object sender, EventArgs e)
        {
            this.UpdateConnectionStatus();
            this.ImposeChannelCountRestriction();
        }

        private void SrcInChanged(object sender, EventArgs e)
        {
            this.ImposeChannelCountRestriction();
        }

        private void InteropModeChanged(object sender, EventArgs e)
        {
            // Updates only the online flag, unlike DriverOnlineChanged, which also refreshes the
            // sub host.
            this.UpdateDriverOnline();
        }

        private void DriverOnlineChanged(object sender, EventArgs e)
        {
            this.UpdateDriverOnline();
            this.UpdateSubHost();
        }

        private void DriverConnectionChanged(object sender, EventArgs e)
        {
            // A connection change only needs the sub host, whose IsConnected and NetStatus values
            // are read from the driver.
            this.UpdateSubHost();
        }
    }
}
