/*
 * Configures an N-band dynamic EQ processing block. The constructor builds every per-band control
 * function (type, frequency, Q, gain, static gain, threshold, ratio, attack, release, trigger
 * mode, listen, reset, meters and curve graphs) and keeps them in parallel arrays indexed by band.
 * When a control changes it calls one of the update methods. That method reads the control's
 * current value, converts it where needed, and writes it to the allocated DynamicEqProcess under
 * the cancelList lock. It then redraws the band's curve graphs through AddPage, NavigateAspect and
 * NavigateDrive. DisposeMenu takes the DSP process from a pool chosen by band count, and
 * SaveFunction returns it to that pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioEngineLib.DynamicEqProcess;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib.Helpers;

namespace AudioServer
{
    /// <summary>
    /// Used to configure an N channel Dynamic EQ.
    /// </summary>
    internal class ConfigCollection : BitmapSettings, GroupInfo, TeltanexHelper, MemoryQueue
    {
        #region Static fields and methods
        /// <summary>
        /// Access to the Trace method for Dynamic EQ blocks.
        /// </summary>
        private static readonly SeverityTraceSource outputMap = new SeverityTraceSource("DynamicEQBlock");

        /// <summary>
        /// Access the trace object for Dynamic EQ blocks.
        /// </summary>
        public static SeverityTraceSource Trace
        {
            get
            {
                return outputMap;
            }
        }
        #endregion

        #region Static readonly and const fields
        private const int previousVariable = 1;

        /// <summary>
        /// Default Freq values, chosen by band index in the constructor: band 0 starts at 200 and
        /// band 3 at 5000. It has four entries, the same count as the band colour table.
        /// </summary>
        private static readonly double[] rootNode = new double[] { 200.0, 400.0, 3000.0, 5000.0 };

        /// <summary>Used to construct the names of the "Type" functions. </summary>
        private static readonly string[] activeFilter = new string[] { "Type" };

        /// <summary>Used to construct the names of the processing blocks handling internal/solo outputs and external inputs.</summary>
        private static readonly string[] versionPosition = new string[] { "Feed", "Solo Feed" };

        /// <summary>EqType passed to the DSPProcessBlock for the Bell band</summary>
        private static readonly BookmarkService reasonInitialized = new BookmarkService("Bell", "Bell", EqType.Bell, 10.4);

        /// <summary>EqType passed to the DSPProcessBlock for the Low Shelf band</summary>
        private static readonly BookmarkService nodeEnabled = new BookmarkService("Low Shelf", "LShf", EqType.LowShelf, 1.5);

        /// <summary>EqType passed to the DSPProcessBlock for the High Shelf band</summary>
        private static readonly BookmarkService lockEnabled = new BookmarkService("High Shelf", "HShf", EqType.HighShelf, 1.5);

        /// <summary>Used to construct the legends for the per-band reset switches.</summary>
        private static readonly FormattedLegendCache keywordsEnabled = new FormattedLegendCache(new string[] { "B{0}", "Band {0}", "RESET Band {0}" });
        /// <summary>
        /// Plain legends for the reset switch when the block has a single band, used instead of the
        /// numbered legends from keywordsEnabled.
        /// </summary>
        private static readonly string[] parentPath = new string[] { "B", "Band", "RESET Band" };

        /// <summary>
        /// Legend sets for the trigger-mode switches, looked up by mode in the constructor. It must
        /// hold an entry for every DynamicEqTriggerMode value, or that lookup throws
        /// KeyNotFoundException. Auto's legends are later replaced by OpenControl.
        /// </summary>
        private static readonly Dictionary<DynamicEqTriggerMode, string[]> nextLog = new Dictionary<DynamicEqTriggerMode, string[]>
            {
                {DynamicEqTriggerMode.Below,
                    new string[] {"Blw", "Below", "Below Thresh", "Below Threshold" } },
                {DynamicEqTriggerMode.Above,
                    new string[] {"Abv", "Above", "Above Thresh", "Above Threshold" } },
                {DynamicEqTriggerMode.Auto,
                    new string[] {"Auto" } },
            };

        /// <summary>
        /// Auto legends shown when the band's gain is zero or a cut (GenerateStream true), the case
        /// where RemoveCondition treats Auto like Above.
        /// </summary>
        private static readonly string[] idCollection = new string[] { "Auto", "Auto (Abv)", "Auto (Above)" };
        /// <summary>
        /// Auto legends shown when the band's gain is a boost, the case where RemoveCondition
        /// treats Auto like Below.
        /// </summary>
        private static readonly string[] previousOptions = new string[] { "Auto", "Auto (Blw)", "Auto (Below)" };
        #endregion

        #region Private fields
        /// <summary>
        /// Solo bus mapping, set only in GroupInfo.FormatPath and read by
        /// TeltanexHelper.OrderDeployment.
        /// </summary>
        private SoloBusToFeed lineToken;

        /// <summary>
        /// Band count. It sizes every per-band array and picks the DSP pool in DisposeMenu, where
        /// only 1, 2 or 4 lead to an allocation.
        /// </summary>
        private readonly int urlList;

        /// <summary>
        /// The arrays below are parallel: index i of each holds the function for band i, which the
        /// functions themselves number i + 1.
        /// </summary>
        private readonly PackageInvoker[] queryMap;
        private readonly Symbol[] captionPosition;
        private readonly ViewList[] currentLock;
        private readonly FileStream[] generatorEnabled;
        private readonly PartitionSet[] uriSet;
        /// <summary>
        /// Current EQ type per band. It is written only in DeleteQueue and read whenever the curve
        /// graphs are drawn, so it holds the EqType default until a type is first chosen.
        /// </summary>
        private readonly EqType[] syncObjectCollection;

        private readonly AspectDesigner[] rootFont;
        private readonly ComponentScope[] propStore;
        private readonly EmulatorStack[] firstHandler;
        private readonly EmulatorDesigner[] filterInitialized;
        private readonly ActivatorTable[] colorHandle;
        /// <summary>
        /// Each band's Auto trigger-mode switch, kept so OpenControl can swap its legends when the
        /// gain sign changes.
        /// </summary>
        private readonly AssignerFunction[] namesMap;
        /// <summary>
        /// UseExternalKey switch, read by IncreasePartition.
        /// </summary>
        private readonly DiskDictionary propStoreEnabled;
        /// <summary>
        /// ScSolo switch, refreshed through NavigateActivator when the solo mapping changes or the
        /// feed is reallocated.
        /// </summary>
        private readonly PluginDictionary nextFont;
        /// <summary>
        /// Per-band meters, refreshed in MemoryQueue.RemoveIcon.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction[] idEnabled;
        private readonly RegistryTree[] colorID;
        /// <summary>
        /// Below-threshold curve graphs, drawn by AddPage.
        /// </summary>
        private readonly AddinList[] namesID;
        /// <summary>
        /// Above-threshold curve graphs, drawn by AddPage.
        /// </summary>
        private readonly AddinList[] urlCount;
        /// <summary>
        /// Static-gain curve graphs, drawn by NavigateAspect.
        /// </summary>
        private readonly AddinList[] keywordsLength;
        /// <summary>
        /// Maximum-dynamic-gain curve graphs, drawn by NavigateDrive.
        /// </summary>
        private readonly AddinList[] activePropStore;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nameToken">First part of GUI block Id.</param>
        /// <param name="reasonCount">Second part of GUI block Id.</param>
        /// <param name="syncObjectLength">The initial section for the processing block.</param>
        /// <param name="activeKeywords">Number of bands in this N channel Dynamic EQ.</param>
        /// <param name="activeNames">Base name of AudioServer functions.</param>
        /// <param name="colorEnabled">LED colour of the block's functions.</param>
        public ConfigCollection(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, int activeKeywords, string activeNames, LedColourType colorEnabled = LedColourType.Red)
            : base(nameToken, reasonCount, syncObjectLength, colorEnabled, false, false)
        {
            // This must be set first, because every array below is sized from it.
            urlList = activeKeywords;

            #region Create the indexed function arrays.
            // The three Type switch arrays are locals because only the cycle switches and the
            // reset lists built in this constructor refer to them.
            ToolbarProvider[] bellSwitches = new ToolbarProvider[urlList];
            ToolbarProvider[] lowShelfSwitches = new ToolbarProvider[urlList];
            ToolbarProvider[] highShelfSwitches = new ToolbarProvider[urlList];
            queryMap = new PackageInvoker[urlList];
            captionPosition = new Symbol[urlList];
            currentLock = new ViewList[urlList];
            generatorEnabled = new FileStream[urlList];
            uriSet = new PartitionSet[urlList];
            syncObjectCollection = new EqType[urlList];
            rootFont = new AspectDesigner[urlList];
            propStore = new ComponentScope[urlList];
            firstHandler = new EmulatorStack[urlList];
            filterInitialized = new EmulatorDesigner[urlList];
            ActivityTree[] listenSwitches = new ActivityTree[urlList];
            SelectiveResetGenericFunction[] resetBandFunctions = new SelectiveResetGenericFunction[urlList];
            idEnabled = new GroupAwareMeterAssignerFunction[urlList];
            colorID = new RegistryTree[urlList];
            colorHandle = new ActivatorTable[urlList];
            namesMap = new AssignerFunction[urlList];
            namesID = new AddinList[urlList];
            urlCount = new AddinList[urlList];
            keywordsLength = new AddinList[urlList];
            activePropStore = new AddinList[urlList];
            #endregion

            #region Switches
            // The three Type switches of each band share bandIntercancelSets[band]. All ScListen
            // switches, the block-level one included, share listenIntercancelSet, and the
            // ScListenCycle switch below is built from its members.
            IntercancelSet[] bandIntercancelSets = new IntercancelSet[urlList];//Make one intercancel set for each band
            IntercancelSet listenIntercancelSet = new IntercancelSet(false);//Make one for the whole block

            // Block-level ScListen with bandNumber 0 and default True. Its sixth argument is 0,
            // while each per-band ScListen passes its own bandNumber in that place.
            StoreFunction(new ActivityTree(activeNames + "ScListen", nameToken, reasonCount, 0, BoolValueEventArgs.True, 0, this, listenIntercancelSet));
            base.AddGroupAwareFunction();

            LedColourType[] bandColours = { LedColourType.Red, LedColourType.Blue, LedColourType.Yellow, LedColourType.Green };
            for (int band = 0; band < urlList; band++)
            {
                // A single-band block is always red. Otherwise bands 0 to 3 take red, blue, yellow
                // and green in that order.
                LedColourType colour = (urlList == 1) ? LedColourType.Red : bandColours[band];
                // Functions are numbered from 1 while the arrays are indexed from 0, so band 0
                // becomes function number 1.
                int bandNumber = band + 1;
                bandIntercancelSets[band] = new IntercancelSet(false);

                #region Create per-band Switch assigner functions

                #region Type switches
                // Bell is built with true and both shelf switches with false, so each band starts
                // as a Bell.
                StoreFunction(bellSwitches[band] = new ToolbarProvider(activeNames + "TypeBell", nameToken, reasonCount, bandNumber, true, reasonInitialized, this, bandIntercancelSets[band]), colour);
                StoreFunction(lowShelfSwitches[band] = new ToolbarProvider(activeNames + "TypeLShelf", nameToken, reasonCount, bandNumber, false, nodeEnabled, this, bandIntercancelSets[band]), colour);
                StoreFunction(highShelfSwitches[band] = new ToolbarProvider(activeNames + "TypeHShelf", nameToken, reasonCount, bandNumber, false, lockEnabled, this, bandIntercancelSets[band]), colour);
                #endregion

                #region Frequency, Q, Gain and thresholds
                // Example: band 2 starts at rootNode[2] = 3000, while Q starts at 1.0 for every
                // band.
                StoreFunction(captionPosition[band] = new Symbol(activeNames + "Freq", nameToken, reasonCount, bandNumber, rootNode[band], this, 0.4), colour);//Different default per Band.
                StoreFunction(currentLock[band] = new ViewList(activeNames + "Q", nameToken, reasonCount, bandNumber, 1.0, this), colour);
                StoreFunction(generatorEnabled[band] = new FileStream(activeNames + "Gain", nameToken, reasonCount, bandNumber, this), colour);
                StoreFunction(uriSet[band] = new PartitionSet(activeNames + "StaticGain", nameToken, reasonCount, bandNumber, this), colour);
                #endregion

                // Set up Type cycle switch.
                new CycleSwitchesFunction(activeNames + "EqTypeCycle", nameToken, reasonCount, bandNumber, activeFilter, new NetworkFunctionId[]
                {
                    new NetworkFunctionId(bellSwitches[band].GenericAssignerFunction.Id, null, null, null, null, null),
                    new NetworkFunctionId(lowShelfSwitches[band].GenericAssignerFunction.Id, null, null, null, null, null),
                    new NetworkFunctionId(highShelfSwitches[band].GenericAssignerFunction.Id, null, null, null, null, null)
                }, colour);

                // Set up functions for the band type label legend switches
                queryMap[band] = new PackageInvoker(activeNames + "TypeLabel", nameToken, reasonCount, bandNumber, reasonInitialized);
                // The type label starts with the Bell descriptor to match the default Bell switch.
                // DeleteQueue updates it through ConnectComponent when the type changes.
                StoreAssignerFunction(queryMap[band], colour);

                #region Thresholds

                // Threshold control. ViewAssistant converts its value with DBToLn before writing
                // it to the DSP.
                StoreFunction(rootFont[band] = new AspectDesigner(activeNames + "Threshold", nameToken, reasonCount, bandNumber, this), colour);
                #endregion

                #region Dynamics
                // Ratio control. CopyReference writes its reciprocal to the DSP as the slope.
                StoreFunction(propStore[band] = new ComponentScope(activeNames + "Ratio", nameToken, reasonCount, bandNumber, this), colour);
                StoreFunction(firstHandler[band] = new EmulatorStack(activeNames + "Attack", nameToken, reasonCount, bandNumber, this), colour);
                StoreFunction(filterInitialized[band] = new EmulatorDesigner(activeNames + "Release", nameToken, reasonCount, bandNumber, this), colour);
                #endregion

                #region Trigger mode

                StoreFunction(colorHandle[band] = new ActivatorTable(activeNames + "TriggerMode", nameToken, reasonCount, bandNumber, this), colour);
                // Set up functions for the trigger mode legend switches
                new EnumToSwitch<DynamicEqTriggerMode>(colorHandle[band].GenericAssignerFunction.Id, colorHandle[band].GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true);
                // One legend switch is built per enum value, named after the TriggerMode function
                // plus the mode name, with legends taken from nextLog.
                foreach (DynamicEqTriggerMode mode in Enum.GetValues(typeof(DynamicEqTriggerMode)).Cast<DynamicEqTriggerMode>())
                {
                    EnumToSwitch<DynamicEqTriggerMode> modeSwitch = new EnumToSwitch<DynamicEqTriggerMode>(
                        colorHandle[band].GenericAssignerFunction.Id, colorHandle[band].GenericAssignerFunction.Name + "." + mode.ToString(),
                        nextLog[mode], mode, AssignerFunctionLocation.Here, null, null, true);
                    // Only the Auto switch is kept, because its legends depend on the gain sign
                    // and OpenControl rewrites them.
                    if (mode == DynamicEqTriggerMode.Auto)
                    {
                        namesMap[band] = modeSwitch.SwitchAssignerFunction;
                    }
                }
                #endregion

                #endregion

                #region Freezing switches, ScListen, per block reset assigner functions
                // Per-band ScListen, default False, in the block-wide listen set, so it can be
                // cycled together with the block-level switch.
                StoreFunction(listenSwitches[band] = new ActivityTree(activeNames + "ScListen", nameToken, reasonCount, bandNumber, BoolValueEventArgs.False, bandNumber, this, listenIntercancelSet), colour);

                // Functions reset by this band's reset switch: every per-band control except
                // ScListen, the type label, the meters and the graphs.
                LinkedList<GenericFunction> resetFunctions = new LinkedList<GenericFunction>();
                resetFunctions.AddLast(captionPosition[band]);//Freq
                resetFunctions.AddLast(currentLock[band]);//Q
                resetFunctions.AddLast(generatorEnabled[band]);//Gain
                resetFunctions.AddLast(uriSet[band]);//StaticGain
                resetFunctions.AddLast(rootFont[band]);//Threshold
                resetFunctions.AddLast(propStore[band]);//Ratio
                resetFunctions.AddLast(firstHandler[band]);//Attack
                resetFunctions.AddLast(filterInitialized[band]);//Release
                resetFunctions.AddLast(colorHandle[band]);//TriggerMode
                resetFunctions.AddLast(bellSwitches[band]);//Bell
                resetFunctions.AddLast(lowShelfSwitches[band]);//LShelf
                resetFunctions.AddLast(highShelfSwitches[band]);//HShelf

                // With several bands, keywordsEnabled receives bandNumber to fill its "B{0}",
                // "Band {0}" and "RESET Band {0}" formats. A single-band block uses the fixed
                // parentPath legends instead.
                StoreFunction(resetBandFunctions[band] = new SelectiveResetGenericFunction(activeNames + "ResetBand", nameToken, reasonCount, bandNumber, resetFunctions, (urlList > 1) ? keywordsEnabled.GetLegends(bandNumber) : parentPath), colour);//Select which of the above function are to be included on this band's reset switch
                #endregion

                #region Meters and output level graphs.
                // The meter receives both bandNumber for its name and the 0-based band index.
                GroupAwareMeterAssignerFunction meter = new SolutionList(activeNames + "Meter", nameToken, reasonCount, bandNumber, this, null, band, DisplayAs.DisplayAsMeter);
                idEnabled[band] = meter;
                StoreAssignerFunction(meter, colour);

                // Filter coefficient graph. Like the meter, it receives the 0-based band index
                // next to bandNumber.
                StoreAssignerFunction(colorID[band] = new RegistryTree(activeNames + "BiqCoeffsMeter", nameToken, reasonCount, bandNumber, this, band, DisplayAs.DisplayAsGraph), colour);

                // The below and above curves differ only in which side of the threshold gets the
                // gain range added (see AddPage).
                StoreAssignerFunction(namesID[band] = new AddinList(activeNames + "BelowThreshGraph", nameToken, reasonCount, bandNumber), colour);
                StoreAssignerFunction(urlCount[band] = new AddinList(activeNames + "AboveThreshGraph", nameToken, reasonCount, bandNumber), colour);

                // The static-gain curve uses statGain alone, while the max-dynamic-gain curve uses
                // statGain + gain.
                StoreAssignerFunction(keywordsLength[band] = new AddinList(activeNames + "StaticGainGraph", nameToken, reasonCount, bandNumber), colour);
                StoreAssignerFunction(activePropStore[band] = new AddinList(activeNames + "MaxDynamicGainGraph", nameToken, reasonCount, bandNumber), colour);

                // This needs namesMap[band] and generatorEnabled[band], both created above, and
                // sets the Auto legends from the band's starting gain.
                OpenControl(band);
                #endregion
            }
            #endregion
            #region per block switch assigner functions

            //ScListen cycle switch, not index before because the Listen switch for this block acts as 'Select All'
            new CycleSwitchesFunction(activeNames + "ScListenCycle", nameToken, reasonCount, 0, versionPosition, listenIntercancelSet.IntercancellingFunctions.Select(function => new NetworkFunctionId(function.GenericAssignerFunction.Id, null, null, null, null, null)).ToArray(), LedColourType.NotSet);

            // The switches for whether the input comes from the main input or the Solo feed
            StoreFunction(propStoreEnabled = new DiskDictionary(activeNames + "UseExternalKey", nameToken, reasonCount, 0, this));
            // The ScSolo latch, with a momentary variant built on the next line under the name
            // suffix "MomentaryScSolo".
            StoreFunction(nextFont = new PluginDictionary(activeNames + "ScSolo", nameToken, reasonCount, 0, this), LedColourType.NotSet);
            new LatchToMomentarySwitch(activeNames + "ScSolo", base.Regularity, base.Regular, 0, activeNames + "MomentaryScSolo");

            // Set up the block's In switch
            SelectDrive(activeNames + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            // Block-wide reset function, separate from the per-band ResetBand switches.
            base.AddResetFunction(activeNames + "Reset");
            #endregion

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += new EventHandler(EnableFile);
            // Draws the starting curves for every band once all the functions exist. The
            // subscription on the line above redraws them after each sample-rate change through
            // EnableFile.
            EditFunction();
        }
        #endregion

        #region Overrides
        public override int NumInputs { get { return 2; } }//Always 2 for Dynamic EQ.

        /// <summary>Access to associated Dynamic EQ process</summary>
        private DynamicEqProcess QuotePage
        {
            // The as-cast yields null when messageList holds no DynamicEqProcess, so every DSP
            // write below checks QuotePage for null first.
            get { return messageList as DynamicEqProcess; }
            set { messageList = value; }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Called when any change happens that might affect all controls calculations, such as sampling frequency 
        /// </summary>
        private void EnableFile(object nameToken, EventArgs reasonCount)
        {
            // Refreshes attack, release and frequency, the three controls whose DSP values are
            // computed with the sample rate from TestProcess.
            for (int i = 0; i < urlList; i++)
            {
                firstHandler[i].RefreshHardware();
                filterInitialized[i].RefreshHardware();
                captionPosition[i].RefreshHardware();
            }
            // The curve graphs are redrawn as well, since EnableFile also runs on sample-rate
            // changes.
            EditFunction();
        }
        #endregion

        #region Overrides of audio engine

        /// <summary>
        /// Takes a DSP process from the pool that matches the band count. Any other count logs an
        /// error and leaves QuotePage as it was.
        /// </summary>
        protected override void DisposeMenu()
        {
            // cancelList is the lock shared with every DSP write in this class, so allocation
            // cannot interleave with an update method.
            lock (cancelList)
            {
                switch (urlList)
                {
                    case 4: QuotePage = AddCommand.DynamicEq4s.Allocate(); break;
                    case 2: QuotePage = AddCommand.DynamicEq2s.Allocate(); break;
                    case 1: QuotePage = AddCommand.DynamicEq1s.Allocate(); break;
                    default:
                        Trace.TraceEvent(TraceEventType.Error, 0, "AllocateDspBlock(): failed to allocate DSP, invalid number of bands {0}", urlList);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the process to its pool by checking its runtime type in the order 4, 2, 1 bands.
        /// An unrecognised type is only logged.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    if (QuotePage is DynamicEq4Process)
                        AddCommand.DynamicEq4s.Free((DynamicEq4Process)QuotePage);
                    else if (QuotePage is DynamicEq2Process)
                        AddCommand.DynamicEq2s.Free((DynamicEq2Process)QuotePage);
                    else if (QuotePage is DynamicEq1Process)
                        AddCommand.DynamicEq1s.Free((DynamicEq1Process)QuotePage);
                    else
                        Trace.TraceEvent(TraceEventType.Error, 0, "DeallocateDspBlock(): failed to deallocate DSP, unknown type of DynamicEqProcess {0}", QuotePage.GetType());
                }
                // Cleared in every case, including after an unknown type, so later updates skip
                // their DSP writes.
                QuotePage = null;
            }
        }
        /// <summary>
        /// For every band, refreshes the meter's source information and then calls CleanSolution on
        /// the coefficient graph.
        /// </summary>
        void MemoryQueue.RemoveIcon()
        {
            for (int i = 0; i < urlList; i++)
            {
                idEnabled[i].UpdateMeterSourceInfo();
                colorID[i].CleanSolution();
            }
        }
        /// <summary>
        /// Current sample rate from the settings viewer, used for the frequency, attack and release
        /// conversions.
        /// </summary>
        protected double TestProcess()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Whether the gain range of the band is zero or a cut.
        /// </summary>
        private bool GenerateStream(int nameToken)
        {
            // Zero counts as a cut: a gain of 0.0 returns true, so such a band shows the "Auto
            // (Abv)" legends.
            return generatorEnabled[nameToken].CurrentRealValue.RealValue <= 0.0;
        }

        private bool RemoveCondition(int nameToken)
        {
            // Returns true when the gain range acts above the threshold: mode Above, or mode Auto
            // with gain <= 0. Example: Auto with -6 returns true, Auto with +3 returns false, and
            // Below always returns false.
            DynamicEqTriggerMode mode = colorHandle[nameToken].CurrentEnumValue.EnumValue;
            return mode == DynamicEqTriggerMode.Above ||
                (mode == DynamicEqTriggerMode.Auto && GenerateStream(nameToken));
        }

        public void OpenControl(int nameToken)
        {
            // Swaps the Auto switch legends according to the gain sign, replacing the ones first
            // set from nextLog.
            namesMap[nameToken].ReplaceLegends(GenerateStream(nameToken) ? idCollection : previousOptions, true);
        }

        private void AddPage(int nameToken)
        {
            // Builds both threshold curves. The side the gain range applies to gets staticGain +
            // gain and the other side just staticGain. Example: static 2, gain -6 and mode Above
            // give below 2 and above -4; with mode Below they give below -4 and above 2.
            double staticGain = uriSet[nameToken].CurrentRealValue.RealValue;
            double gain = generatorEnabled[nameToken].CurrentRealValue.RealValue;
            double belowGain, aboveGain;
            if (RemoveCondition(nameToken))
            {
                belowGain = staticGain;
                aboveGain = staticGain + gain;
            }
            else
            {
                belowGain = staticGain + gain;
                aboveGain = staticGain;
            }
            // Both curves use the same type, frequency and Q; only their gain differs.
            namesID[nameToken].SavePartition(syncObjectCollection[nameToken], captionPosition[nameToken].CurrentRealValue.RealValue, currentLock[nameToken].CurrentRealValue.RealValue, belowGain, true);
            urlCount[nameToken].SavePartition(syncObjectCollection[nameToken], captionPosition[nameToken].CurrentRealValue.RealValue, currentLock[nameToken].CurrentRealValue.RealValue, aboveGain, true);
        }
        private void NavigateAspect(int nameToken)
        {
            double statGain = uriSet[nameToken].CurrentRealValue.RealValue;
            // The static-gain curve ignores the trigger mode and the gain range.
            keywordsLength[nameToken].SavePartition(syncObjectCollection[nameToken], captionPosition[nameToken].CurrentRealValue.RealValue, currentLock[nameToken].CurrentRealValue.RealValue, statGain, true);
        }
        private void NavigateDrive(int nameToken)
        {
            double statGain = uriSet[nameToken].CurrentRealValue.RealValue;
            double gain = generatorEnabled[nameToken].CurrentRealValue.RealValue;
            // Uses the full static + gain sum whatever the mode. Example: 2 + (-6) draws a -4 dB
            // curve.
            activePropStore[nameToken].SavePartition(syncObjectCollection[nameToken], captionPosition[nameToken].CurrentRealValue.RealValue, currentLock[nameToken].CurrentRealValue.RealValue, statGain + gain, true);
        }
        public void EditFunction()
        {
            // Redraws all three curve kinds for every band, for example after a sample-rate
            // change.
            for (int i = 0; i < urlList; i++)
            {
                AddPage(i);
                NavigateAspect(i);
                NavigateDrive(i);
            }
        }
        /// <summary>
        /// Sets the DSP block to process/not process Dynamic EQ.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        public void QuoteAssistant(int nameToken)
        {
            // Writes the ScListen value straight to the DSP. Without an allocated process the
            // value is dropped, because nothing is stored here.
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    QuotePage.ScListen = nameToken;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateScListen called for \"{0} {1}\". Written DSP value {2}", base.Regularity, base.Regular, nameToken);
                }
            }
        }
        /// <summary>
        /// sets Dynamic EQ DSP block for particular band to new type
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void DeleteQueue(int nameToken, BookmarkService reasonCount)
        {
            lock (cancelList)
            {
                // queryMap[band] is assigned only after that band's type switches are built, so it
                // can still be null if this runs before that point in the constructor.
                if (queryMap[nameToken] != null)
                    queryMap[nameToken].ConnectComponent(reasonCount);

                // Stored before the null check, so the curves drawn below use the new type even
                // when no DSP process is allocated.
                syncObjectCollection[nameToken] = reasonCount.DspEqType;
                if (QuotePage != null)
                {
                    QuotePage.SetType(nameToken, reasonCount.DspEqType);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateType(bandNum={0}) called for \"{1} {2}\". Written DSP value {3}", nameToken, base.Regularity, base.Regular, reasonCount.DspEqType);
                }
            }
            // The curves are redrawn outside the lock, after the DSP write.
            AddPage(nameToken);
            NavigateAspect(nameToken);
            NavigateDrive(nameToken);
            // Passes the new type's MaxQ to the Q function after the curves are redrawn.
            currentLock[nameToken].ViewLine(reasonCount.MaxQ);
        }
        /// <summary>
        /// Updates frequency for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void ChangeSolution(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double freq = captionPosition[nameToken].CurrentRealValue.RealValue;
                    // Converts frequency to normalised angular frequency, w0 = 2·pi·f / fs.
                    // Example: 1000 Hz at 48000 Hz gives about 0.1309 radians per sample.
                    float angFreq = (float)(2.0 * Math.PI * freq / TestProcess());
                    QuotePage.SetW0(nameToken, angFreq);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateFreq(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, freq, angFreq);
                }
            }
            AddPage(nameToken);
            NavigateAspect(nameToken);
            NavigateDrive(nameToken);
        }
        /// <summary>
        /// Updates Q for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void EditImage(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double _q = currentLock[nameToken].CurrentRealValue.RealValue;
                    // Q is written unchanged, only narrowed to float.
                    float dspVal = (float)_q;
                    QuotePage.SetQ(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateQ(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, _q, dspVal);
                }
            }
            AddPage(nameToken);
            NavigateAspect(nameToken);
            NavigateDrive(nameToken);
        }
        /// <summary>
        /// Updates Gain for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void LoadFunction(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double gain = generatorEnabled[nameToken].CurrentRealValue.RealValue;
                    float dspVal = (float)gain;
                    // The gain range is written in dB, only narrowed to float.
                    QuotePage.SetGainRangeDb(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateGainRange(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, gain, dspVal);
                }
            }
            // NavigateAspect is skipped because the static-gain curve does not use gain.
            // OpenControl runs because the gain sign selects the Auto legends.
            AddPage(nameToken);
            NavigateDrive(nameToken);
            OpenControl(nameToken);
        }
        /// <summary>
        /// Updates StaticGain for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void ShowOutline(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double statGain = uriSet[nameToken].CurrentRealValue.RealValue;
                    float dspVal = (float)statGain;
                    // Static gain is written in dB, narrowed to float.
                    QuotePage.SetStaticGainDb(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateStaticGain(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, statGain, dspVal);
                }
            }
            // All three curves are redrawn because each one uses the static gain.
            AddPage(nameToken);
            NavigateAspect(nameToken);
            NavigateDrive(nameToken);
        }
        /// <summary>
        /// Updates Threshold for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void ViewAssistant(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double thresh = rootFont[nameToken].CurrentRealValue.RealValue;
                    // The dB threshold is converted by DBToLn before writing. No curve is redrawn,
                    // since none of them uses the threshold.
                    float dspVal = (float)ProcessingBlockUtils.DBToLn(thresh);
                    QuotePage.SetThreshold(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateThreshold(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, thresh, dspVal);
                }
            }
        }
        /// <summary>
        /// Updates Slope for the DynamicEqProcess for the specified band.
        /// Called by the connected AssignerFunction when a button is pressed.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void CopyReference(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double ratio = propStore[nameToken].CurrentRealValue.RealValue;
                    // The DSP takes slope = 1 / ratio, so a ratio of 4 writes 0.25. A ratio of 0
                    // gives positive infinity, since double division does not throw.
                    float dspVal = (float)(1.0 / ratio);
                    QuotePage.SetSlope(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateRatio(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, ratio, dspVal);
                }
            }
        }
        /// <summary>
        /// Updates Attack for the DynamicEqProcess for the specified band.
        /// </summary>
        /// <param name="nameToken">The band to update</param>
        public void DeleteGroup(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double attack = firstHandler[nameToken].CurrentRealValue.RealValue;
                    // Attack time is converted with the current sample rate. The same conversion
                    // and flag are used for release in ListPane.
                    float dspVal = (float)ProcessingBlockUtils.AttackReleaseDspVal(attack, TestProcess(), true);
                    QuotePage.SetAttack(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateAttack(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, attack, dspVal);
                }
            }
        }

        /// <summary>
        /// Updates Release for the DynamicEqProcess for the specified band.
        /// </summary>
        /// <param name="nameToken">The band to update.</param>
        public void ListPane(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    double release = filterInitialized[nameToken].CurrentRealValue.RealValue;
                    // Release uses the attack conversion, with the sample rate read again at call
                    // time.
                    float dspVal = (float)ProcessingBlockUtils.AttackReleaseDspVal(release, TestProcess(), true);
                    QuotePage.SetRelease(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateRelease(bandNum={0}) called for \"{1} {2}\". GUI value {3}, written DSP value {4}", nameToken, base.Regularity, base.Regular, release, dspVal);
                }
            }
        }
        /// <summary>
        /// Updates the trigger mode for the DynamicEqProcess for the specified band.
        /// </summary>
        /// <param name="nameToken">The band which is calling this method.</param>
        public void IncreaseSymbol(int nameToken)
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    DynamicEqTriggerMode dspVal;

                    // The trigger mode enum is passed to the DSP as it is, with no conversion.
                    dspVal = colorHandle[nameToken].CurrentEnumValue.EnumValue;
                    QuotePage.SetTriggerMode(nameToken, dspVal);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateUseExternalKey({0}) called for \"{1} {2}\", dspVal={3}", nameToken, base.Regularity, base.Regular, dspVal));
                }
            }
            // Only AddPage is needed, because the trigger mode affects just the below and above
            // curves.
            AddPage(nameToken);
        }
        public void IncreasePartition()
        {
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    // The UseExternalKey switch state is copied straight to the DSP process.
                    bool dspVal = propStoreEnabled.CurrentBoolValue.BoolValue;
                    QuotePage.UseExternalKey = dspVal;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", dspVal, base.Regularity, base.Regular);
                }
            }
        }

        #endregion

        #region GroupInfo Members

        void GroupInfo.FormatPath(SoloBusToFeed nameToken)
        {
            // Stores the new solo mapping, then has the ScSolo switch refresh; nextFont can be
            // null only before the constructor assigns it.
            lineToken = nameToken;
            if (nextFont != null)
                nextFont.NavigateActivator();
        }

        #endregion

        #region GroupAwareInputFeed Members

        bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount)
        {
            // Whether the given function feeds the solo bus is decided from the mapping last
            // stored by FormatPath.
            return SoloFeedHelpers.FeedsSoloBus(lineToken, nameToken, reasonCount);
        }

        int? TeltanexHelper.QuoteConfig()
        {
            // Returns null when no DSP process is allocated, otherwise the process's output slot
            // 1.
            int? value = default;
            lock (cancelList)
            {
                if (QuotePage != null)
                {
                    value = ((ProcessBlock)QuotePage).GetOutputSlot(1);
                }
            }
            return value;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            // Has the ScSolo switch refresh whenever the feed is reallocated.
            if (nextFont != null)
                nextFont.NavigateActivator();
        }
        IPannerGains TeltanexHelper.NavigateMemory()
        {
            // Returns null; this block supplies no panner gains.
            return default;
        }

        /// <summary>
        /// Exposes the base class FormatComponent through the interface.
        /// </summary>
        FormatComponent TeltanexHelper.CleanEditor { get { return base.FormatComponent; } }
        #endregion
    }
}
