/*
 * Exposes the automix groups' settings as assignable console functions and pushes their values
 * into the DSP automix processes. ControlAttribute builds one DomainLoader per automix group
 * number and hands them out by number. Each DomainLoader allocates a DSP process and registers
 * seven functions under the AutoMixGroup section. Depth, attack, release and legacy mode are
 * written straight into the DSP under a per-group lock. A change to the secondary-fader follow
 * switch raises the group's childNode event through JoinBitmap instead, so subscribers must read
 * the current flags back through the boolean properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.FunctionsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.ResetLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Boolean switch whose hardware update is forwarded to its automix group as a notification
    /// rather than a DSP write.
    /// </summary>
    internal class MethodLoader : BoolGenericFunction
    {
        /// <summary>
        /// Name strings handed to the switch assigner function, ordered from shortest to longest.
        /// </summary>
        private static readonly string[] childSession = { "Ind", "Flw Ind", "Follow Independent Fader" };
        private readonly ControlAttribute.DomainLoader activeAddress;

        public MethodLoader(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ControlAttribute.DomainLoader nodeLength, AutoSection nextReason)
            : base(BoolValueEventArgs.False, false)
        {
            // The group is required because UpdateHardware dereferences it on every value change.
            PriroraAssert.Assert(nodeLength != null);
            activeAddress = nodeLength;
            // The value is persisted with snapshots under the section passed in and is never
            // grouped.
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
                new SnapshotStorageGenericStorage(this, nextReason),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// This raises the group's childNode event; listeners read the new state back from
        /// AllocateImage.
        /// </summary>
        protected override void UpdateHardware()
        {
            activeAddress.JoinBitmap();
        }
    }

    /// <summary>
    /// Boolean switch for the group's legacy mode; starts false and is stored in snapshots like
    /// MethodLoader.
    /// </summary>
    internal class ServerDictionary : BoolGenericFunction
    {
        private static readonly string[] childSession = { "Lgcy", "Legacy", "Legacy Mode" };
        private readonly ControlAttribute.DomainLoader activeAddress;

        public ServerDictionary(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ControlAttribute.DomainLoader nodeLength, AutoSection nextReason)
            : base(BoolValueEventArgs.False, false)
        {
            activeAddress = nodeLength;
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
                new SnapshotStorageGenericStorage(this, nextReason),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Rewrites the DSP sum method from the switch's current value.
        /// </summary>
        protected override void UpdateHardware()
        {
            activeAddress.PublishView();
        }
    }

    /// <summary>
    ///     Represents a set of automix bays.
    ///     Creates AutoMixGroup grid elements.
    /// </summary>
    internal class ControlAttribute : ProcessingBlock
    {
        /// <summary>
        /// Section tag given to the block and to every function that each group registers.
        /// </summary>
        private const AutoSection userDataToken = AutoSection.AutoMixGroup;
        /// <summary>
        /// Keyed by automix group number; filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<int, DomainLoader> timerAvailable = new Dictionary<int, DomainLoader>();
        private static readonly SeverityTraceSource rootFont = new SeverityTraceSource("AutoMixGroups");

        /// <summary>
        /// Creates one DomainLoader for each number yielded by AllRegulars; Dictionary.Add throws
        /// if a number repeats.
        /// </summary>
        public ControlAttribute()
            : base(AssignerRegularity.Audio, 0, userDataToken, LedColourType.Magenta)
        {
            foreach (var slaveDepthIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.NumberOfAutoMixGroups))
            {
                timerAvailable.Add(slaveDepthIndex, new DomainLoader(AssignerRegularity.NumberOfAutoMixGroups, slaveDepthIndex, this));
            }
        }

        /// <summary>
        /// Returns null for an unknown group number after tracing an error, so callers must check
        /// the result.
        /// </summary>
        public DomainLoader DisposeForm(int queryHeader)
        {
            if (!timerAvailable.TryGetValue(queryHeader, out var domainLoader))
            {
                rootFont.TraceEvent(TraceEventType.Error, 0, string.Format("Failed to find data for AutoMix group {0}", queryHeader));
                return null;
            }

            return domainLoader;
        }

        /// <summary>
        /// One automix group: owns its allocated DSP process and the functions that drive it.
        /// </summary>
        internal class DomainLoader
        {
            private readonly DiskTree queryHeader;
            private readonly FormFactory currentKeywords;
            private readonly DiskContext firstUserData;
            private readonly SymbolInvoker timerMap;
            private readonly MethodLoader nodeLength;
            private readonly ServerDictionary nextReason;
            private readonly AutoMixGroupProcess namesSet;
            private readonly AddinSettings parentQuery;
            private readonly int outputID;
            /// <summary>
            /// Serialises DSP writes and their trace lines for this group only.
            /// </summary>
            private readonly object previousOutput = new object();

            public DomainLoader(AssignerRegularity queryHeader, int currentKeywords, ControlAttribute firstUserData)
            {
                outputID = currentKeywords;
                // If allocation fails, the failure is traced and asserted, and construction
                // carries on with a null process.
                namesSet = DspEngine.AddCommand.AutoMixGroups.Allocate();
                if (namesSet == null)
                {
                    rootFont.TraceEvent(TraceEventType.Error, 0, "Failed to get DSP for AutoMix group {0}", outputID);
                    PriroraAssert.Assert(false);
                }

                // Every function gets this group's index, sub-index 0, this group as its target
                // and the AutoMixGroup section, then is registered with the owning block.
                firstUserData.StoreFunction(parentQuery = new AddinSettings("AutoMixGroupSlaveDepth", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(this.queryHeader = new DiskTree("AutoMixGroupAttack", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(this.currentKeywords = new FormFactory("AutoMixGroupRelease", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(this.firstUserData = new DiskContext("AutoMixGroupFollowMute", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(timerMap = new SymbolInvoker("AutoMixGroupFollowMainFader", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(nodeLength = new MethodLoader("AutoMixGroupFollowSecondaryFader", queryHeader, currentKeywords, 0, this, userDataToken));
                firstUserData.StoreFunction(nextReason = new ServerDictionary("AutoMixGroupLegacyMode", queryHeader, currentKeywords, 0, this, userDataToken));
            }

            public AddinSettings SlaveDepthFunction => parentQuery;
            /// <summary>
            /// Read-only views of the three follow switches, taken from their current values at
            /// call time.
            /// </summary>
            public bool ClearStore => firstUserData.CurrentBoolValue.BoolValue;
            public bool CloneView => timerMap.CurrentBoolValue.BoolValue;
            public bool AllocateImage => nodeLength.CurrentBoolValue.BoolValue;

            /// <summary>
            /// Copies the slave depth into the DSP, narrowed from double to float.
            /// </summary>
            public void SelectQueue()
            {
                lock (previousOutput)
                {
                    namesSet.SlaveDepthDb = (float)SlaveDepthFunction.CurrentRealValue.RealValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoMix group {0}, new DSP value SlaveDepthDb={1}", outputID,
                        namesSet.SlaveDepthDb));
                }
            }

            public void DeleteNetwork()
            {
                lock (previousOutput)
                {
                    namesSet.AttackMs = (float)queryHeader.CurrentRealValue.RealValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoMix group {0}, new DSP value AttackMs={1}", outputID, namesSet.AttackMs));
                }
            }


            public void AddAspect()
            {
                lock (previousOutput)
                {
                    namesSet.ReleaseMs = (float)currentKeywords.CurrentRealValue.RealValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, string.Format("AutoMix group {0}, new DSP value ReleaseMs={1}", outputID, namesSet.ReleaseMs));
                }
            }

            /// <summary>
            /// Legacy on selects GroupSum_Linear and off selects GroupMax; for example, switching
            /// legacy off leaves SumMethod at GroupMax.
            /// </summary>
            public void PublishView()
            {
                lock (previousOutput)
                {
                    bool isLegacyMode = nextReason.CurrentBoolValue.BoolValue;
                    namesSet.SumMethod = isLegacyMode ? AutoMixGroupProcess.GroupSumMethod.GroupSum_Linear : AutoMixGroupProcess.GroupSumMethod.GroupMax;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                        $"AutoMix group {outputID}, legacy mode={isLegacyMode}, new DSP value SumMethod={namesSet.SumMethod}");
                }
            }


            /// <summary>
            /// OpenFile, InsertComponent and JoinBitmap all raise the same event, so a subscriber
            /// cannot tell which of them fired.
            /// </summary>
            public void OpenFile()
            {
                childNode?.Invoke();
            }

            public void InsertComponent()
            {
                childNode?.Invoke();
            }

            public void JoinBitmap()
            {
                childNode?.Invoke();
            }

            /// <summary>
            /// Parameterless notification; with no subscribers, raising it does nothing.
            /// </summary>
            public event Action childNode;
        }
    }
}
