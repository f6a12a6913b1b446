/*
 * Defines the setting functions of a ListenMicComp processing block and the small helpers around
 * it. OutlineCollection registers its parameter functions, an input switch, a reset and a
 * sidechain-solo function. Each parameter function's UpdateHardware calls back into
 * OutlineCollection. There, under the cancelList lock, the current value is converted and written
 * to a ListenMicCompProcess taken from DspEngine's pool, or nothing happens when no process is
 * allocated. IconQueue keeps an index, an enable flag and a pair of values, and SymbolLoader
 * drives that index from a knob. ContextFactory and OptionsService turn assigner input into plain
 * C# events.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.Adaptors;
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Routes its state one of two ways. With IncreaseProject on and index 0, the stored pair goes
    /// to DspOwner through CheckComponent and then CleanAspect. With IncreaseProject on and a
    /// nonzero index, nameToken.SortVector is asked to refresh that index. While IncreaseProject is
    /// off, only the SortVector calls that some setters make on change still happen.
    /// </summary>
    class IconQueue
    {
        


        /// <summary>
        /// Receives SortVector calls for indices; it is handed this instance through CleanAspect in
        /// the constructor.
        /// </summary>
        private readonly DirectoryScope nameToken;
        private GroupEventArgs reasonCount;
        private bool activeNames = true;
        private bool colorEnabled = true;
        /// <summary>
        /// First value of the pair stored by ReplacePage, sent to DspOwner.CheckComponent. It stays
        /// null until ReplacePage is called and is forwarded as null if so.
        /// </summary>
        private int? syncObjectLength;
        /// <summary>
        /// Second value of the pair, sent to DspOwner.CleanAspect right after the first.
        /// </summary>
        private int? activeKeywords;
        /// <summary>
        /// Selected index. 0 sends the pair to DspOwner; any other value is passed to SortVector.
        /// </summary>
        private int reasonInstance;
        private bool keywords;

        /// <summary>
        /// Registers with the scope, then subscribes ListMemory to the owner's reasonCount event,
        /// so that event makes this instance apply its state again.
        /// </summary>
        public IconQueue(DirectoryScope nameToken, GroupEventArgs reasonCount)
        {
            this.nameToken = nameToken;
            DspOwner = reasonCount;
            this.nameToken.CleanAspect(this);
            DspOwner.reasonCount += ListMemory;
        }

        public GroupEventArgs DspOwner
        {
            get
            {
                return reasonCount;
            }

            private set
            {
                reasonCount = value;
            }
        }

        /// <summary>
        /// True when the index is 0, which chooses the DspOwner path over SortVector.
        /// </summary>
        private bool BatchBuildEmulator
        {
            get { return reasonInstance == 0; }
        }


        private void DeployCommand()
        {

        }

        /// <summary>
        /// Stores a new pair but sends it at once only when the flag is on and the index is 0.
        /// Otherwise the pair is kept and sent later by the CopyCondition or IncreaseProject
        /// setter, or by ListMemory.
        /// </summary>
        public void ReplacePage(int? nameToken, int? reasonCount)
        {
            syncObjectLength = nameToken;
            activeKeywords = reasonCount;
            if (IncreaseProject && BatchBuildEmulator)
            {
                DspOwner.CheckComponent(syncObjectLength);
                DspOwner.CleanAspect(activeKeywords);
            }
        }

        /// <summary>
        /// Setting the same value does nothing. A real change only refreshes the current index
        /// through SortVector, and only while the flag is on and the index is nonzero.
        /// </summary>
        public bool UpdateStub
        {
            get { return activeNames; }
            set
            {
                if (activeNames != value)
                {
                    activeNames = value;
                    if (IncreaseProject && !BatchBuildEmulator)
                    {
                        nameToken.SortVector(reasonInstance);
                    }
                } 
            }
        }

        /// <summary>
        /// Same change rule as UpdateStub, applied to a second flag.
        /// </summary>
        public bool InsertEmulator
        {
            get { return colorEnabled; }
            set
            {
                if (colorEnabled != value)
                {
                    colorEnabled = value;
                    if (IncreaseProject && !BatchBuildEmulator)
                    {
                        nameToken.SortVector(reasonInstance);
                    }
                }
            }
        }

        /// <summary>
        /// On change, the old index goes to SortVector after the field already holds the new one,
        /// so the previously selected target is refreshed too. This first call happens even while
        /// the flag is off. Example: going from 2 to 0 with the flag on calls SortVector(2), then
        /// CheckComponent and CleanAspect with the stored pair.
        /// </summary>
        public int CopyCondition
        {
            get { return reasonInstance; }
            set
            {
                if (reasonInstance != value)
                {
                    var d = reasonInstance;
                    reasonInstance = value;
                    nameToken.SortVector(d);
                    if (IncreaseProject)
                    {
                        if (BatchBuildEmulator)
                        {
                            DspOwner.CheckComponent(syncObjectLength);
                            DspOwner.CleanAspect(activeKeywords);
                        }
                        else
                        {
                            nameToken.SortVector(reasonInstance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On change, SortVector is called for the current index in either direction, including for
        /// index 0. Only when the flag turns on with index 0 is the pair sent to DspOwner; turning
        /// it off sends nothing there.
        /// </summary>
        public bool IncreaseProject
        {
            get { return keywords; }
            set
            {
                if (keywords != value)
                {
                    keywords = value;
                    nameToken.SortVector(reasonInstance);
                    if (IncreaseProject && BatchBuildEmulator)
                    {
                        DspOwner.CheckComponent(syncObjectLength);
                        DspOwner.CleanAspect(activeKeywords);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for DspOwner's reasonCount event. It reapplies the current state with the same
        /// two-way rule as the setters and does nothing while the flag is off.
        /// </summary>
        private void ListMemory()
        {
            if (IncreaseProject)
            {
                if (BatchBuildEmulator)
                {
                    DspOwner.CheckComponent(syncObjectLength);
                    DspOwner.CleanAspect(activeKeywords);
                }
                else
                {
                    nameToken.SortVector(reasonInstance);
                }
            }
        }
    }

    /// <summary>
    /// Integer knob with the legends "Link" and "Link Bus", default 0, maximum colorEnabled; its
    /// value becomes the IconQueue index. So 0 selects IconQueue's DspOwner path and any other
    /// value its SortVector path.
    /// </summary>
    class SymbolLoader : IntRealGenericFunction
    {
        private static readonly string[] nextUri = { "Link", "Link Bus"};

        private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);
        private readonly IconQueue firstNameAndreasonCount;



        /// <summary>
        /// reasonInstance may be null; the knob is then still stored and grouped but drives
        /// nothing.
        /// </summary>
        public SymbolLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AutoSection activeNames, int colorEnabled, IconQueue reasonInstance = null)
            : base(logEnabled, 0, colorEnabled)
        {
            firstNameAndreasonCount = reasonInstance;
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, nextUri, this),
                new SnapshotStorageGenericStorage(this, activeNames), new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Runs for each new value; the IconQueue setter itself ignores a repeat of its current
        /// index.
        /// </summary>
        protected override void UpdateHardware()
        {
            if (firstNameAndreasonCount != null)
            {
                firstNameAndreasonCount.CopyCondition = CurrentIntValue;
            }
        }
    }

    /// <summary>
    /// Percent knob from 0 to 100, default 50, which the block writes to the process as Amount.
    /// </summary>
    class SymbolAttribute : RealGenericFunction
    {
        private OutlineCollection valuesToken;
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50);
        private static readonly string[] nextUri = { "Comp", "Compression"};

        public SymbolAttribute(string nameToken,  int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, OutlineCollection activeNames)
            : base(optionsToken, 0, 100)
        {
            valuesToken = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent, nextUri, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Only logs and triggers the write; the block reads this function's current value itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            OutlineCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
            valuesToken.IncreaseActivator();
        }
    }


    /// <summary>
    /// Switch starting at false; each new value is written to the process as EqIn through SortLine.
    /// </summary>
    class ContextTable : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs optionsToken = BoolValueEventArgs.False;
        private OutlineCollection valuesToken;

        public ContextTable(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, OutlineCollection activeNames)
            : base(optionsToken, false)
        {
            valuesToken = activeNames;

            SetFunctions(new SwitchGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, StandardLegends.FxEQInLegends, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {

        }

        protected override void UpdateHardware()
        {
            OutlineCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompEqInFunction: Update Hardware called with value {0}", CurrentBoolValue);
            valuesToken.SortLine();
        }
    }

    /// <summary>
    /// Knob from -5 to 15, default 0, shown as an integer with the make-up legends; the block
    /// converts it with DBToGain before writing MakeUp.
    /// </summary>
    class DatabaseDesigner : RealGenericFunction
    {
        private OutlineCollection valuesToken;
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0);

        public DatabaseDesigner(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, OutlineCollection activeNames)
            : base(optionsToken, -5, 15)
        {
            valuesToken = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsInt, StandardLegends.DynMakeUpGainLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {

        }

        protected override void UpdateHardware()
        {
            OutlineCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompMakeUpFunction: Update Hardware called with value {0}", CurrentRealValue);
            valuesToken.JoinTemplate();
        }
    }

    /// <summary>
    /// Percent knob from 0 to 100, default 100, written as Mix through RebuildPartition.
    /// </summary>
    class IconLoader : RealGenericFunction
    {
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(100);
        private OutlineCollection valuesToken;

        public IconLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, OutlineCollection activeNames)
            : base(optionsToken, 0, 100)
        {
            valuesToken = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            valuesToken.RebuildPartition();
        }
    }

    /// <summary>
    /// Owns the process handle and every write to it. Each Update method takes the cancelList lock,
    /// returns without effect when no process is allocated, then converts one function's value and
    /// writes one property. Allocation and release take the same lock, so a write cannot run while
    /// the process is being freed.
    /// </summary>
    class OutlineCollection : OptionsDesigner, GroupInfo, TeltanexHelper
    {
        /// <summary>
        /// Typed view of the base's messageList; reading yields null when messageList is empty or
        /// holds another type.
        /// </summary>
        private ListenMicCompProcess AttachServer
        {
            get => (messageList as ListenMicCompProcess);
            set => messageList = value;
        }

        private void EditToolbar()
        {
        }




        /// <summary>
        /// Shared trace source, also used by the function classes above for their Verbose messages.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ListenMicCompBlock");
        /// <summary>
        /// Solo bus stored by GroupInfo.FormatPath and read by OrderDeployment; null until
        /// FormatPath runs.
        /// </summary>
        private SoloBusToFeed lineToken;
        private readonly PluginDictionary nextFont;
        private readonly ContextTable timerTokenAndreasonCount;
        private readonly SymbolAttribute nameIDAndreasonCount;
        private readonly DatabaseDesigner fontToken;
        private readonly IconLoader nextGenerator;
        private readonly PageAttribute propStoreEnabled;

        /// <summary>
        /// Each function gets this block as its owner, so its UpdateHardware calls back into the
        /// matching Update method here. The parameter functions and the external-key switch all get
        /// index 0.
        /// </summary>
        public OutlineCollection(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, LedColourType activeKeywords = LedColourType.Blue)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, true)
        {

            StoreFunction(timerTokenAndreasonCount = new ContextTable("ListenMicCompEqIn", reasonCount, nameToken, 0, this));
            StoreFunction(nameIDAndreasonCount = new SymbolAttribute("ListenMicCompAmount", reasonCount, nameToken, 0, this));
            StoreFunction(fontToken = new DatabaseDesigner("ListenMicCompMakeUp", reasonCount, nameToken, 0, this));
            StoreFunction(nextGenerator = new IconLoader("ListenMicCompMix", reasonCount, nameToken, 0, this));
            StoreFunction(propStoreEnabled = new PageAttribute("ListenMicCompUseExternalKey", nameToken, reasonCount, 0, this));
            SelectDrive("ListenMicCompIn", true, PathLoader.OptionsHelper.reasonCount,
                StandardLegends.FxInLegends);
            AddResetFunction("ListenMicCompReset");

            // The sidechain-solo function is registered with a yellow LED, unlike the other
            // StoreFunction calls here.
            StoreFunction(nextFont = new PluginDictionary("ListenMicCompScSolo", nameToken, reasonCount, 0, this, null, null, null, false), LedColourType.Yellow);
            // Pairs the latching sidechain-solo function with a momentary switch named
            // ListenMicCompMomentaryScSolo.
            new LatchToMomentarySwitch("ListenMicCompScSolo", Regularity, Regular, 0, "ListenMicCompMomentaryScSolo", true, null);
        }

        public override int NumInputs
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Takes a process from DspEngine.AddCommand.ListenMicComps under the lock; the Update
        /// methods write nothing before this has run.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                AttachServer = DspEngine.AddCommand.ListenMicComps.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the same pool and clears the reference, so later Update calls
        /// become no-ops. A second call skips Free because of the null check.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                    DspEngine.AddCommand.ListenMicComps.Free(AttachServer);

                AttachServer = null;
            }
        }

        public void SortLine()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    var eqInActive = timerTokenAndreasonCount.CurrentBoolValue.BoolValue;
                    AttachServer.EqIn = eqInActive;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompProcessingBlock.UpdateEqIn() called for \"{0} {1}\". Written DSP value EqIn={2}", Regularity, Regular, eqInActive);
                }
            }
        }

        public void IncreaseActivator()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    var percentValue = nameIDAndreasonCount.CurrentRealValue.RealValue;
                    // The GUI keeps a percentage and the process takes a fraction; for example, 75
                    // becomes 0.75f.
                    var amount = (float)(percentValue / 100);
                    AttachServer.Amount = amount;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value amount={3}", Regularity, Regular, percentValue, amount);
                }
            }
        }

        public void JoinTemplate()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    var dBValue = fontToken.CurrentRealValue.RealValue;
                    // The GUI value is in dB (range -5 to 15) and goes through DBToGain before the
                    // float cast.
                    var gain = (float)ProcessingBlockUtils.DBToGain(dBValue);
                    AttachServer.MakeUp = gain;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value makeUp={3}", Regularity, Regular, dBValue, gain);
                }
            }
        }

        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    var percentValue = nextGenerator.CurrentRealValue.RealValue;
                    // The same percent-to-fraction step as Amount; the default of 100 gives
                    // mix=1.0f.
                    var mix = (float)(percentValue / 100);
                    AttachServer.Mix = mix;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value mix={3}", Regularity, Regular, percentValue, mix);
                }
            }
        }

        public void IncreasePartition()
        {
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    var useExternalKeyActive = propStoreEnabled.CurrentBoolValue.BoolValue;
                    AttachServer.UseExternalKey = useExternalKeyActive;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", useExternalKeyActive, Regularity, Regular);
                }
            }
        }

        /// <summary>
        /// Stores the solo bus this block feeds, then lets the sidechain-solo function react
        /// through NavigateActivator.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed nameToken)
        {
            lineToken = nameToken;
            if (nextFont != null)
                nextFont.NavigateActivator();
        }

        bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount)
        {
            // Asks SoloFeedHelpers whether the stored solo bus is fed for the given regularity and
            // index; lineToken is still null if FormatPath has not run.
            return SoloFeedHelpers.FeedsSoloBus(lineToken, nameToken, reasonCount);
        }

        /// <summary>
        /// Returns output slot 1 of the allocated process, or null when none is allocated. The lock
        /// keeps the process from being freed between the null check and the call.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? toReturn = null;
            lock (cancelList)
            {
                if (AttachServer != null)
                {
                    toReturn = AttachServer.GetOutputSlot(1);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Sends the sidechain-solo function the same notification as FormatPath, without changing
        /// the stored bus.
        /// </summary>
        void TeltanexHelper.AllocateBuilder()
        {
            if (nextFont != null)
                nextFont.NavigateActivator();
        }

        /// <summary>
        /// This block supplies no panner gains; callers get null.
        /// </summary>
        IPannerGains TeltanexHelper.NavigateMemory()
        {
            return null;
        }

        /// <summary>
        /// Also always null for this block.
        /// </summary>
        FormatComponent TeltanexHelper.CleanEditor
        {
            get { return null; }
        }
    }


    /// <summary>
    /// Switch starting at false, with the external sidechain legends; each value goes to the
    /// process as UseExternalKey through IncreasePartition.
    /// </summary>
    class PageAttribute : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
        private readonly OutlineCollection valuesToken;
        public PageAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, OutlineCollection activeNames)
            : base(windowCount, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.ExtSidechainLegends, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
            valuesToken = activeNames;
        }
        private void DeployAssistant()
        {

        }

        protected override void UpdateHardware()
        {
            OutlineCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ListenMicCompUseExternalKeyFunction: Update Hardware called with value {0}", CurrentBoolValue);
            valuesToken.IncreasePartition();
        }
    }

    /// <summary>
    /// Switch with the single legend "EDIT", starting at false and stored with its owner's
    /// AutoSection; every new value calls HideStore on that owner.
    /// </summary>
    class DriveType : BoolGenericFunction
    {
        private static readonly string[] nextUri = { "EDIT" };
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
        private readonly TreeNodeDesigner rootUserData;

        public DriveType(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TreeNodeDesigner activeNames)
            : base(windowCount, false)
        {
            rootUserData = activeNames;
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {

        }

        protected override void UpdateHardware()
        {
            rootUserData.HideStore();
        }
    }

    /// <summary>
    /// Enum assigner that forwards each enum input to the subscribers of currentLogAndreasonCount.
    /// Input that is not EnumValueEventArgs of the same enum type is ignored.
    /// </summary>
    class ContextFactory<nameToken> : EnumAssignerFunction<nameToken> where nameToken : struct, System.Enum
    {
        public ContextFactory(string d, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, nameToken activeNames, string[] colorEnabled)
            : base(d, reasonCount, syncObjectLength, activeKeywords, activeNames)
        {
            AddLegends(colorEnabled);
        }

        protected override void Input(ValueEventArgs e)
        {
            var evt = e as EnumValueEventArgs<nameToken>;

            if (evt != null)
            {
                // Copying the delegate to a local first means a subscriber removed on another
                // thread between the null check and the call cannot cause a
                // NullReferenceException.
                var handler = currentLogAndreasonCount;
                if (handler != null)
                    handler(evt.EnumValue);
            }
        }

        public event Action<nameToken> currentLogAndreasonCount;
    }

    /// <summary>
    /// Trigger switch with LED states On and Off that raises keywordsHandleAndreasonCount, with no
    /// value, on each trigger; with no subscribers nothing happens.
    /// </summary>
    class OptionsService : TriggerSwitchAssignerFunction
    {
        public OptionsService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, LedStatus.On, LedStatus.Off, null)
        {
            AddLegends(activeNames);
        }

        protected override void TriggerInput()
        {
            // Same local-copy pattern as ContextFactory.Input, for the same reason.
            var handler = keywordsHandleAndreasonCount;
            if (handler != null)
                handler();
        }

        public event Action keywordsHandleAndreasonCount;
    }
}
