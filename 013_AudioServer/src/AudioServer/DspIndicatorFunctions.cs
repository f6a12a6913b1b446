/*
 * Defines the DSP indicator functions and the assigner wrappers that trace the input they accept.
 * BitmapLoader selects a redundancy rank and DiskProvider holds a permit flag. Both forward every
 * hardware update to a TemplateFactory, through ReplaceStore and TestGroup respectively. Their
 * nested assigner subclasses call the base action first and log the input, the source surface and
 * the result only when the action is not ignored. DialogStream holds a shared boolean and copies
 * it into each FunctionSet registered with it, both on registration and on every later change.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Enum function over RedundancyRank that starts at Main and shows its value as a boolean.
    /// </summary>
    internal class BitmapLoader : EnumGenericFunction<RedundancyRank>
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("ActiveDspFunction", SourceLevels.Information);
        private static readonly EnumValueEventArgs<RedundancyRank> activeSession = EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs(RedundancyRank.Main);
        /// <summary>
        /// With redundant DSP support the choices are Main and Stby; otherwise a one-element array
        /// holding the enum's default value.
        /// </summary>
        public static readonly RedundancyRank[] windowID =
            Options.Options.SupportsRedundantDsp ? new[] { RedundancyRank.Main, RedundancyRank.Stby } : new RedundancyRank[1];

        private static readonly string[] childSession = { "Actv", "Active DSP" };
        private readonly TemplateFactory previousTimer;

        public BitmapLoader(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap,
                            TemplateFactory nodeLength
            )
            : base(activeSession, windowID, false)
        {
            previousTimer = nodeLength;
            SetFunctions(new FileLoader(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Each value change is passed on to the owning TemplateFactory.
        /// </summary>
        protected override void UpdateHardware()
        {
            previousTimer.ReplaceStore();
        }

        /// <summary>
        /// Enum assigner shown as a boolean; it adds an Information trace for every accepted input.
        /// </summary>
        private class FileLoader : EnumGenericAssignerFunction<RedundancyRank>
        {
            public FileLoader(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength,
                              EnumGenericFunction<RedundancyRank> nextReason)
                : base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason, DisplayAs.Boolean)
            { }

            public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
                                                          out bool ignoreAction)
            {
                // The base decides both the result and ignoreAction; this override only adds
                // logging.
                var result = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

                if (!ignoreAction)
                {
                    parentReason.TraceEvent(TraceEventType.Information, 0,
                                          "ActiveDspFunction received input {0} from {1} so applying {2}.", linkedRawInputVal,
                                          linkedRawInputVal.SurfaceId, result);
                }

                return result;
            }
        }
    }

    /// <summary>
    /// Boolean permit flag that uses NoGenericStorage rather than snapshot or showfile storage.
    /// </summary>
    internal class DiskProvider : BoolGenericFunction
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("DspConnectionPermittedFunction",
                                                                                           SourceLevels.Information);

        private static readonly string[] childSession = { "Prmt", "DSP Connection Permitted" };
        private readonly TemplateFactory previousTimer;

        /// <summary>
        /// The initial value comes from nextReason rather than a fixed default.
        /// </summary>
        public DiskProvider(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap,
                            TemplateFactory nodeLength, bool nextReason
        )
            : base(BoolValueEventArgs.GetBoolValueEventArgs(nextReason), false)
        {
            previousTimer = nodeLength;
            SetFunctions(new TreeNodeDictionary(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Each value change triggers TestGroup on the owning TemplateFactory.
        /// </summary>
        protected override void UpdateHardware()
        {
            previousTimer.TestGroup();
        }

        /// <summary>
        /// Switch assigner that traces each input it does not ignore.
        /// </summary>
        private class TreeNodeDictionary : SwitchGenericAssignerFunction
        {
            public TreeNodeDictionary(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength, BoolGenericFunction nextReason)
                : base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason) { }

            public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
                                                          out bool ignoreAction)
            {
                var result = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

                if (!ignoreAction)
                {
                    parentReason.TraceEvent(TraceEventType.Information, 0,
                                          "DspConnectionPermittedFunction received input {0} from {1} so applying {2}.", linkedRawInputVal,
                                          linkedRawInputVal.SurfaceId, result);
                }

                return result;
            }
        }
    }

    /// <summary>
    /// Showfile-stored switch, default true, whose value is mirrored into registered FunctionSets.
    /// </summary>
    internal class DialogStream : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.True;
        private readonly List<FunctionSet> propStore = new List<FunctionSet>();
        /// <summary>
        /// Last value pushed to the registered sets, used to skip updates that do not change it.
        /// </summary>
        private bool currentSession;

        public DialogStream(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength,
                            GenericStorageProjectItemType nextReason = GenericStorageProjectItemType.Misc)
            : base(wrapperID)
        {
            currentSession = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, this),
                         new ShowfileStorageGenericStorage(this, nextReason),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Sets are updated only on an actual change; for example, true to true does nothing, while
        /// true to false calls FormatIcon(false) on each set.
        /// </summary>
        protected override void UpdateHardware()
        {
            bool clientMask = CurrentBoolValue.BoolValue;

            if (clientMask != currentSession)
            {
                currentSession = clientMask;

                foreach (var function in propStore)
                {
                    JoinEmulator(function);
                }
            }
        }

        /// <summary>
        /// Applies the current value at once so late registrants start in sync; the same set added
        /// twice is updated twice.
        /// </summary>
        public void SaveStream(FunctionSet queryHeader)
        {
            propStore.Add(queryHeader);
            JoinEmulator(queryHeader);
        }

        private void JoinEmulator(FunctionSet queryHeader)
        {
            queryHeader.FormatIcon(CurrentBoolValue.BoolValue);
        }
    }
}
