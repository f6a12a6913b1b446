/*
 * Builds the path-based automix member block and the knob, switch and enum functions that feed it.
 * A master block reacts to changes in its slave group by pointing every slave at the first slave,
 * whose DSP block then receives, for each slave's leg, an input route and a fader index taken from
 * whichever of the path's two fader blocks the Write To 2nd Gain switch selects. Isolation flags
 * come from the selected automix group's usage and the fader blocks' state; they are combined over
 * all slaves to set the first slave's read/write state. Weight, IsSlave and group values are
 * written only into the first slave's DSP block, under that block's cancelList lock. A static
 * constructor registers PathAutoMix console commands that print this state per leg, and a last
 * class supplies the LFO shape function for AutoPanServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Path based automix for AutoMixMember.
    /// Each slave feeds the gain stage of its selected fader block into the DSP block held by the
    /// first slave. The Isolate state of all slaves decides whether that DSP block runs
    /// sequentially or in parallel.
    /// </summary>

    class MenuSettings : BitmapSettings, MemoryQueue
    {
        /// <summary>
        /// Trace source for the constructor's missing-fader error and for the verbose traces of
        /// each value written into the DSP block.
        /// </summary>
        private static readonly SeverityTraceSource Sev = new SeverityTraceSource("AutoMixMember");
        private static readonly string[] LastTimer = new[] { "ON", "Automix ON" };
        /// <summary>
        /// Weight knob in the range -24..24, starting at 0; only the first slave copies it into
        /// WeightDb.
        /// </summary>
        private readonly ActionOptions caption;
        private readonly ProcessLoader reasonCache;
        /// <summary>
        /// Group number; it selects the group usage record in PublishTextFile and, shifted down by
        /// GroupedMin, becomes the DSP Group.
        /// </summary>
        private readonly PackageStack nextPropStore;
        /// <summary>
        /// When true, the leg follows FaderBlock2 instead of FaderBlock for both its input route
        /// and its fader index.
        /// </summary>
        private readonly PaneStream childFilter;
        /// <summary>
        /// Slave depth function, attached to the SlaveDepthFunction of the current group's usage
        /// record and detached again when the group changes.
        /// </summary>
        private readonly DiskContext nameCache;
        /// <summary>
        /// Gate gain meter, meter index 0; it is marked invalid on slave blocks.
        /// </summary>
        private readonly ServerToken firstManager;
        /// <summary>
        /// Auto gain meter, meter index 1; its validity follows windowToken in UpdateActivator.
        /// </summary>
        private readonly ServerToken userDataEnabled;

        /// <summary>
        /// Backing field for IsIsolated: this slave's own isolate state, recomputed by
        /// ReplaceSymbol.
        /// </summary>
        private bool parentKeywords;
        /// <summary>
        /// Backing field for AllSlavesAreIsolated; BatchBuildCondition writes the same value into
        /// every slave of the group.
        /// </summary>
        private bool currentUserData;

        /// <summary>
        /// Usage record of the currently selected group; while it is null, ReplaceSymbol treats the
        /// block as not isolated.
        /// </summary>
        private MethodQueue.PackageEventArgs currentAddress;
        /// <summary>
        /// For the first slave this points to itself, which is what DisposeForm tests.
        /// </summary>
        private MenuSettings nextData; // Block of first slave - stored in master and all slaves

        /// <summary>
        /// The path's two fader blocks; only slave blocks subscribe to their events.
        /// </summary>
        private readonly DirectoryInvoker queryToken;
        private readonly DirectoryInvoker propStoreInitialized;
        /// <summary>
        /// Last fader index reported by each fader block, or null when InsertDeployment returned
        /// false; both are kept up to date so that flipping the switch can use the other one at
        /// once.
        /// </summary>
        private int? lineInstance;
        private int? nameDisposed;

        /// <summary>
        /// Runs once per type load, so the console commands are registered a single time, however
        /// many blocks are created.
        /// </summary>
        static MenuSettings()
        {
            SearchAction();
        }

        /// <summary>
        /// First master block of the grouping as a MenuSettings, or null when this block has no
        /// master.
        /// </summary>
        private MenuSettings UnregisterPlugin
        {
            get { return GroupingAwareFunction.GetMasterBlocks().OfType<MenuSettings>().FirstOrDefault(); }
        }

        private IEnumerable<MenuSettings> UncheckResource
        {
            get { return GroupingAwareFunction.GetSlaveBlocks().OfType<MenuSettings>(); }
        }

        private bool IsIsolated
        {
            get { return parentKeywords; }
            set { parentKeywords = value; }
        }

        private bool AllSlavesAreIsolated
        {
            get { return currentUserData; }
            set { currentUserData = value; }
        }

        /// <summary>
        /// Typed view of the base DSP block; it is null while nothing is allocated.
        /// </summary>
        private AutoMixMemberProcess ExtractMenu
        {
            get { return messageList as AutoMixMemberProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// The block exposes no inputs or outputs of its own; audio reaches the DSP block through
        /// the per-leg input routes set in InsertEditor.
        /// </summary>
        public override int NumInputs
        {
            get { return 0; }
        }

        public override int NumOutputs
        {
            get { return 0; }
        }

        /// <summary>
        /// True only on the first slave. The master also holds the first slave in nextData but is
        /// not equal to it, so master-only checks never pass here.
        /// </summary>
        private bool DisposeForm
        {
            get { return (nextData == this); }
        }

        /// <summary>
        /// Creates and stores every function first, so that PublishTextFile at the end can read the
        /// group value. It then hooks the grouping events for this block's role and subscribes to
        /// the fader blocks when the block is a slave.
        /// </summary>
        public MenuSettings(AssignerRegularity artist, int numOutput, AutoSection autoSection, Path path)
            : base(artist, numOutput, autoSection, LedColourType.NotSet, false, false)
        {
            StoreFunction(caption = new ActionOptions("AutoMixMemberWeight", artist, numOutput, 0, this));
            StoreFunction(reasonCache = new ProcessLoader("AutoMixMemberIsSlave", artist, numOutput, 0, this));
            StoreFunction(nextPropStore = new PackageStack("AutoMixMemberGroup", artist, numOutput, 0, this));
            StoreFunction(childFilter = new PaneStream("AutoMixMemberWriteToSecondaryGainStage", artist, numOutput, 0, this));
            StoreAssignerFunction(nameCache = new DiskContext("AutoMixMemberSlaveDepth", artist, numOutput, 0));
            AddGroupAwareFunction();
            StoreAssignerFunction(firstManager = new ServerToken("AutoMixMemberGateGainMeter", artist, numOutput, 0, this, this, GroupingAwareFunction, 0));
            if (artist.IsSlaveRegularity())
            {
                // There is no level metering for an AutoMixMember slave block
                firstManager.SetOutputValidity(OutputValidity.OutputInvalid);
            }
            StoreAssignerFunction(userDataEnabled = new ServerToken("AutoMixMemberAutoGainMeter", artist, numOutput, 0, this, this, GroupingAwareFunction, 1));
            SelectDrive("AutoMixMemberIn", true, PathLoader.OptionsHelper.nameToken, LastTimer);
            AddResetFunction("AutoMixMemberReset");

            // Slaves watch their masters so they can drop the first-slave link when the master
            // goes away; a master watches its slaves so it can rebuild the links.
            if (Regularity.IsSlaveRegularity())
            {
                GroupingAwareFunction.MasterGroupsChangedEvent += ConnectAddin;
            }
            else
            {
                GroupingAwareFunction.SlaveGroupsChangedEvent += ReduceDevice;
            }

            // Locate path blocks to listen to events from
            queryToken = path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;
            propStoreInitialized = path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock2) as DirectoryInvoker;
            // When either fader block is missing, the error is traced and asserted, and no fader
            // events are subscribed.
            if (queryToken == null || propStoreInitialized == null)
            {
                Sev.TraceEvent(TraceEventType.Error, 0, "Failed to find fader block(s) for {0} {1}.", artist, numOutput);
                PriroraAssert.Assert(false, "AutoMixMemberProcessingBlock failed to find fader block(s).");
            }
            else
            {
                if (Regularity.IsSlaveRegularity())
                {
                    // Fader index changes are cached and, for the selected block, forwarded as the
                    // auto fader index.
                    queryToken.lastData += ToggleStore;
                    propStoreInitialized.lastData += ToggleStore;
                    // Fader node changes re-send the input route, but only when they come from the
                    // selected block.
                    queryToken.nodeInitialized += SearchDialog;
                    propStoreInitialized.nodeInitialized += SearchDialog;
                    // These subscriptions match the flags ReplaceSymbol reads: SelectPartition and
                    // DeployBitmap on the first fader block, and only DeployBitmap on the second.
                    queryToken.queryHeaderAndreasonCount += SelectOptions;
                    queryToken.namesLengthAndreasonCount += SelectOptions;
                    propStoreInitialized.namesLengthAndreasonCount += SelectOptions;
                    // Subscribing to format changes waits until the format info exists, because
                    // UncheckFile needs it.
                    CallWhenFormatComponentInfoReady(UncheckFile);
                }
            }

            // Binds the block to its starting group and computes the first isolate state.
            PublishTextFile();
        }

        /// <summary>
        /// Allocation happens under cancelList so that no other thread sees the block half set up.
        /// Legs 12 and above cannot be served: for leg 12 the block is freed again, left null and
        /// an assert is raised.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Important to remain locked here to ensure no automation executed
                ExtractMenu = DspEngine.AddCommand.AutoMixMembers.Allocate();

                int? leg = QuoteAction();
                if (leg != null && leg.Value >= 12)
                {
                    SaveFunction();
                    ExtractMenu = null;
                    PriroraAssert.Assert(false, "AutoMixMemberProcessingBlock.AllocateDspBlock failed to allocate DSP as leg number " + leg.Value + " is too large for AutoMixMemberProcess.");
                }
            }
        }

        /// <summary>
        /// Frees the DSP block if one exists and always leaves ExtractMenu null, so calling it
        /// twice is harmless.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ExtractMenu != null)
                {
                    DspEngine.AddCommand.AutoMixMembers.Free(ExtractMenu);
                }
                ExtractMenu = null;
            }
        }

        /// <summary>
        /// Returns null when there is no format component; every caller then skips its DSP update.
        /// </summary>
        private int? QuoteAction()
        {
            if (FormatComponent != null)
            {
                return FormatComponentInfo.GetLegNumber();
            }
            return null;
        }

        /// <summary>
        /// Returns FaderBlock while the Write To 2nd Gain switch is off and FaderBlock2 while it is
        /// on.
        /// </summary>
        private BitmapSettings IncreaseDomain()
        {
            if (!childFilter.CurrentBoolValue.BoolValue)
            {
                return queryToken;
            }
            return propStoreInitialized;
        }

        /// <summary>
        /// Master handler for changes in its slave group. With slaves A, B and C, each of them and
        /// the master get nextData = A, so only A reports DisposeForm. Meters are re-pointed at A,
        /// and if A already has a DSP block each slave writes its leg into it.
        /// </summary>
        private void ReduceDevice(object sender, EventArgs e)
        {
            MenuSettings firstSlave = null;
            foreach (MenuSettings slave in UncheckResource)
            {
                if (firstSlave == null)
                {
                    firstSlave = slave;
                }
                slave.nextData = firstSlave;
                slave.DisconnectActivator();
                // This check runs on every pass, but it always tests the first slave, since that
                // is the block being fed.
                if (firstSlave.ExtractMenu != null)
                {
                    slave.DetachPartition();
                }
            }
            // Membership has changed, so isolation is re-evaluated across the new slave set before
            // the master relinks itself.
            BatchBuildCondition();
            nextData = firstSlave;
            DisconnectActivator();
            // This step runs only when the first slave has a DSP block; when there are no slaves,
            // firstSlave stays null and nothing is refreshed.
            if (firstSlave?.ExtractMenu != null)
            {
                foreach (GenericFunction genericFunction in firstSlave.AllGenericFunctions)
                {
                    genericFunction.RefreshHardware();
                }
            }
        }

        /// <summary>
        /// Slave handler: once no master is left, the first-slave link is cleared and the meters
        /// fall back to this block.
        /// </summary>
        private void ConnectAddin(object sender, EventArgs e)
        {
            if (GroupingAwareFunction.GetMasterBlocks().Count == 0)
            {
                nextData = null;
                DisconnectActivator();
            }
        }

        private void SelectOptions(object sender, EventArgs e)
        {
            ReplaceSymbol();
        }

        private void UncheckFile()
        {
            if (FormatComponentInfo != null)
            {
                FormatComponentInfo.FormatComponentChangedEvent += PrintAssistant;
            }
        }

        /// <summary>
        /// A changed format component can change the leg or make it a Sub, so the input route is
        /// recomputed.
        /// </summary>
        private void PrintAssistant()
        {
            InsertEditor();
        }

        private void SearchDialog(BitmapSettings sender, int nr)
        {
            if (sender == IncreaseDomain())
            {
                InsertEditor();
            }
        }

        /// <summary>
        /// Both cached indices are updated whichever block is selected, but only the selected
        /// block's change is pushed to the DSP block.
        /// </summary>
        private void ToggleStore(BitmapSettings sender)
        {
            int g;
            if (sender == queryToken)
            {
                lineInstance = sender.InsertDeployment(out g) ? g : (int?)null;
            }
            else if (sender == propStoreInitialized)
            {
                nameDisposed  = sender.InsertDeployment(out g) ? g : (int?)null;
            }

            if (sender == IncreaseDomain())
            {
                ResolveAddin();
            }
        }

        private void DetachPartition()
        {
            ResolveAddin();
            InsertEditor();
        }

        /// <summary>
        /// Writes this leg's fader index into the first slave's DSP block (the local named master)
        /// under that block's lock. A null cached index is passed through as is.
        /// </summary>
        private void ResolveAddin()
        {
            MenuSettings master = nextData;
            if (master != null)
            {
                int? leg = QuoteAction();
                if (leg != null)
                {
                    lock (master.cancelList)
                    {
                        if (master.ExtractMenu != null)
                        {
                            var value = childFilter.CurrentBoolValue.BoolValue ? nameDisposed : lineInstance;
                            master.ExtractMenu.SetAutoFaderIndex(leg.Value, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes this leg's input route and writes it into the first slave's DSP block. The
        /// condition reads as (Sub component) || !ExitComponent, so a Sub leg gets SILENCE without
        /// querying the fader. Any fader that cannot supply an output also gives SILENCE.
        /// </summary>
        private void InsertEditor()
        {
            MenuSettings master = nextData;
            if (master != null)
            {
                int? leg = QuoteAction();
                if (leg != null)
                {
                    BitmapSettings sender = IncreaseDomain();
                    int usedOutput;
                    if (FormatComponent != null &&
                    FormatComponentInfo.GetFormatComponent().ComponentType == FormatComponentType.Sub ||
                    !sender.ExitComponent(out usedOutput, 0))
                    {
                        usedOutput = FixedRoutes.SILENCE;
                    }
                    // If the first slave's DSP block has been freed, the route is simply dropped.
                    lock (master.cancelList)
                    {
                        var dspBlock = master.ExtractMenu;
                        if (dspBlock == null)
                        {
                            return;
                        }
                        dspBlock.SetInputRoute(leg.Value, usedOutput);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first slave may read: it goes WriteOnly when every slave is isolated or when
        /// BatchBuildDialog (reported as InUse by the diagnostics) is false. Every other block's
        /// DSP is always WriteOnly.
        /// </summary>
        private void SplitTemplate()
        {
            lock (cancelList)
            {
                if (ExtractMenu != null)
                {
                    if (DisposeForm)
                    {
                        ExtractMenu.ReadWrite = AllSlavesAreIsolated || !BatchBuildDialog() ?
                            AutoMixMemberProcess.ReadWriteState.WriteOnly :
                            AutoMixMemberProcess.ReadWriteState.ReadAndWrite;
                    }
                    else
                    {
                        ExtractMenu.ReadWrite = AutoMixMemberProcess.ReadWriteState.WriteOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Isolated means the group record exists and at least one pairing holds: first fader
        /// SelectPartition with UpdateStub, first fader DeployBitmap with InsertEmulator, or second
        /// fader DeployBitmap with CopyCondition. The group-wide recompute runs only when this
        /// result changes.
        /// </summary>
        private void ReplaceSymbol()
        {
            bool isIsolated = (currentAddress != null) && (queryToken.SelectPartition && currentAddress.UpdateStub || queryToken.DeployBitmap && currentAddress.InsertEmulator || propStoreInitialized.DeployBitmap && currentAddress.CopyCondition);
            if (IsIsolated != isIsolated)
            {
                IsIsolated = isIsolated;
                BatchBuildCondition();
            }
        }

        /// <summary>
        /// A master reads its own slaves, while a slave reads the slaves of its first master; a
        /// slave with no master does nothing. All() returns true on an empty set, but then there is
        /// no slave to update.
        /// </summary>
        private void BatchBuildCondition()
        {
            MenuSettings[] slaves = Regularity.IsMasterRegularity()
                ? UncheckResource.ToArray()
                : UnregisterPlugin?.UncheckResource.ToArray();
            if (slaves != null)
            {
                bool allSlavesAreIsolated = slaves.All(slave => slave.IsIsolated);
                foreach (MenuSettings slave in slaves)
                {
                    slave.AllSlavesAreIsolated = allSlavesAreIsolated;
                    slave.SplitTemplate();
                }
            }
        }

        public void RemoveIcon()
        {
            firstManager.UpdateMeterSourceInfo();
            userDataEnabled.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Every member's meters are driven from the first slave's block, or from this block when
        /// no first slave is known.
        /// </summary>
        private void DisconnectActivator()
        {
            MenuSettings master = nextData ?? this;

            userDataEnabled.AddDrive(master);
            firstManager.AddDrive(master);
        }

        /// <summary>
        /// The old group record is detached before the new one is attached, so callbacks and the
        /// slave depth link stay bound to only one group. A lookup that yields null leaves the
        /// block unbound and, through ReplaceSymbol, not isolated.
        /// </summary>
        private void PublishTextFile()
        {
            if (currentAddress != null)
            {
                currentAddress.UsageUpdatedCallback -= ReplaceSymbol;
                currentAddress.SlaveDepthFunction.ConnectStream(nameCache);
            }

            currentAddress = TempestCentreSection.EarlyAccess.ExitPackage.ViewTemplate(nextPropStore.CurrentIntValue);
            if (currentAddress != null)
            {
                currentAddress.UsageUpdatedCallback += ReplaceSymbol;
                currentAddress.SlaveDepthFunction.FormatWindow(nameCache);
            }

            ReplaceSymbol();
        }

        /// <summary>
        /// Runs when the Write To 2nd Gain switch changes: the selected fader block differs, so
        /// both the fader index and the route are sent again.
        /// </summary>
        public void ExtractSymbol()
        {
            ResolveAddin();
            InsertEditor();
        }

        /// <summary>
        /// Refreshes the read/write state, then shows the auto gain meter only while windowToken is
        /// true.
        /// </summary>
        public override void UpdateActivator()
        {
            SplitTemplate();
            userDataEnabled.SetOutputValidity(windowToken.CurrentBoolValue.BoolValue ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }

        /// <summary>
        /// Rebinds to the new group first, then, on the first slave only, stores the group 0-based.
        /// For example, with GroupedMin 1, a group value of 3 gives DSP Group 2.
        /// </summary>
        public void CheckQueue()
        {
            PublishTextFile();
            lock (cancelList)
            {
                if (ExtractMenu != null && DisposeForm)
                {
                    ExtractMenu.Group = nextPropStore.CurrentIntValue - (int)nextPropStore.GroupedMin;
                    Sev.TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" new DSP value Group={2}", Regularity, Regular, ExtractMenu.Group);
                }
            }
        }

        /// <summary>
        /// Copies the weight knob into the DSP block; this only has an effect on the first slave.
        /// </summary>
        public void SearchSolution()
        {
            lock (cancelList)
            {
                if (ExtractMenu != null && DisposeForm)
                {
                    ExtractMenu.WeightDb = (float)caption.CurrentRealValue.RealValue;
                    Sev.TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" new DSP value WeightDb={2}", Regularity, Regular, ExtractMenu.WeightDb);
                }
            }
        }

        /// <summary>
        /// Copies the IsSlave switch into the DSP block; this only has an effect on the first
        /// slave.
        /// </summary>
        public void DisableAssistant()
        {
            lock (cancelList)
            {
                if (ExtractMenu != null && DisposeForm)
                {
                    ExtractMenu.IsSlave = reasonCache.CurrentBoolValue.BoolValue;
                    Sev.TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" new DSP value IsSlave={2}", Regularity, Regular, ExtractMenu.IsSlave);
                }
            }
        }

        /// <summary>
        /// Handler for the REG command: it lists each master regularity with its numeric value, for
        /// use as SHOW's first argument.
        /// </summary>
        static void EditConfig()
        {
            Console.WriteLine("Regularities available are:");
            foreach (AssignerRegularity redundancy in Enum.GetValues(typeof(AssignerRegularity)))
            {
                if (redundancy.IsMasterRegularity())
                {
                    Console.WriteLine("{0} {1}", (int)redundancy, redundancy);
                }
            }
        }

        /// <summary>
        /// Handler for the SHOW command. It reads a master regularity number and a regular number,
        /// checks that the regularity is defined and is a master one, and looks up its formatted
        /// entry. It then prints the member data of one leg or of all legs.
        /// </summary>
        static void CloseStore()
        {
            int intValue;
            Singleton<Interp>.Instance.GetInt(out intValue);
            int nextNumber;
            Singleton<Interp>.Instance.GetInt(out nextNumber);

            if (!Enum.IsDefined(typeof(AssignerRegularity), intValue))
            {
                Console.WriteLine("Regularity {0} is not a valid regularity. Use ShowRegularities to see valid entries", intValue);
                return;
            }

            AssignerRegularity regularity = (AssignerRegularity)intValue;
            if (!regularity.IsMasterRegularity())
            {
                Console.WriteLine("Regularity {0} is not a Master regularity. Use ShowRegularities to see valid entries", regularity);
                return;
            }

            PathFormatter format = DiskLoader.IncreaseProject.ConnectPath(regularity, nextNumber);
            if (format == null)
            {
                Console.WriteLine("Couldn't find formatted entry for {0} {1}", regularity, nextNumber);
                return;
            }

            List<Path> paths = format.InsertPath.ToList<Path>();
            if (paths.Count == 0)
            {
                Console.WriteLine("{0} {1} doesn't have a format, so doesn't have any slaves to show", regularity, nextNumber);
                return;
            }

            int from, to;
            // With no slave number given, every leg from 0 to Count-1 is shown; with a number,
            // only that leg is shown.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                from = 0;
                to = paths.Count - 1;
            }
            else
            {
                Singleton<Interp>.Instance.GetInt(out from);
                to = from;
            }

            for (int leg = from; leg <= to; leg++)
            {
                // A leg outside the range is reported and skipped, so a single bad number prints
                // only the range message.
                if (leg < 0 || leg >= paths.Count)
                {
                    Console.WriteLine("{0} {1} doesn't have slave number {2} - valid range is 0..{3}", regularity, nextNumber, leg, paths.Count - 1);
                    continue;
                }

                Path path = paths[leg];
                MenuSettings member = path.GetProcessingBlock(Path.ProcessingBlockType.AutoMixMemberBlock) as MenuSettings;
                Console.WriteLine();
                if (member == null)
                {
                    Console.WriteLine("Path {0} doesn't have an AutoMix Member ProcessingBlock.", path);
                    continue;
                }

                Console.WriteLine("Path {0} (leg {1}) has AutoMix Member data:", path, leg);
                member.SaveToolbox();
            }
        }

        /// <summary>
        /// Prints the first-slave link, the DSP block number and, when a block exists, each input
        /// route, fader index, the read/write state and the 0-based group, followed by the 1-based
        /// group value and the flags.
        /// </summary>
        private void SaveToolbox()
        {
            Console.WriteLine("  IsFirstSlave {0}; First slave {1} {2}.", DisposeForm, nextData == null ? "null" : nextData.Regularity.ToString(), nextData == null ? "" : nextData.Regular.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("  DSP ProcessBlock num {0}.", ExtractMenu?.Num.ToString(CultureInfo.InvariantCulture) ?? "-");
            if (ExtractMenu != null)
            {
                Console.Write("    DSP inputs:");
                for (int radioId = 0; radioId < ExtractMenu.NumInputs; radioId++)
                {
                    Console.Write(" {0}", ExtractMenu.GetInputRoute(radioId));
                }
                Console.WriteLine();
                Console.Write("    DSP using Fader block nums:");
                for (int radioId = 0; radioId < ExtractMenu.NumInputs; radioId++)
                {
                    Console.Write(" {0}", ExtractMenu.GetAutoFaderIndex(radioId));
                }
                Console.WriteLine();
                Console.WriteLine("    DSP Read/Write state {0}.", ExtractMenu.ReadWrite);
                Console.WriteLine("    DSP Group {0} (0-based).", ExtractMenu.Group);
            }
            Console.WriteLine("  Group Function value {0} (1-based).", nextPropStore.CurrentIntValue);
            Console.WriteLine("  IsIsolated {0} (only set for DSP slaves).", IsIsolated);
            Console.WriteLine("  InUse {0}.", BatchBuildDialog());
        }
        /// <summary>
        /// Creates the PathAutoMix command level with its REG and SHOW commands and adds it to the
        /// shared interpreter.
        /// </summary>
        static void SearchAction()
        {
            CmdLevel pathAutoMix = new CmdLevel("PathAutoMix", "Path-based Automix diagnostics");
            pathAutoMix.AddCmd(new Cmd("REG", "Shows the regularity numbers taken by other commands", EditConfig));
            pathAutoMix.AddCmd(new Cmd("SHOW", "<MasterRegularity> <MasterRegular> [Slave Num (0 based)] Displays AutoMix Member data for path", CloseStore));

            Singleton<Interp>.Instance.AddCmd(pathAutoMix);
        }
    }

    /// <summary>
    /// Weight knob from -24 to 24, displayed as gain and starting at 0. It is stored in snapshots
    /// with an offset and linked master to slave; each hardware update is passed to the owning
    /// block's SearchSolution.
    /// </summary>
    class ActionOptions : RealGenericFunction
    {
        private static readonly string[] nextUri = new[] { "Wght", "Weight" };
        private readonly MenuSettings rootUserData;

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);

        public ActionOptions(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuSettings activeNames)
            : base(windowCount, -24, 24)
        {
            rootUserData = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken, // NVRAM name
                    reasonCount,           // Regularity
                    syncObjectLength,           // Regular
                    activeKeywords,           // GainIndex
                    DisplayAs.DisplayAsGain,
                    nextUri,                   // Captions
                    this               // Function
                    ),
                new OffsetRealSnapshotStorageGenericStorage( // Cached Storage type
                    this,                                     // Function
                    rootUserData.AutoSection),                   // AutoSectionData
                new LinkToMasterSlaveGenericGrouping( // Grouping type
                    this)                            // Function
            );
        }

        protected override void UpdateHardware()
        {
            rootUserData.SearchSolution();
        }
    }

    /// <summary>
    /// Write To 2nd Gain switch, starting false (FaderBlock) and linked master to slave; each
    /// hardware update re-sends the leg's fader index and route through ExtractSymbol.
    /// </summary>
    class PaneStream : BoolGenericFunction
    {
        private static readonly string[] nextUri = { "Gn 2", "2nd Gain", "Write To 2nd Gain" };
        private readonly MenuSettings rootUserData;

        public PaneStream(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuSettings activeNames)
            : base(BoolValueEventArgs.False, false)
        {
            rootUserData = activeNames;
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken, // NVRAM name
                    reasonCount,           // Regularity
                    syncObjectLength,           // Regular
                    activeKeywords,           // AssignerGroupIndex
                    nextUri,                   // Captions
                    this),               // Function
                new SnapshotStorageGenericStorage( // Cached Storage type
                    this,                   // Function
                    activeNames.AutoSection),   // AutoSectionData
                new LinkToMasterSlaveGenericGrouping( // Grouping type
                    this)                            // Function
            );
        }

        protected override void UpdateHardware()
        {
            rootUserData.ExtractSymbol();
        }
    }

    /// <summary>
    /// LFO shape selector for AutoPanServer, starting at Sin and linked master to slave; each
    /// hardware update calls UpdateLfoShape on the owning server.
    /// </summary>
    class DatabaseList : EnumGenericFunction<AutoPanLfoShape>
    {
        private readonly AutoPanServer currentPath;
        private static readonly EnumValueEventArgs<AutoPanLfoShape> windowCount = EnumValueEventArgs<AutoPanLfoShape>.GetEnumValueEventArgs(AutoPanLfoShape.Sin);
        private static readonly string[] nextUri = { "Shp", "Shape" };

        public DatabaseList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AutoPanServer activeNames)
            : base(windowCount)
        {
            currentPath = activeNames;
            SetFunctions(
                new EnumGenericAssignerFunction<AutoPanLfoShape>(
                    nameToken,                                     // Name
                    reasonCount,               // Regularity
                    syncObjectLength,                     // Regular
                    activeKeywords,                     // GainIndex (ie Generic Assigner Index)
                    nextUri,                      // Captions
                    this,                          // Function
                    DisplayAs.DisplayAsEnum               // How value is displayed
                ),
                new SnapshotStorageGenericStorage(       // Cached Storage type
                    this,                           // Function
                    currentPath.AutoSection),   // AutoSectionData
                new LinkToMasterSlaveGenericGrouping( // Grouping type
                    this)                            // Function
            );
        }
        protected override void UpdateHardware()
        {
            currentPath.UpdateLfoShape();
        }
    }
}
