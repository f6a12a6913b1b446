/*
 * Combines per-slot meter data into shared per-console functions. WindowOptions keeps three
 * parallel per-slot lists under one lock: source info, an active flag and a counter. It publishes
 * them through three assigner functions whose names share one prefix. A TextFileList with a slot
 * index pushes the first source of its prepare data into that slot after its own collation, which
 * asks the combined meter function to prepare again; that function's collation then copies every
 * slot's source into one list. PartitionSite exposes a loudness meter mode with snapshot storage
 * and master/slave linking.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.PatchRouting;

namespace AudioServer
{
    class WindowOptions
    {
        private readonly ToolboxSerializer syncObjectLength;
        private readonly TeltanexLoader activeNames;
        private readonly StreamEditor reasonInstance;
        /// <summary>
        /// Guards all three slot lists, so a slot's source, flag and counter change consistently
        /// across threads.
        /// </summary>
        private readonly object nameToken = new object();
        /// <summary>
        /// The three lists are indexed by the same slot number and stay the same length, because
        /// only BatchBuildEmulator adds to them and it adds to all three at once.
        /// </summary>
        private readonly List<MeterPrepareEventArgs.SourceInfo> activeKeywords = new List<MeterPrepareEventArgs.SourceInfo>();
        private readonly List<bool> colorEnabled = new List<bool>();
        private readonly List<int> keywords = new List<int>();

        public WindowOptions(string nameToken, LedColourType reasonCount = LedColourType.NotSet)
        {
            // Receives this instance so its collation can read every slot's current source through
            // DeployCommand.
            this.syncObjectLength = new ToolboxSerializer(nameToken + "History.CombinedMeters", AssignerRegularity.PerConsole, 0, 0, this, reasonCount);
            this.activeNames = new TeltanexLoader(nameToken + "History.CombinedActive", AssignerRegularity.PerConsole, 0, 0);
            this.reasonInstance = new StreamEditor(nameToken + "History.CombinedResetCount", AssignerRegularity.PerConsole, 0, 0);
        }

        /// <summary>
        /// Shared empty source used for new slots and for slots whose prepare data has no meter
        /// sources.
        /// </summary>
        private static readonly MeterPrepareEventArgs.SourceInfo reasonCount = new MeterPrepareEventArgs.SourceInfo();

        /// <summary>
        /// Registers a new slot and returns its index: the first call returns 0, the second 1, and
        /// each new slot starts with the empty source, an inactive flag and a count of 0.
        /// </summary>
        public int BatchBuildEmulator(TreeNodeDesigner nameToken)
        {
            int d;
            lock (this.nameToken)
            {
                d = this.activeKeywords.Count;
                this.activeKeywords.Add(reasonCount);
                this.colorEnabled.Add(false);
                this.keywords.Add(0);
            }
            return d;
        }

        /// <summary>
        /// Returns a copy so callers can iterate while other threads keep changing the slots.
        /// </summary>
        public List<MeterPrepareEventArgs.SourceInfo> DeployCommand()
        {
            lock (nameToken)
            {
                return new List<MeterPrepareEventArgs.SourceInfo>(this.activeKeywords);
            }
        }

        // Update the source information for this slot.
        public void ReplacePage(int nameToken, MeterPrepareEventArgs reasonCount)
        {
            // The index must come from BatchBuildEmulator; any other value makes the list indexer
            // throw.
            lock (this.nameToken)
            {
                // Only the first source is kept, and it is cloned so later changes to the caller's
                // prepare data do not alter the stored slot.
                this.activeKeywords[nameToken] = reasonCount == null || reasonCount.NumMeterSources == 0
                    ? WindowOptions.reasonCount
                    : (MeterPrepareEventArgs.SourceInfo)reasonCount.SourceInfoList[0].Clone();
            }
            // Called after the lock is released, so the combined meter function is asked to
            // prepare again without this lock held.
            syncObjectLength.PrepareAgain();
        }

        // Update the active state for this slot.
        public void UpdateStub(int nameToken, bool reasonCount)
        {
            List<bool> d;
            lock (this.nameToken)
            {
                this.colorEnabled[nameToken] = reasonCount;
                d = new List<bool>(this.colorEnabled);
            }
            // A copy taken under the lock is passed after the lock is released, so a concurrent
            // update cannot show up in this send.
            activeNames.SendToDisplays(new BoolListValueEventArgs(d));
        }

        public void InsertEmulator(int nameToken)
        {
            List<int> d;
            lock (this.nameToken)
            {
                // With counters [0, 0], a call for slot 1 sends [0, 1] to the displays.
                ++this.keywords[nameToken];
                d = new List<int>(this.keywords);
            }
            reasonInstance.SendToDisplays(new IntListValueEventArgs(d));
        }
    }

    class TeltanexLoader : AssignerFunction
    {
        public TeltanexLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsStringList) { }

        /// <summary>
        /// Input does nothing, so values arriving from displays never change the active flags.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }
    }

    class ToolboxSerializer : AssignerFunction
    {
        private readonly WindowOptions namesInstanceAndreasonCount;

        public ToolboxSerializer(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, WindowOptions activeNames, LedColourType colorEnabled = LedColourType.NotSet)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, null, baseColour: colorEnabled)
        {
            namesInstanceAndreasonCount = activeNames;
        }

        /// <summary>
        /// Input is ignored; this function's data comes only from the WindowOptions slots.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }

        protected override void CollatePrepareData()
        {
            // The prepare data object is created once and reused on later collations.
            if (null == base.PrepareData)
                base.PrepareData = new MeterPrepareEventArgs();
            var namesInstanceAndreasonCount = PrepareData as MeterPrepareEventArgs;
            // Cleared before refilling so sources from an earlier collation do not remain.
            namesInstanceAndreasonCount.SourceInfoList.Clear();
            namesInstanceAndreasonCount.SourceInfoList.AddRange(this.namesInstanceAndreasonCount.DeployCommand());
            base.CollatePrepareData();
        }
    }

    class StreamEditor : AssignerFunction
    {
        public StreamEditor(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsMeter) { }

        /// <summary>
        /// Input is ignored, so counters change only through InsertEmulator.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }
    }

    class TextFileList : SolutionList
    {
        private readonly WindowOptions namesInstanceAndreasonCount;
        private readonly int? messageLengthAndreasonCount;

        public TextFileList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapSettings activeNames, WindowOptions colorEnabled, int? keywords, int meterOffset)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, null, meterOffset)
        {
            this.namesInstanceAndreasonCount = colorEnabled;
            // A null slot index means this list does not feed any combined slot.
            this.messageLengthAndreasonCount = keywords;
        }

        // Overridden to update Combination if necessary.
        protected sealed override void CollatePrepareData()
        {
            // The base collation runs first so PrepareData is current before its first source is
            // copied into the slot.
            base.CollatePrepareData();

            // Both the WindowOptions and the slot index are required; if either is missing, only
            // the base collation happens.
            if (null != this.namesInstanceAndreasonCount && this.messageLengthAndreasonCount.HasValue)
                this.namesInstanceAndreasonCount.ReplacePage(this.messageLengthAndreasonCount.Value, PrepareData as MeterPrepareEventArgs);
        }
    }

    class PartitionSite : EnumGenericFunction<LoudnessMeterMode>
    {
        /// <summary>
        /// Shared value built from the enum's default, passed to the base constructor.
        /// </summary>
        public static readonly EnumValueEventArgs<LoudnessMeterMode> optionsToken = EnumValueEventArgs<LoudnessMeterMode>.GetEnumValueEventArgs(default(LoudnessMeterMode));

        /// <summary>
        /// The single name the assigner function uses for the mode.
        /// </summary>
        private static readonly string[] nextUri = { "Mode" };

        private readonly TreeNodeDesigner rootUserData;

        public PartitionSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TreeNodeDesigner activeNames)
            : base(optionsToken, null, false)
        {
            this.rootUserData = activeNames;

            // Snapshot storage is tied to the designer's AutoSection, and the grouping links the
            // mode between master and slave.
            SetFunctions(new EnumGenericAssignerFunction<LoudnessMeterMode>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Each hardware update adds a line through the designer passed to the constructor.
            rootUserData.AddLine();
        }
    }
}
