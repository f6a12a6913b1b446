/*
 * Defines switch and knob functions, plus a set of wrappers that can be pointed at another strip's
 * functions. The auto cue switch and the three bass amp knobs (bass, mid, post gain) each give
 * SetFunctions their legends, storage and grouping in the constructor. In UpdateHardware each one
 * calls a single method on the resolver it was given, and that method makes the hardware write.
 * ContextService builds one StraightThroughFunction per entry of its static table under a prefixed
 * name and points them all at the no-function id at construction. FreeCondition later aims each
 * wrapper at the same-named function of a given regularity and number.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;

namespace AudioServer
{
    /// <summary> Auto cue switch function. </summary>
    class StubHelper : BoolGenericFunction
    {
        /// <summary>
        /// The auto cue switch starts off.
        /// </summary>
        private static readonly BoolValueEventArgs currentCancel = BoolValueEventArgs.False;
        private static readonly string[] lastUrl = new[] { "ACue", "Auto Cue" };
        private readonly PackageTable wrapperLength;

        /// <summary>
        /// nextReason replaces the default legends when given, and null falls back to lastUrl.
        /// </summary>
        public StubHelper(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, PackageTable nodeLength, string[] nextReason = null)
            : base(currentCancel, false)
        {
            // Uses showfile storage and no grouping, unlike the snapshot-stored knobs in this
            // file.
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
                nextReason ?? lastUrl, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
            wrapperLength = nodeLength;
        }

        protected override void UpdateHardware()
        {
            // The PackageTable makes the hardware write.
            wrapperLength.ExtractNetwork();
        }
    }
    /// <summary>
    ///     Wraps a set of functions under prefixed names, so that they can be pointed
    ///     at the functions of another strip or at no function.
    /// </summary>
    class ContextService
    {
        /// <summary>
        /// One entry per FunctionLoader, pairing the unprefixed wrapped name with its wrapper.
        /// </summary>
        private readonly List<DiskStack> firstUserData = new List<DiskStack>(); 

        /// <summary>
        /// firstUserData is the name prefix; queryHeader and currentKeywords are the regularity and
        /// number used in every wrapper id.
        /// </summary>
        public ContextService(AssignerRegularity queryHeader, int currentKeywords, string firstUserData)
        {
            // Create a StraightThroughFunction for each Function we want to wrap, and link them to the dynamic AssignerIds
            foreach (FunctionLoader functionLoader in ContextService.currentKeywords)
            {
                string wrappedFunctionName = functionLoader.WrappedFunctionName;
                // E.g. a prefix of "Ch" with "Cue" gives the wrapper name "ChCue", while the
                // unprefixed name is kept for FreeCondition.
                string wrapperName = firstUserData + wrappedFunctionName;

                // The control id and the function id share the wrapper name and both use index 0.
                ControlId controlId = new ControlId(wrapperName, queryHeader, currentKeywords, 0);

                StraightThroughFunction wrapperFunction = new StraightThroughFunction(
                    new FunctionId(wrapperName, queryHeader, currentKeywords, 0), controlId,
                    functionLoader.WrapperFunctionColour, functionLoader.WrapperFunctionLegends, true);
                // this. selects the list field rather than the string parameter of the same name.
                this.firstUserData.Add(new DiskStack(wrappedFunctionName, wrapperFunction));
            }

            // New wrappers start pointed at no function.
            ConnectEmulator();
        }

        /// <summary>
        /// Target id that ConnectEmulator uses to point every wrapper at nothing.
        /// </summary>
        private static readonly FunctionId queryHeader = Assigner.TheAssigner.NoFunction.Id;

        /// <summary>
        /// The ten wrapped functions, all green; only FaderGain supplies legends, and the rest pass
        /// null.
        /// </summary>
        private static readonly FunctionLoader[] currentKeywords = new[]
        {
            new FunctionLoader("FaderGain", LedColourType.Green, new[] { "Gain", "Bus Gain" }),
            new FunctionLoader("FaderToZero", LedColourType.Green, null),
            new FunctionLoader("Cue", LedColourType.Green, null),
            new FunctionLoader("Tone", LedColourType.Green, null),
            new FunctionLoader("Talkback", LedColourType.Green, null),
            new FunctionLoader("LocalTalkback", LedColourType.Green, null),
            new FunctionLoader("Ident", LedColourType.Green, null),
            new FunctionLoader("OutputSolo", LedColourType.Green, null),
            new FunctionLoader("Momentary.Talkback", LedColourType.Green, null),
            new FunctionLoader("Momentary.LocalTalkback", LedColourType.Green, null),
        };
        /// <summary>
        /// Points each wrapper at the function with its unprefixed name under the given regularity
        /// and number, index 0; here the parameter queryHeader hides the static no-function id.
        /// </summary>
        public void FreeCondition(AssignerRegularity queryHeader, int currentKeywords)
        {
            foreach (DiskStack di in firstUserData)
            {
                string currentStart = di.WrappedFunctionName;
                di.WrapperFunction.AssignToFunction(new FunctionId(currentStart, queryHeader, currentKeywords, 0));
            }
        }

        /// <summary>
        /// Points every wrapper back at the no-function id, undoing FreeCondition; the unqualified
        /// queryHeader here is the static field.
        /// </summary>
        public void ConnectEmulator()
        {
            foreach (DiskStack di in firstUserData)
            {
                di.WrapperFunction.AssignToFunction(queryHeader);
            }
        }

        /// <summary>
        /// Immutable description of one wrapped function: its name, an optional colour and optional
        /// legends.
        /// </summary>
        private struct FunctionLoader
        {
            private readonly string queryHeader;
            private readonly LedColourType? currentKeywords;
            private readonly string[] firstUserData;

            public FunctionLoader(string queryHeader, LedColourType? currentKeywords = null, string[] firstUserData = null)
            {
                this.queryHeader = queryHeader;
                this.currentKeywords = currentKeywords;
                this.firstUserData = firstUserData;
            }

            public string WrappedFunctionName => queryHeader;

            public LedColourType? WrapperFunctionColour => currentKeywords;

            public string[] WrapperFunctionLegends => firstUserData;
        }

        /// <summary>
        /// Pairs a wrapped function name with the wrapper created for it.
        /// </summary>
        private class DiskStack
        {
            private readonly string queryHeader;
            private readonly StraightThroughFunction currentKeywords;

            public DiskStack(string queryHeader, StraightThroughFunction currentKeywords)
            {
                this.queryHeader = queryHeader;
                this.currentKeywords = currentKeywords;
            }

            public string WrappedFunctionName => queryHeader;

            public StraightThroughFunction WrapperFunction => currentKeywords;
        }
    }

    /// <summary>
    ///     Bass amp bass level.
    /// </summary>
    class FormLoader : RealGenericFunction
    {
        private static readonly string[] childSession = { "Bass" };
        /// <summary>
        /// The knob defaults to 0, and the base call sets its range to -12 to 12.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0.0);
        private readonly NodeResolver captionDisposed;

        ///<summary>
        ///Construct a new bass function.
        ///</summary>
        public FormLoader(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, NodeResolver nodeLength)
            : base(currentCancel, -12.0, 12.0)
        {
            this.captionDisposed = nodeLength;
            // Knob displayed as gain, with offset snapshot storage in the resolver's AutoSection
            // and offset-relative master/slave grouping.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords,
                firstUserData, timerMap,
                DisplayAs.DisplayAsGain, childSession,
                this), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            // Traces the new value through the NodeResolver trace source, then the resolver writes
            // it via ConnectDevice.
            NodeResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BassAmpBassFunction: Update Hardware called "
                + "with value {0}", CurrentRealValue.RealValue);
            captionDisposed.ConnectDevice();
        }
    }
    /// <summary>
    ///     Bass amp mid level.
    /// </summary>
    class DirectoryToken : RealGenericFunction
    {
        private static readonly string[] childSession = { "Mid" };
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0.0);
        private readonly NodeResolver captionDisposed;

        ///<summary>
        ///Construct a new mid function.
        ///</summary>
        public DirectoryToken(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, NodeResolver nodeLength)
            : base(currentCancel, -12.0, 12.0)
        {
            this.captionDisposed = nodeLength;
            // Same setup as FormLoader apart from the Mid legend; only the resolver call in
            // UpdateHardware differs.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords,
                firstUserData, timerMap,
                DisplayAs.DisplayAsGain, childSession,
                this), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            NodeResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BassAmpMidFunction: Update Hardware called "
                + "with value {0}", CurrentRealValue.RealValue);
            // ListMemory makes the hardware write for the mid level.
            captionDisposed.ListMemory();
        }
    }
    /// <summary>
    ///     Bass amp post gain.
    /// </summary>
    class StoreHelper : RealGenericFunction
    {
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0.0);
        private readonly NodeResolver captionDisposed;

        ///<summary>
        ///Construct a new Gain function.
        ///</summary>
        public StoreHelper(string queryHeader, AssignerRegularity currentKeywords,
            int firstUserData, int timerMap, NodeResolver nodeLength)
            : base(currentCancel, -36.0, 12.0)
        {
            this.captionDisposed = nodeLength;
            // Range is -36 to 12 with default 0, and it uses the standard FX output gain legends
            // rather than its own legend array.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords,
                firstUserData, timerMap,
                DisplayAs.DisplayAsGain, StandardLegends.FxOutputGainLegends,
                this), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            NodeResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BassAmpPostGainFunction: Update Hardware called with value "
                                                     + "{0}", CurrentRealValue.RealValue);
            // RebuildStream makes the hardware write for the post gain.
            captionDisposed.RebuildStream();
        }
    }
}
