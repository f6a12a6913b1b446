/*
 * Real-valued generic function: ClearDrive clamps an incoming real value to the function's
 * PublishNetwork..ExtractServer range, ReplaceAddin pairs input and output for display, and
 * UnregisterTeltanex derives a linked input value by offset or ratio. CollatePrepareData copies
 * the ranges and current settings into a RealPrepareEventArgs before the base runs. Settings live
 * in a CommandAttributeRegistryTree held by lastId. Instances whose only non-default settings are
 * multiplier and scale share one settings object from a static, lock-guarded cache keyed on those
 * two values. Setting the multiplier first copies a shared object, so other instances keep their
 * value, and then calls PrepareAgain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class ComponentEditorRegistryTree : PathInfoRegistryTree
    {
        #region Statics
        /// <summary>
        /// These match the defaults of the constructor parameters and of
        /// CommandAttributeRegistryTree: not inverted, multiplier 1.0, linear scale.
        /// </summary>
        protected const bool defaultInverted = false;
        protected const double defaultMultiplier = 1.0;
        protected const ScaleType defaultScale = ScaleType.Linear;

        /// <summary>
        /// One trace source for all instances; ClearDrive, ReplaceAddin and UnregisterTeltanex
        /// write their type-mismatch errors to it.
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource("KnobGenericAssignerFunction", true);

        // equivalence definitions
        private class CommandAttributeRegistryTree
        {
            /// <summary>
            /// Settings record; CollatePrepareData sends these fields on as TravelInverted,
            /// AccelerateBelow, AccelerateAbove, TravelMultiplier and MappingScale, and NaN in the
            /// two thresholds marks them as unset.
            /// </summary>
            private readonly bool insertPane;
            private readonly double loadControl;
            private readonly double quoteOptions;
            /// <summary>
            /// The only field that is not readonly, because the SaveTemplateAndTestStream setter
            /// changes it; that is why a shared instance must be copied before it is written.
            /// </summary>
            private double navigateSolution;
            private readonly ScaleType splitStore;

            public CommandAttributeRegistryTree(bool v_insertPane = false, double v_loadControl = Double.NaN, double v_quoteOptions = Double.NaN, double v_navigateSolution = 1.0,
                                  ScaleType v_splitStore = ScaleType.Linear)
            {
                insertPane = v_insertPane;
                loadControl = v_loadControl;
                quoteOptions = v_quoteOptions;
                navigateSolution = v_navigateSolution;
                splitStore = v_splitStore;
            }

            /// <summary>
            /// Used by the SaveTemplateAndTestStream setter to detach an instance from the cache,
            /// so the copy can be changed without touching other functions that hold the original.
            /// </summary>
            public CommandAttributeRegistryTree(CommandAttributeRegistryTree source)
                : this(source.InsertPane, source.LoadControl, source.QuoteOptions, source.NavigateSolution, source.SplitStore)
            {
                // copy ctor
            }


            public bool InsertPane { get { return insertPane; } }
            public double LoadControl { get { return loadControl; } }
            public double QuoteOptions { get { return quoteOptions; } }

            public double NavigateSolution
            {
                get { return navigateSolution; }
                set { navigateSolution = value; }
            }
            public ScaleType SplitStore { get { return splitStore; } }

        }

        /// <summary>
        /// Cache key made of multiplier and scale only; instances with equal values must compare
        /// equal so that the dictionary finds the existing shared settings.
        /// </summary>
        private class EditorEventArgsRegistryTree : IEquatable<EditorEventArgsRegistryTree>
        {
            private readonly double detachBookmark;
            private readonly ScaleType joinAspect;

            public EditorEventArgsRegistryTree(double v_detachBookmark, ScaleType v_joinAspect)
            {
                detachBookmark = v_detachBookmark;
                joinAspect = v_joinAspect;
            }

            public double DetachBookmark { get { return detachBookmark; } }
            public ScaleType JoinAspect { get { return joinAspect; } }

            public bool Equals(EditorEventArgsRegistryTree other)
            {
                // Doubles are compared with ==, so a key matches only when the multiplier is
                // exactly the same value and the scale is the same.
                return other != null && DetachBookmark == other.DetachBookmark && JoinAspect == other.JoinAspect;
            }

            public override bool Equals(object other)
            {
                if (ReferenceEquals(other, null))
                    return false;
                // The type test must pass before the cast; any other type, or null, is simply not
                // equal.
                return other is EditorEventArgsRegistryTree && Equals((EditorEventArgsRegistryTree) other);
            }

            public override int GetHashCode()
            {
                // Built from the same two fields that Equals compares, so keys that are equal
                // always hash the same.
                return DetachBookmark.GetHashCode() ^
                       JoinAspect.GetHashCode();
            }


        }

        /// <summary>
        /// Maps (multiplier, scale) to the settings object shared by every instance created with
        /// only those two values set; entries are added in DeleteImageAndTestStream and are not
        /// removed in this class.
        /// </summary>
        private static readonly Dictionary<EditorEventArgsRegistryTree, CommandAttributeRegistryTree> cache =
            new Dictionary<EditorEventArgsRegistryTree, CommandAttributeRegistryTree>();

        /// <summary>
        /// Guards both the lookup-or-add in DeleteImageAndTestStream and the aliasing check in the
        /// multiplier setter, so a copy cannot be skipped while another thread adds the same
        /// object.
        /// </summary>
        private static readonly Object cacheLock = new object();
        #endregion

        #region Settings

        /// <summary>
        /// May be the same object as other instances hold through the cache; change it only through
        /// the copy-on-write path in SaveTemplateAndTestStream.
        /// </summary>
        private CommandAttributeRegistryTree lastId;

        /// <summary>
        /// These getters read straight from lastId, so an instance that shares a cached object
        /// reports the shared values.
        /// </summary>
        public bool ExitConnectionAndTestStream
        {
            get { return lastId.InsertPane; }
        }

        public ScaleType EditPathAndTestStream
        {
            get { return lastId.SplitStore; }
        }

        public double LoadDirectoryAndTestStream
        {
            get { return lastId.LoadControl; }
        }

        public double EditMemoryAndTestStream
        {
            get { return lastId.QuoteOptions; }
        }

        public double SaveTemplateAndTestStream
        {
            get { return lastId.NavigateSolution; }

            set
            {
                lock (cacheLock)
                {
                    // if old id is aliased by more functions, split it
                    if (cache.Values.Contains(lastId))
                        lastId = new CommandAttributeRegistryTree(lastId);

                    // update id
                    lastId.NavigateSolution = value;
                }
                // Called outside the lock, after the new multiplier is in place, so the rebuild
                // sees the updated value.
                PrepareAgain();
            }
        }
        #endregion

        #region Data Members

        private void ProcessDeviceAndTestStream()
        {
        }

        /// <summary>
        /// Returns the shared settings for this multiplier and scale, creating them on the first
        /// request as not inverted with both thresholds NaN. The lookup and the insert run under
        /// one lock, so two threads cannot add the same key twice.
        /// </summary>
        private static CommandAttributeRegistryTree DeleteImageAndTestStream(double loadMinimum, ScaleType toLevel)
        {
            CommandAttributeRegistryTree cachedResult;
            EditorEventArgsRegistryTree temp;
            lock (cacheLock)
            {
                temp = new EditorEventArgsRegistryTree(loadMinimum, toLevel);
                if (!cache.TryGetValue(temp, out cachedResult))
                {
                    cachedResult = new CommandAttributeRegistryTree(false, Double.NaN, Double.NaN, loadMinimum, toLevel);
                    cache.Add(temp, cachedResult);
                }
            }

            return cachedResult;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Only the all-default case (not inverted, both thresholds NaN) uses the cache. Example:
        /// (false, NaN, NaN, 2.0, Logarithmic) gets the shared object for (2.0, Logarithmic), while
        /// passing inverted true gets a private one that no other instance sees.
        /// </summary>
        public ComponentEditorRegistryTree(FunctionId urlList, DisplayAs cancelInitialized, string[] parentVersion,
                                     ToolboxTableRegistryTree childUrl,
                                     bool userDataID = false, ScaleType categoryID = ScaleType.Linear,
                                     double keywordsCount = Double.NaN, double queryCache = Double.NaN,
                                     double containerCollection = 1.0, DisplayUnits categoryEnabled = DisplayUnits.Current)
            : base(urlList, cancelInitialized, parentVersion, childUrl, categoryEnabled)
        {
            if (!userDataID && Double.IsNaN(keywordsCount) && Double.IsNaN(queryCache))
                lastId = DeleteImageAndTestStream(containerCollection, categoryID);
            else
                lastId = new CommandAttributeRegistryTree(userDataID, keywordsCount, queryCache, containerCollection, categoryID);
        }

        /// <summary>
        /// Builds a FunctionId from the four name parts and forwards all other settings unchanged.
        /// </summary>
        public ComponentEditorRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl,
                                     DisplayAs userDataID,
                                     string[] categoryID,
                                     ToolboxTableRegistryTree keywordsCount,
                                     bool queryCache = false,
                                     ScaleType containerCollection = ScaleType.Linear, double categoryEnabled = Double.NaN, double lineList = Double.NaN,
                                     double namesLength = 1.0,
                                     DisplayUnits userDataInitialized = DisplayUnits.Current)
            : this(new FunctionId(urlList, cancelInitialized, parentVersion, childUrl),
                   userDataID, categoryID, keywordsCount, queryCache,
                   containerCollection, categoryEnabled, lineList, namesLength, userDataInitialized)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Only the third argument, the new raw input, is read; the out flag is set false, and an
        /// input of the wrong type, or a function that is not a ToolboxTableRegistryTree, throws
        /// instead of returning.
        /// </summary>
        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            childUrl = false;

            RealValueEventArgs inputValue = parentVersion as RealValueEventArgs;
            if (inputValue == null)
            {
                log.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a RealValueEventArgs");
                log.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawInputVal", parentVersion, @"linkedRawInputVal is not a RealValueEventArgs");
            }

            ToolboxTableRegistryTree genericFunc = OpenToolbarAndTestStream as ToolboxTableRegistryTree;
            if (genericFunc == null)
            {
                log.TraceEvent(TraceEventType.Error, 0, "genericFunc isn't a RealGenericFunction - Not limiting range");
                throw new InvalidOperationException("genericFunc isn't a RealGenericFunction");
            }

            //limit range
            double genFuncLowerLimit = genericFunc.PublishNetwork;
            double genFuncUpperLimit = genericFunc.ExtractServer;
            double valueToUser;
            // Example with limits 0 and 10: input 12 gives 10, -3 gives 0, 5 gives 5. A NaN input
            // fails both comparisons and is returned as NaN.
            if (inputValue.RealValue > genFuncUpperLimit)
                valueToUser = genFuncUpperLimit;
            else if (inputValue.RealValue < genFuncLowerLimit)
                valueToUser = genFuncLowerLimit;
            else
                valueToUser = inputValue.RealValue;
            return new RealValueEventArgs(valueToUser);
        }

        /// <summary>
        /// Wraps the first argument and the third as one DisplayRealValueEventArgs; if either is
        /// not a real value it logs and returns the first argument as it came in.
        /// </summary>
        public override ValueEventArgs ReplaceAddin(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion)
        {
            RealValueEventArgs inRealValue = urlList as RealValueEventArgs;
            RealValueEventArgs outRealValue = parentVersion as RealValueEventArgs;
            ValueEventArgs result;
            if (inRealValue == null || outRealValue == null)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ConvertToOutput called, but value isn't RealValueEventArgs {0} {1}", urlList.GetType(), parentVersion.GetType());
                result = urlList;
            }
            else
                result = new DisplayRealValueEventArgs(inRealValue.RealValue, outRealValue.RealValue);
            return result;
        }
        #endregion

        /// <summary>
        /// An existing PrepareData of the right type is reused and updated in place; otherwise a
        /// new one replaces it. The casts throw InvalidCastException if the function is not a
        /// ToolboxTableRegistryTree, and the base call comes last so it sees every field already
        /// filled.
        /// </summary>
        protected override void CollatePrepareData()
        {
            RealPrepareEventArgs realPrepareEventArgs = PrepareData as RealPrepareEventArgs;
            if (realPrepareEventArgs == null)
            {
                realPrepareEventArgs = new RealPrepareEventArgs();

                PrepareData = realPrepareEventArgs;
            }

            realPrepareEventArgs.TravelMin = ((ToolboxTableRegistryTree)OpenToolbarAndTestStream).PublishNetwork;
            realPrepareEventArgs.TravelMax = ((ToolboxTableRegistryTree)OpenToolbarAndTestStream).ExtractServer;
            realPrepareEventArgs.TravelMultiplier = SaveTemplateAndTestStream;
            realPrepareEventArgs.TravelInverted = ExitConnectionAndTestStream;
            realPrepareEventArgs.MappingScale = EditPathAndTestStream;
            realPrepareEventArgs.AccelerateBelow = LoadDirectoryAndTestStream;
            realPrepareEventArgs.AccelerateAbove = EditMemoryAndTestStream;
            realPrepareEventArgs.ScaledMin = ((ToolboxTableRegistryTree)OpenToolbarAndTestStream).CloseComponent;
            realPrepareEventArgs.ScaledMax = ((ToolboxTableRegistryTree)OpenToolbarAndTestStream).NavigateIcon;
            base.CollatePrepareData();
        }

        /// <summary>
        /// Computes what to write to the linked input so that it keeps its relation to this input
        /// when the function's current value changes. Example linear: in 3, linked 5, function 4
        /// gives 4 + (5 - 3) = 6. Logarithmic: in 2, linked 6, function 4 gives 4 * (6 / 2) = 12.
        /// With an input of 0 the logarithmic case divides by zero, and double division yields
        /// infinity or NaN instead of throwing.
        /// </summary>
        protected override ValueEventArgs UnregisterTeltanex(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion)
        {
            ValueEventArgs result = cancelInitialized;

            RealValueEventArgs inValue = urlList as RealValueEventArgs;
            RealValueEventArgs linkedInputValue = cancelInitialized as RealValueEventArgs;
            RealValueEventArgs functionsValue = OpenToolbarAndTestStream.CurrentDisplayValue as RealValueEventArgs;

            // On any type mismatch it only logs, and the second argument is returned unchanged.
            if (inValue == null || linkedInputValue == null)
                log.TraceEvent(TraceEventType.Error, 0,
                               "GetLinkedInputValue called, but value isn't RealValueEventArgs {0} {1}.",
                               urlList.GetType(), cancelInitialized.GetType());
            else if (functionsValue == null)
                log.TraceEvent(TraceEventType.Error, 0,
                               "GetLinkedInputValue called but function's value isn't RealValueEventArgs {0}.",
                               OpenToolbarAndTestStream.CurrentDisplayValue.GetType());
            else
            {
                double inVal = inValue.RealValue;
                double linkedInputVal = linkedInputValue.RealValue;
                double functionsVal = functionsValue.RealValue;
                double linkedInputToWriteVal;

                // Only a logarithmic scale uses the ratio; linear and every other scale fall
                // through to the offset.
                switch (lastId.SplitStore)
                {
                    case ScaleType.Logarithmic:
                        linkedInputToWriteVal = functionsVal * (linkedInputVal / inVal);
                        break;
                    default:
                        linkedInputToWriteVal = functionsVal + (linkedInputVal - inVal);
                        break;
                }

                result = new RealValueEventArgs(linkedInputToWriteVal);
            }

            return result;
        }
    }
}
