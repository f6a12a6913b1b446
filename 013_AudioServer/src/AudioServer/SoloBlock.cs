/*
 * Solo (AFL/PFL) support for a processing path, plus a switch gated by an early-access option.
 * StubDictionary, a StoreStack, builds an AFL and a PFL FunctionManager and registers each in its
 * soloSources dictionary, keyed by source type. Each FunctionManager registers two functions with
 * its owner: a bus selector (DomainOptions) and an on/off function whose bool is read back as
 * RemoveDirectory. Path events and pan or format changes reach StoreStack's abstract hooks.
 * StubDictionary then asks the enabled sources to publish or dispose themselves against every
 * OptionsEventArgs returned by FormatTemplate. Bus queries go through StoreStack.OrderDeployment,
 * which also asks grouped slave blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Latching on/off function that only accepts input while the insert emulator early access option is enabled.
    /// </summary>
    internal class SymbolDesigner : DisableableAssignerFunction
    {
        /// <summary>
        /// Input starts valid whatever the option's current state; validity is only recomputed by
        /// UpdateEnabled when the option next raises OptionChanged.
        /// </summary>
        public SymbolDesigner(string name, AssignerRegularity regularity, int regular, int instance, 
                                string[] legends, ResourceContext context)

            :base(name, regularity, regular, instance, DisplayAs.DisplayAsSwitch, 
                 offValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green)
        {
            AddLegends(legends);
            resourceContext = context;
            // Every constructed instance is kept in the static list so the static option handler
            // can reach it; this class never removes entries.
            instances.Add(this);
        }

        static SymbolDesigner()
        {
            // Runs once per type, so the handler is attached only if the option exists at that
            // moment; if it is null then, OnInsertEmulatorChanged is never called.
            var toggle = TempestCentreSection.EarlyAccess.InsertEmulator;
            if (toggle != null)
            {
                toggle.OptionChanged += OnInsertEmulatorChanged;
            }
        }

        private static bool IsInsertEmulatorEnabled
        {
            get
            {
                var toggle = TempestCentreSection.EarlyAccess.InsertEmulator;
                // A missing option counts as disabled, so input is ignored.
                return toggle != null && toggle.CurrentBoolValue.BoolValue;
            }
        }

        /// <summary>
        /// Press turns the state on and Release turns it off; any other switch event, or any
        /// non-switch argument, leaves the state unchanged, as does every input while the option is
        /// off.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (IsInsertEmulatorEnabled)
            {
                var switchE = e as SwitchValueEventArgs;
                if (switchE != null)
                {
                    bool? value = null;
                    if (switchE.SwitchValue == SwitchEventType.Press)
                    {
                        value = true;
                    }
                    else if (switchE.SwitchValue == SwitchEventType.Release)
                    {
                        value = false;
                    }

                    if (value.HasValue)
                    {
                        SetState(value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps isOn, the resource context and the LED display in step; every state change goes
        /// through here.
        /// </summary>
        private void SetState(bool on)
        {
            isOn = on;
            resourceContext.SearchEditor(on);
            SendToDisplays(on ? onValue : offValue);
        }

        /// <summary>
        /// Marks input invalid while the option is off and forces an on state off, so the function
        /// cannot stay on once input is blocked.
        /// </summary>
        private void UpdateEnabled(bool enabled)
        {
            SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            if (isOn && !enabled)
            {
                SetState(false);
            }
        }
        
        private static void OnInsertEmulatorChanged(object sender, EventArgs e)
        {
            // Reads the option once per instance, so each instance gets the value current at the
            // time of its call.
            foreach (var instance in instances)
            {
                instance.UpdateEnabled(IsInsertEmulatorEnabled);
            }
        }

        private readonly ResourceContext resourceContext;
        private bool isOn;

        private static readonly LedValueEventArgs onValue = LedValueEventArgs.On;
        private static readonly LedValueEventArgs offValue = LedValueEventArgs.Off;
        private static readonly List<SymbolDesigner> instances = new List<SymbolDesigner>(); 
    }

    /// <summary>
    /// Selects the solo bus fed by a solo source and notifies the source when the selection changes.
    /// </summary>
    internal class DomainOptions : EditorManager<SoloBusToFeed>
    {
        /// <summary>
        /// The first bus in soloBuses is the initial selection, so the array must not be empty.
        /// isFixed is passed straight to the base.
        /// </summary>
        public DomainOptions(string name, AssignerRegularity regularity, int regular, int instance,
                            FunctionManager soloSource, SoloBusToFeed[] soloBuses, bool isFixed)
            : base(name, regularity, regular, instance, StandardLegends.SoloBusAssignmentFunctionLegends, 
                  soloBuses[0], isFixed, soloBuses)
        {
            this.soloSource = soloSource;
        }

        /// <summary>
        /// lastBus starts null, so the first call always notifies the source; after that, only a
        /// real change of the selected bus does, and repeated refreshes with the same bus are
        /// ignored.
        /// </summary>
        protected override void UpdateHardware()
        {
            if (!lastBus.HasValue || CurrentEnumValue.EnumValue != lastBus.Value)
            {
                lastBus = CurrentEnumValue.EnumValue;
                // In FunctionManager's own version this re-runs AllocateBuilder on the source's
                // on/off function.
                soloSource.RemoveDockingPane();
            }
        }
        
        private readonly FunctionManager soloSource;
        private SoloBusToFeed? lastBus;
    }

    /// <summary>
    /// Block for providing AFL/PFL to an output
    /// </summary>
    internal class StubDictionary : StoreStack
    {   
        public StubDictionary(AssignerRegularity regularity, int regular, BuilderInvoker path, 
                            AutoSection autoSection, LedColourType ledColour = LedColourType.Green, bool useMeterSolo = false, 
                            PathMainSoloFeedPoint aflFeedPoint = PathMainSoloFeedPoint.PostAll)
            : base(regularity, regular, path, autoSection, ledColour, useMeterSolo)
        {
            this.aflFeedPoint = aflFeedPoint;
            
            // Both sources share this block and the meter-solo setting. AFL uses the configured
            // feed point, green LEDs and no extra function.
            aflSource = new FunctionManager("AFL", this, aflRegularities, aflLegends,
                                                        aflSoloBuses, this.aflFeedPoint,
                                                        ContextManager.PartitionLayout.syncObjectLength, useMeterSolo, null, LedColourType.Green);
            // PFL is fixed at PreFader with yellow LEDs and isPfl set. It gets the extra
            // "BackstopPFL" function only when that option is present.
            pflSource = new DatabaseToken("PFL", this, pflRegularities, pflLegends,
                                                        pflSoloBuses, PathMainSoloFeedPoint.PreFader, 
                                                        ContextManager.PartitionLayout.activeKeywords, useMeterSolo,
                                                        (Options.Options.HasBackstopPfl ? "BackstopPFL" : null),
                                                        LedColourType.Yellow, true);
            // Registration is keyed by each source's type; a second source with the same type
            // would be logged and dropped by AttachPlugin.
            AttachPlugin(aflSource);
            AttachPlugin(pflSource);
        }

        #region Regularity Handling

        private static readonly  string[] aflLegends  = {"AFL"};
        private static readonly string[] pflLegends = { "PFL" };

        private static readonly SoloBusToFeed[] aflSoloBuses = { SoloBusToFeed.AflBus1, SoloBusToFeed.AflBus2 };
        private static readonly AssignerRegularity[] aflRegularities;

        /// <summary>
        /// PFL can also feed the two AFL buses, so every regularity in aflRegularities also ends up
        /// in pflRegularities.
        /// </summary>
        private static readonly SoloBusToFeed[] pflSoloBuses = { SoloBusToFeed.PflBus1, SoloBusToFeed.PflBus2, SoloBusToFeed.AflBus1, SoloBusToFeed.AflBus2 };
        private static readonly AssignerRegularity[] pflRegularities;

        #endregion
        
        static StubDictionary()
        {
            // A regularity is kept if any of its regular instances is fed by any bus in the list.
            // For example, if only instance 2 of a regularity is fed by AflBus1, that regularity
            // appears in both arrays. Sets remove duplicates across instances.
            var afl = new HashSet<AssignerRegularity>();
            var pfl = new HashSet<AssignerRegularity>();
            foreach (var supports in TempestCentreSection.AllSoloDestRegularities)
            {
                foreach (var regNum in supports.AllRegulars())
                {
                    if (aflSoloBuses.Any(soloBusToUse => soloBusToUse.FeedsSoloBus(supports, regNum)))
                    {
                        afl.Add(supports);
                    }
                    if (pflSoloBuses.Any(soloBusToUse => soloBusToUse.FeedsSoloBus(supports, regNum)))
                    {
                        pfl.Add(supports);
                    }
                }
            }
            aflRegularities = afl.ToArray();
            pflRegularities = pfl.ToArray();
        }

        private readonly FunctionManager aflSource;
        private readonly FunctionManager pflSource;
        private readonly PathMainSoloFeedPoint aflFeedPoint;

        /// <summary>
        /// Raised by the path's fontSet event. Only a PostAll AFL source that is switched on is
        /// told to dispose; SaveOptions checks the feed point again.
        /// </summary>
        protected override void ProcessPage(BuilderInvoker path)
        {
            if (aflFeedPoint == PathMainSoloFeedPoint.PostAll && aflSource.RemoveDirectory)
            {
                aflSource.SaveOptions();
            }
        }

        protected override void SearchXmlFile(BuilderInvoker path, Path.ProcessingBlockType blockType, int index)
        {
            // Only the first fader block (index 0) triggers the PFL source; other blocks and
            // indexes do nothing here.
            if (pflSource.RemoveDirectory && blockType == Path.ProcessingBlockType.FaderBlock
                && index == 0)
            {
                pflSource.OpenAssembly();
            }

            // The AFL source reacts to the pre-tone block only when it was built with
            // PreToneTbInject; in the PostAll case it is handled in ProcessPage instead.
            if (aflFeedPoint==PathMainSoloFeedPoint.PreToneTbInject && aflSource.RemoveDirectory &&
                blockType == Path.ProcessingBlockType.PreToneIdTbBlock && index == 0)
            {
                aflSource.ProcessXmlFile();
            }
        }

        /// <summary>
        /// Republishes every source that is currently on. Called on pan gain changes and on format
        /// changes.
        /// </summary>
        protected override void ViewIcon()
        {
            if (aflSource.RemoveDirectory)
            {
                aflSource.PublishPlugin();
            }
            if (pflSource.RemoveDirectory)
            {
                pflSource.PublishPlugin();
            }
        }
    }

    /// <summary>
    /// Provides solo assignment facilities for a given AssignerRegularity
    /// </summary>
    internal class FunctionManager : ContextManager
    {
        public FunctionManager(string name, StubDictionary owner, AssignerRegularity[] regularities,
                               string[] legends, SoloBusToFeed[] soloBuses,PathMainSoloFeedPoint feedPoint,
                               PartitionLayout sourceType, bool useMeterSolo, string extraFunctionId = null, LedColourType? ledColour=null, 
                               bool isPfl=false)
            : base(owner, sourceType)
        {
            // Copied into a set so OrderDeployment membership checks are cheap; regularity and
            // regular come from the owner block, not from this array.
            this.regularities = new HashSet<AssignerRegularity>(regularities);
            this.owner = owner;
            this.feedPoint = feedPoint;
            var reg = owner.Regularity;
            int regNum = owner.Regular;

            // With meter solo the bus list is reduced to SoloBusNone and the selector is passed as
            // fixed. With name "AFL" the selector is named "AFLBusToFeed".
            owner.StoreFunction(versionHeaderAndreasonCount=new DomainOptions(name + "BusToFeed", reg,regNum,0,this,(useMeterSolo?meterSoloBuses:soloBuses),useMeterSolo), ledColour);
            owner.StoreFunction(captionEnabled=new PluginDictionary(name, reg,regNum,0, this,legends,regularities,null,isPfl), ledColour);
            if (!string.IsNullOrEmpty(extraFunctionId))
            {
                owner.StoreAssignerFunction(captionEnabled.BuildMenu(extraFunctionId, legends), null);
            }
            // The adaptor is keyed by the on/off function's id and named "Momentary." plus the
            // source name, for example "Momentary.PFL".
            new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(captionEnabled.GenericAssignerFunction.Id, "Momentary."+name, true);
        }

        private readonly StubDictionary owner;
        private readonly HashSet<AssignerRegularity> regularities;
        protected readonly PluginDictionary captionEnabled;
        protected readonly DomainOptions versionHeaderAndreasonCount;
        private readonly PathMainSoloFeedPoint feedPoint;

        // ReSharper disable once InconsistentNaming
        public bool RemoveDirectory { get { return captionEnabled.CurrentBoolValue.BoolValue; } }

        private static readonly SoloBusToFeed[] meterSoloBuses = {SoloBusToFeed.SoloBusNone};

        /// <summary>
        /// Produces one item per regularity and regular pair. A regularity with regulars 1 and 2
        /// yields two items, and an empty regularity set yields none.
        /// </summary>
        protected override IEnumerable<OptionsEventArgs> FormatTemplate
        {
            get
            {
                return regularities.SelectMany(reg => reg.AllRegulars().Select(regInstance => TempestCentreSection.TheCentreSection.DisableIcon(reg, regInstance)));
            }
        }

        public override PathMainSoloFeedPoint UnregisterTextFile()
        {
            return feedPoint;
        }

        public override void AllocateBuilder()
        {
            captionEnabled.NavigateActivator();
        }

        /// <summary>
        /// Rejects destinations outside this source's regularities before asking the owner, which
        /// then looks the source up again by its own type.
        /// </summary>
        public override bool OrderDeployment(AssignerRegularity regularity, int regular)
        {
            if (!regularities.Contains(regularity))
            {
                return false;
            }
            return owner.OrderDeployment(SoloSourceImplemented, regularity, regular);
        }

        public override bool InsertOutline(AssignerRegularity regularity, int regular)
        {
            // True only if the bus currently chosen in the selector feeds the given destination.
            return versionHeaderAndreasonCount.CurrentEnumValue.EnumValue.FeedsSoloBus(regularity, regular);
        }

        public virtual void RemoveDockingPane()
        {
            AllocateBuilder();
        }
    }

    /// <summary>
    /// Shared functionality for solo blocks
    /// </summary>
    internal abstract class StoreStack : ProcessingBlock, IPanningDest
    {
        protected StoreStack(AssignerRegularity regularity, int regular, BuilderInvoker path, 
                            AutoSection autoSection, LedColourType ledColour = LedColourType.Green,
                            bool useMeterSolo = false)
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            soloPath = path;
            // Only a pan block provides a pan section; without one, panSection stays null and
            // NavigateMemory returns null.
            var panBlock = soloPath.GetProcessingBlock(Path.ProcessingBlockType.PanBlock) as PanProcessingBlock;
            if (panBlock != null)
            {
                panSection = panBlock.PanSection;
            }
            AddGroupAwareFunction();          
            StoreFunction(miscSoloBusAssignment = new BookmarkTable("MiscSoloBusAssignment", regularity, regular, 0, path,
                                                                        useMeterSolo? SoloBusToFeed.SoloBusNone: BookmarkTable.messageIDAndreasonCount, 
                                                                        useMeterSolo? meterSoloBuses : null, useMeterSolo));
            miscSoloBusAssignment.RefreshHardware();
            if (panSection != null)
            {
                panSection.AddPanningDest(this);
            }
            // These three handlers call the abstract hooks, which derived blocks implement using
            // the sources they register after this constructor returns.
            path.fontSet += ProcessPage;
            path.addressCount += SearchXmlFile;
            OptionsEventArgs.pathPosition += FindComponent;
        }
                
        public BuilderInvoker ListAssembly { get { return soloPath; } }
        protected void AttachPlugin(ContextManager soloSource)
        {
            var key = soloSource.SoloSourceImplemented;
            try
            {
                // Dictionary.Add throws on a duplicate key; the error is logged and the first
                // source registered stays in place.
                soloSources.Add(key, soloSource);
            }
            catch (ArgumentException)
            {
                nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to StorePathSoloSource with identifier {0} for {1} {2}.",
                                          key, Regularity, Regular);
            }
        }

        protected ContextManager SaveAspect(ContextManager.PartitionLayout sourceType)
        {
            ContextManager s;
            // Returns null when no source of that type was registered; callers must check.
            soloSources.TryGetValue(sourceType, out s);
            return s;
        }

        public IPannerGains NavigateMemory()
        {
            IPannerGains panner = null;
            if (panSection != null)
            {
                panner = panSection.ActivePanner;
            }
            return panner;
        }
        
        void IPanningDest.PanGainsChanged()
        {
            ViewIcon();
        }

        void IPanningDest.GetDestFormats(out Format format, out Format[] formats)
        {
            format = null;

            // The destination has no single format; only the list from BatchBuildControl is given
            // to the pan section.
            formats = OptionsEventArgs.BatchBuildControl();
        }

        /// <summary>
        /// Raised by the static pathPosition event. The pan section is told first, so republishing
        /// in ViewIcon happens after the pan section has processed the format change.
        /// </summary>
        protected void FindComponent()
        {
            if (panSection != null)
            {
                panSection.DestFormatChanged(this);
            }
            ViewIcon();
        }

        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("SoloBlock");
        private readonly BuilderInvoker soloPath;
        private readonly PanSection panSection;
        private readonly BookmarkTable miscSoloBusAssignment;
        private readonly Dictionary<ContextManager.PartitionLayout, ContextManager> soloSources = new Dictionary<ContextManager.PartitionLayout, ContextManager>();
        private static readonly SoloBusToFeed[] meterSoloBuses = {SoloBusToFeed.SoloBusNone};
        protected abstract void ProcessPage(BuilderInvoker path);
        protected abstract void SearchXmlFile(BuilderInvoker path, Path.ProcessingBlockType blockType, int index);
        protected abstract void ViewIcon();

        /// <summary>
        /// This block counts as feeding the destination when its source's bus feeds it and the feed
        /// point is not NoFeed. A missing source is logged and counts as false. The result is then
        /// ORed with every grouped slave StoreStack's own answer, so one configured slave makes the
        /// whole result true.
        /// </summary>
        public bool OrderDeployment(ContextManager.PartitionLayout sourceType, AssignerRegularity regularity, int regular)
        {
            var soloSource = SaveAspect(sourceType);
            var soloConfigured = false;
            if (soloSource == null)
            {
                nameToken.TraceEvent(TraceEventType.Error, 0, "IsConfiguredToUseBus for {0} {1} failed to find solo source for {2}.",
                                  Regularity, Regular, sourceType);
            }
            else
            {
                soloConfigured = soloSource.InsertOutline(regularity, regular) && soloSource.UnregisterTextFile() != PathMainSoloFeedPoint.NoFeed;
            }
            
            soloConfigured |= GroupingAwareFunction.GetSlaveBlocks().OfType<StoreStack>().Any(sb => sb.OrderDeployment(sourceType, regularity, regular)); 
            
            return soloConfigured;
        }
    }

    internal abstract class ContextManager : TeltanexHelper
    {
        internal enum PartitionLayout
        {
            nameToken, reasonCount, syncObjectLength, activeKeywords
        }
        protected abstract IEnumerable<OptionsEventArgs> FormatTemplate { get; }

        /// <summary>
        /// Set only in the constructor; it is the key used when the owner block registers and looks
        /// up this source.
        /// </summary>
        public ContextManager.PartitionLayout SoloSourceImplemented
        {
            get { return soloSourceType; }
            private set { soloSourceType = value; }
        }
        protected readonly StoreStack windowHandleAndreasonCount;

        FormatComponent TeltanexHelper.CleanEditor
        {
            get { return windowHandleAndreasonCount.FormatComponent; }
        }

        /// <summary>
        /// Returns null unless the path's LoadMenuItem is true and the block matching the feed
        /// point yields a value. PreFader reads the fader block, PostAll reads from RebuildAddin,
        /// and PreToneTbInject reads the pre-tone block. The lock object comes from ExitImage on
        /// the same path.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? c = null;
            var assigner = windowHandleAndreasonCount.ListAssembly;
            lock (assigner.ExitImage())
            {
                if(assigner.LoadMenuItem)
                {
                    var soloTo = UnregisterTextFile();
                    int reg;
                    if (soloTo == PathMainSoloFeedPoint.PreFader)
                    {
                        var control = assigner.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as BitmapSettings;
                        if (control != null && control.ExitComponent(out reg, 0))
                        {
                            c = reg;
                        }
                    }
                    else if (soloTo == PathMainSoloFeedPoint.PostAll && assigner.RebuildAddin().EditContext(out reg, 0))
                    {
                        c = reg;
                    }
                    if(soloTo == PathMainSoloFeedPoint.PreToneTbInject)
                    {
                        var control = assigner.GetProcessingBlock(Path.ProcessingBlockType.PreToneIdTbBlock) as BitmapSettings;
                        if (control != null && control.ExitComponent(out reg, 0))
                        {
                            c = reg;
                        }
                    }
                }
            }
            return c;
        }

        IPannerGains TeltanexHelper.NavigateMemory()
        {
            // Overrides can hide the panner by returning false; by default the owning block's
            // active panner, or null, is passed on.
            if (!ExitMemory())
            {
                return null;
            }
            return windowHandleAndreasonCount.NavigateMemory();
        }

        protected virtual bool ExitMemory()
        {
            return true;
        }

        public abstract bool InsertOutline(AssignerRegularity regularity, int regular);
        public abstract PathMainSoloFeedPoint UnregisterTextFile();

        public abstract bool OrderDeployment(AssignerRegularity regularity, int regular);

        /// <summary>
        /// Publishes only to the items whose ReduceEmulator check accepts this source; the others
        /// are skipped.
        /// </summary>
        public void PublishPlugin()
        {
            foreach (var svm in FormatTemplate)
            {
                if(svm.ReduceEmulator(this))
                    svm.PublishPlugin(this);
            }
        }
        
        public abstract void AllocateBuilder();
        /// <summary>
        /// This method and the next two each dispose only when the source's feed point matches the
        /// path event that called it, so one source reacts to just one of the three events.
        /// </summary>
        public void SaveOptions()
        {
            if (UnregisterTextFile() == PathMainSoloFeedPoint.PostAll)
            {
                DisposeEmulator();
            }
        }

        public void OpenAssembly()
        {
            if (UnregisterTextFile() == PathMainSoloFeedPoint.PreFader)
            {
                DisposeEmulator();
            }
        }

        public void ProcessXmlFile()
        {
            if (UnregisterTextFile() == PathMainSoloFeedPoint.PreToneTbInject)
            {
                DisposeEmulator();
            }
        }

        /// <summary>
        /// Unlike PublishPlugin, this disposes against every item in FormatTemplate without any
        /// check.
        /// </summary>
        private void DisposeEmulator()
        {
            foreach (var svm in FormatTemplate)
            {
                svm.DisposeClient(this);
            }
        }
        private PartitionLayout soloSourceType;
        /// <summary>
        /// Abstract, so only derived sources are created; soloBlock must not be null, because
        /// CleanEditor, QuoteConfig and NavigateMemory all dereference it.
        /// </summary>
        protected ContextManager(StoreStack soloBlock, PartitionLayout sourceType)
        {
            windowHandleAndreasonCount = soloBlock;
            SoloSourceImplemented = sourceType;
        }
        
        protected static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("PathSoloSource");
    }
}
