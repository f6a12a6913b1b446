/*
 * Implements a gate processing block with two inputs and two outputs that owns its knob, switch
 * and meter functions and pushes their values into a RackGateProcess taken from a pool. Function
 * classes such as ReferenceTable call the public update methods here from UpdateHardware. Each
 * update locks previousSession, reads one function's current value, converts it to DSP units (dB
 * to log or gain form, milliseconds to reciprocal or whole sample counts, hertz to radians per
 * sample) and writes it to the process. The process exists only between UncheckXmlFile and
 * ChangeConnection; while it is null, every update is skipped. A sample-rate change re-runs each
 * update that depends on the rate.
 */
using System;
using System.Linq;

using PRIRORA.AssignerLib.AssignerDatabase;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Dtos.ProcControllerDtos;
using PRIRORA.AssignerLib.Function;
using PRIRORA.AssignerLib.AssignerFunctions;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;

using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// LineLoader and Bookmark are implemented explicitly, so the solo members below can only be
    /// reached through those interface types.
    /// </summary>
    class PackageType : PackageDesigner, LineLoader, Bookmark
    {
        // GUI functions
        private readonly SolutionManager thresholdFunction;
        /// <summary>
        /// Together with thresholdFunction, each field is assigned once in the constructor and read
        /// by one update method: threshold by EnableAspect, range by CloneToolbox, attack by
        /// DeployDevice, release by ReduceDeployment, hold by ProcessStream, lpfFreq by
        /// GenerateView, hpfFreq by EditNode, levelMode by OrderLine, filtersIn by
        /// DisposeComponent, externalSidechain by SearchTreeNode and duckMode by BuildWindow.
        /// </summary>
        private readonly EditorEditor rangeFunction;
        private readonly ClientTable attackFunction;
        private readonly PageResolver releaseFunction;
        private readonly AssemblyLayout holdFunction;
        private readonly ReferenceTable lpfFreqFunction;
        private readonly ConnectionTree hpfFreqFunction;
        private readonly ActivatorResolver levelModeFunction;
        private readonly ResourceDesigner filtersInFunction;
        private readonly FunctionSettings externalSidechainFunction;
        private readonly ControlLayout duckModeFunction;

        // Meter functions
        private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction statusMeterFunction;

        // Other functions
        private readonly ConditionType scSoloFunction;

        /// <summary>
        /// Holds the feed last passed to LineLoader.DisconnectResource; Bookmark.SortResource tests
        /// solo routing against it.
        /// </summary>
        private SoloBusToFeed soloBusToFeed;

        const int queryLength = 1;

        /// <summary>
        /// Static, so every gate block shares this trace source, and the function classes trace
        /// through PackageType.rootFont as well.
        /// </summary>
        public static readonly SeverityTraceSource rootFont =
            new SeverityTraceSource("RackGateBlock");

        /// <summary>
        /// Typed view of the base field wrapperEnabled. The as cast yields null when nothing is
        /// stored or the stored object is not a RackGateProcess, and every update method treats
        /// null as a reason to skip its write.
        /// </summary>
        private RackGateProcess RackGate
        {
            get
            {
                return wrapperEnabled as RackGateProcess;
            }
            set
            {
                wrapperEnabled = value;
            }
        }

        public override int NumOutputs
        {
            get
            {
                return 2;
            }
        }

        public override int NumInputs
        {
            get
            {
                return 2;
            }
        }

        //******** Class constructor

        public PackageType(AssignerRegularity regularity, int regular, AutoSection autoSection,
            LedColourType ledColour = LedColourType.Green) :
            base(regularity, regular, autoSection, ledColour, true)
        {
            //* GUI functions

            StoreFunction(thresholdFunction = new SolutionManager("RackGateThreshold", regular, regularity, 0, this));
            StoreFunction(rangeFunction = new EditorEditor("RackGateRange", regular, regularity, 0, this));
            StoreFunction(attackFunction = new ClientTable("RackGateAttack", regular, regularity, 0, this));
            StoreFunction(releaseFunction = new PageResolver("RackGateRelease", regular, regularity, 0, this));
            StoreFunction(holdFunction = new AssemblyLayout("RackGateHold", regular, regularity, 0, this));
            StoreFunction(lpfFreqFunction = new ReferenceTable("RackGateLpfFreq", regular, regularity, 0, this));
            StoreFunction(hpfFreqFunction = new ConnectionTree("RackGateHpfFreq", regular, regularity, 0, this));
            StoreFunction(levelModeFunction = new ActivatorResolver("RackGateLevelMode", regular, regularity, 0, this));
            StoreFunction(filtersInFunction = new ResourceDesigner("RackGateFiltersIn", regular, regularity, 0, this));
            // FunctionSettings and ControlLayout take regularity before regular, so the arguments
            // are swapped here compared with the calls above.
            StoreFunction(externalSidechainFunction = new FunctionSettings("RackGateExternalSidechain", regularity, regular, 0, this));
            StoreFunction(duckModeFunction = new ControlLayout("RackGateDuckMode", regularity, regular, 0, this));

            AddLevelModeSwitches(regularity, regular);
            
            // The explicit (Bookmark) cast is needed to hand over the solo interface, because its
            // members exist only through that interface. This function is registered with
            // LedColourType.Red rather than the ledColour passed to the constructor.
            StoreFunction(scSoloFunction = new ConditionType("RackGateScSolo", regularity, regular, 0, (Bookmark)this),
                LedColourType.Red);

            new LatchToMomentarySwitch("RackGateScSolo", Regularity, Regular, 0, "RackGateMomentaryScSolo");

            OrderDialog("RackGateIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
            AddResetFunction("RackGateReset");

            // The meter is constructed as a GroupService but kept in a field typed as
            // GroupAwareMeterAssignerFunction. It is registered with StoreAssignerFunction rather
            // than StoreFunction.
            var myGroupAwareMeterAssignerFunction = statusMeterFunction = new GroupService
                ("RackGateStatusMeter", regularity, regular, 0, this);
            StoreAssignerFunction(myGroupAwareMeterAssignerFunction);

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += new EventHandler(OnSampleRateChanged);

        }

        /// <summary>
        /// Builds three switches on the same RackGateLevelMode function: one that selects Peak, one
        /// that selects RMS, and one with null legends that is given the full list of enum values
        /// in Enum.GetValues order.
        /// </summary>
        private void AddLevelModeSwitches(AssignerRegularity regularity, int regular)
        {
            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode",
                regularity, regular, 0,
                "RackGateLevelModePeak", new string[] { "Peak" },
                RackGateLevelMode.Peak);

            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode",
                regularity, regular, 0,
                "RackGateLevelModeRMS", new string[] { "RMS" },
                RackGateLevelMode.RMS);

            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode",
                regularity, regular, 0,
                "RackGateCycleLevelMode",
                null,
                Enum.GetValues(typeof(RackGateLevelMode)).Cast<RackGateLevelMode>().ToList());
        }

        //******** GUI functions

        /// <summary>
        /// Method is called when the Gate is enabled and not previously enabled
        /// </summary>
        protected override void UncheckXmlFile()
        {
            // No parameter values are written here; they reach the new process only when the
            // update methods next run.
            lock (previousSession)
            {
                RackGate = DspEngine.AddCommand.RackGates.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and then clears the reference, so the update methods and
        /// CheckComponent skip it from then on.
        /// </summary>
        protected override void ChangeConnection()  
        {
            // Freeing happens under the same lock as every write, so no update can pass its null
            // check and then use a process that is being returned to the pool.
            lock (previousSession)
            {
                // The null check means that a repeated call, or a call before any allocation, does
                // not call Free and only sets null again.
                if (RackGate != null)
                {
                    DspEngine.AddCommand.RackGates.Free(RackGate);
                }

                RackGate = null;
            }
        }

        /// <summary>
        /// Runs the base behaviour first, then has the status meter refresh its source information.
        /// </summary>
        public override void DisableDatabase()
        {
            base.DisableDatabase();

            statusMeterFunction.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Records the feed that SortResource will test, then refreshes the solo function if it
        /// exists.
        /// </summary>
        void LineLoader.DisconnectResource(SoloBusToFeed feed)
        {
            soloBusToFeed = feed;

            if (scSoloFunction != null)
            {
                scSoloFunction.UncheckDockingPane();
            }
        }

        #region Solo assigner interface functions
        /// <summary>
        /// Answers through SoloFeedHelpers whether the stored feed routes to the given bus; the
        /// answer follows whatever feed DisconnectResource last stored.
        /// </summary>
        bool Bookmark.SortResource(AssignerRegularity regularity, int regular)
        {
            return SoloFeedHelpers.FeedsSoloBus(soloBusToFeed, regularity, regular);
        }

        /// <summary>
        /// Returns output slot 1 of the allocated process, or null when no process is allocated.
        /// </summary>
        int? Bookmark.CheckComponent()
        {
            int? o = null;
            // The read is locked so that ChangeConnection cannot free the process between the null
            // check and GetOutputSlot.
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    o = RackGate.GetOutputSlot(1);
                }
            }
            return o;
        }

        /// <summary>
        /// Performs the same solo refresh as DisconnectResource, but without changing the stored
        /// feed.
        /// </summary>
        void Bookmark.EnableDeployment()
        {
            if (scSoloFunction != null)
            {
                scSoloFunction.UncheckDockingPane();
            }
        }

        /// <summary>
        /// This block provides neither panner gains nor a format component; both members return
        /// null.
        /// </summary>
        IPannerGains Bookmark.PublishForm()
        {
            return null;
        }

        FormatComponent Bookmark.ConnectAssembly
        {
            get
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Every rate-dependent conversion below reads the sample rate fresh from the settings
        /// viewer on each call; it is not cached.
        /// </summary>
        protected double BuildBuilder()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Re-runs the five updates whose DSP values depend on the sample rate: attack, hold,
        /// release, high-pass and low-pass. Threshold, range, level mode, filters-in, sidechain and
        /// duck mode do not depend on the rate and are not refreshed. Each update takes the lock
        /// separately.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {

            DeployDevice();

            ProcessStream();

            ReduceDeployment();

            EditNode();

            GenerateView();
        }

        //********** GUI callback functions

        public void EnableAspect()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    // Get the linear threshold value in dB's form GUI
                    double linearDB = thresholdFunction.CurrentRealValue.RealValue;

                    // Threshold is written in DBToLn's form directly, whereas CloneToolbox passes
                    // the same conversion through Math.Exp.
                    double logVal = ProcessingBlockUtils.DBToLn(linearDB);

                    // Pass threshold to the RackGateProcess (eventually in the Block)
                    RackGate.Threshold = logVal;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateThreshold() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value Threshold={3}",
                                                Regularity,
                                                Regular, linearDB, logVal);
                }
            }
        }

        public void CloneToolbox()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    // Get the range value in dB's
                    double linearDB = rangeFunction.CurrentRealValue.RealValue;

                    // Convert linear value in dB's to linear value as a multiple (i.e. $+3dB = 1.412, 
                    // $-3dB = 0.70795)
                    double logVal = ProcessingBlockUtils.DBToLn(linearDB);

                    // Only Depth is stored as a plain multiple, so only this method applies Exp to
                    // the DBToLn result; Threshold keeps the log form.
                    logVal = Math.Exp(logVal);

                    // Pass depth to the RackGateProcess (eventually in the Block)
                    RackGate.Depth = logVal;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateRange() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value Depth={3}",
                                                Regularity,
                                                Regular,
                                                linearDB, logVal);
                }
            }
        }

        public void DeployDevice()
        {
            lock (previousSession)
            {
                // The update is skipped while no process is allocated; the value is applied later
                // only when this method runs again, for example from OnSampleRateChanged.
                if (RackGate != null)
                {
                    // Get the value in MilliSeconds
                    double MS = attackFunction.CurrentRealValue.RealValue;

                    // Converts the time to a sample count (ms / 1000 × rate) and writes the
                    // reciprocal of that count. For example, 10 ms at 48000 gives 480 samples, so
                    // 1/480 ≈ 0.00208 is written. Zero ms yields positive infinity, because double
                    // division does not throw.
                    double seconds = 1 / ((MS / 1000) * BuildBuilder());

                    // Pass Attack to the RackGateProcess (eventually in the Block)
                    RackGate.Attack = seconds;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateAttack() called for \"{0} {1}\". " +
                                               "GUI val {2}, written DSP value Attack={3}",
                                                Regularity,
                                                Regular, MS, seconds);
                }
            }
        }

        public void ReduceDeployment()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    // Get the value in MilliSeconds
                    double MS = releaseFunction.CurrentRealValue.RealValue;

                    // Uses the same conversion as DeployDevice: 200 ms at a rate of 48000 is 9600
                    // samples, so 1/9600 ≈ 0.000104 is written.
                    double seconds = 1 / ((MS / 1000) * BuildBuilder());

                    // Pass Release to the RackGateProcess (eventually in the Block)
                    RackGate.Release = seconds;


                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateRelease() called for \"{0} {1}\". " +
                                               "GUI val {2}, written DSP value Release={3}",
                                                Regularity,
                                                Regular, MS, seconds);
                }
            }
        }

        public void ProcessStream()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    // Get the value in MilliSeconds
                    double MS = holdFunction.CurrentRealValue.RealValue;

                    // Hold is written as a whole sample count, not a reciprocal: 50 ms at 48000
                    // gives 2400. Math.Round rounds half to even, so a product of 2.5 becomes 2.
                    int samples = (int)Math.Round((MS / 1000) * BuildBuilder());

                    // Pass Hold to the RackGateProcess (eventually in the Block)
                    RackGate.Hold = samples;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateHold() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value Hold={3}",
                                                Regularity,
                                                Regular, MS, samples);
                }
            }
        }

        public void GenerateView()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    double hz = lpfFreqFunction.CurrentRealValue.RealValue;

                    // Angular frequency in radians per sample. For example, 20000 Hz at 48000
                    // gives 2π·20000/48000 ≈ 2.618.
                    double w0 = (2 * Math.PI) * hz / BuildBuilder();

                    // Pass LPF to the RackGateProcess (eventually in the Block)
                    RackGate.LpfFreqW0 = w0;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value LpfFreqW0={3}",
                                                Regularity,
                                                Regular, hz, w0);
                }
            }
        }

        public void EditNode()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    double hz = hpfFreqFunction.CurrentRealValue.RealValue;

                    // Uses the same formula as the low-pass filter: 20 Hz at 48000 gives about
                    // 0.002618 radians per sample.
                    double w0 = (2 * Math.PI) * hz / BuildBuilder();

                    // Pass HPF to the RackGateProcess (eventually in the Block)
                    RackGate.HpfFreqW0 = w0;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value HpfFreqW0={3}",
                                                Regularity,
                                                Regular, hz, w0);
                }
            }
        }

        public void OrderLine()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    RackGateLevelMode lvlMode = levelModeFunction.CurrentEnumValue.EnumValue;

                    // Only Peak sets PeakMode; RMS or any other enum value writes false.
                    bool peakMode = lvlMode == RackGateLevelMode.Peak;

                    // Pass PeakMode to the RackGateProcess (eventually in the Block)
                    RackGate.PeakMode = peakMode;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateLevelMode() called for \"{0} {1}\". " +
                                               "GUI value {2}, written DSP value PeakMode={3}",
                                                Regularity,
                                                Regular, lvlMode, peakMode);
                }
            }
        }

        public void DisposeComponent()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    bool o = filtersInFunction.CurrentBoolValue.BoolValue;

                    // Pass FiltIn to the RackGateProcess (eventually in the Block)
                    RackGate.FiltIn = o;

                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateFiltersIn() called for \"{0} {1}\". " +
                                               "Written DSP value FiltIn={2}",
                                                Regularity,
                                                Regular, o);
                }
            }
        }

        /// <summary>
        /// This is the only update here that writes through a method call rather than a property,
        /// and the only one that does not trace.
        /// </summary>
        public void SearchTreeNode()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    // Pass UseExternalSidechain to the RackGateProcess (eventually in the Block)
                    RackGate.UseExternalSidechain(externalSidechainFunction.CurrentBoolValue.BoolValue);
                }
            }
        }

        public void BuildWindow()
        {
            lock (previousSession)
            {
                if (RackGate != null)
                {
                    bool o = duckModeFunction.CurrentBoolValue.BoolValue;

                    // Pass DuckMode to the RackGateProcess (eventually in the Block)
                    RackGate.DuckMode = o;


                    rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                               0,
                                               "RackGateProcessingBlock.UpdateDuckMode() called for \"{0} {1}\". " +
                                               "Written DSP value DuckMode={2}",
                                                Regularity,
                                                Regular, o);
                }
            }
        }
    }
}
