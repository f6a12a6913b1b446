/*
 * Base for classes that build control groups and function groups. BuildGroups runs four steps in a
 * fixed order: subclasses must supply the two abstract steps and may override the two empty
 * virtual ones. The static helpers expand ranges of regulars and indexes into group specifiers. A
 * static, lock-guarded cache holds one no-function group for each requested size, shared by every
 * builder.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    public abstract class GroupBuilder
    {
        #region Public Static Properties

        /// <summary>
        /// These ids are fixed when the type loads and are shared by all builders; NoFunctionId is
        /// the filler used by GetNoFunctionGroup.
        /// </summary>
        public static readonly NetworkFunctionId NoFunctionId = new NetworkFunctionId("No Function",
                                                                    AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);
        public static readonly NetworkFunctionId LedOnId = new NetworkFunctionId("LedOn",
                                                                 AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        public static readonly NetworkFunctionId LedOffId = new NetworkFunctionId("LedOff",
                                                                  AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

        #endregion

        #region Private Static Fields

        /// <summary>
        /// Keyed by the number of NoFunctionId entries, so each size is built once and the same
        /// instance is returned on later calls.
        /// </summary>
        private static readonly Dictionary<int, FunctionGroup> NoFunctionGroups = new Dictionary<int, FunctionGroup>();
        private static readonly object NoFunctionGroupsLock = new object();

        #endregion

        #region Protected Methods

        protected virtual void BuildSelectionFunctions()
        {
            // Do nothing
        }

        protected virtual void BuildHelperFunctions()
        {
            // Do nothing
        }

        #endregion

        #region Protected Static Methods

        protected static IEnumerable<ControlGroupSpecifier> GetControlGroupSpecifiers(
            AssignerRegularity regularity,
            int regular,
            int minIndex = 0,
            int? maxIndex = null)
        {
            // With no maxIndex the count is 1, so only minIndex is yielded; otherwise the range is
            // inclusive, e.g. minIndex 2 and maxIndex 4 give count 3 and indexes 2, 3, 4. maxIndex
            // one below minIndex gives an empty sequence, and anything lower makes
            // Enumerable.Range throw ArgumentOutOfRangeException.
            return Enumerable.Range(minIndex, maxIndex.HasValue ? (1 + maxIndex.Value - minIndex) : 1).Select(i => new ControlGroupSpecifier(regularity, regular, i));
        }

        /// <summary>
        /// A plain int second argument binds to the single-regular overload above, because an exact
        /// int match beats the int? conversion; this overload is reached through null, named or
        /// int? arguments.
        /// </summary>
        protected static IEnumerable<ControlGroupSpecifier> GetControlGroupSpecifiers(
            AssignerRegularity regularity,
            int? minRegular = null,
            int? maxRegular = null,
            int minIndex = 0,
            int? maxIndex = null)
        {
            // Missing bounds fall back to the regularity's own Min() and Max(), and both ends are
            // inclusive.
            var from = minRegular ?? regularity.Min();
            var count = 1 + (maxRegular ?? regularity.Max()) - from;

            // Each regular in turn expands to its full index range, e.g. regulars 1 to 2 with
            // indexes 0 to 1 give (1,0), (1,1), (2,0), (2,1); the int i binds to the
            // single-regular overload, so this does not call itself.
            return Enumerable.Range(from, count).SelectMany(i => GetControlGroupSpecifiers(regularity, i, minIndex, maxIndex));
        }

        protected static IEnumerable<FunctionGroupSpecifier> GetFunctionGroupSpecifiers(
            AssignerRegularity regularity,
            int regular,
            int minIndex = 0,
            int? maxIndex = null)
        {
            return Enumerable.Range(minIndex, maxIndex.HasValue ? (1 + maxIndex.Value - minIndex) : 1).Select(i => new FunctionGroupSpecifier(regularity, regular, i));
        }

        protected static IEnumerable<FunctionGroupSpecifier> GetFunctionGroupSpecifiers(
            AssignerRegularity regularity,
            IEnumerable<int> regulars,
            int minIndex = 0,
            int? maxIndex = null)
        {
            // The result is lazy and walks regulars once per enumeration, so a one-shot sequence
            // passed here can only be read once.
            return regulars.SelectMany(i => GetFunctionGroupSpecifiers(regularity, i, minIndex, maxIndex));
        }

        protected static IEnumerable<FunctionGroupSpecifier> GetFunctionGroupSpecifiers(
            AssignerRegularity regularity,
            int? minRegular = null,
            int? maxRegular = null,
            int minIndex = 0,
            int? maxIndex = null)
        {
            var from = minRegular ?? regularity.Min();
            // Same inclusive bounds as the control version, e.g. minRegular 3 with maxRegular 5
            // gives count 3 and regulars 3, 4, 5.
            var count = 1 + (maxRegular ?? regularity.Max()) - from;

            return GetFunctionGroupSpecifiers(regularity, Enumerable.Range(from, count), minIndex, maxIndex);
        }

        /// <summary>
        /// Returns a PerConsole group named "NoFunctionsGroup" plus the count, holding that many
        /// NoFunctionId entries; a count of zero or less builds a group with no functions. Callers
        /// share the returned instance, so anything they change on it is seen by every later
        /// caller.
        /// </summary>
        protected static FunctionGroup GetNoFunctionGroup(int numNoFunctions)
        {
            FunctionGroup noFunctionGroup;

            // Synchronise access to the dictionary
            lock (NoFunctionGroupsLock)
            {
                // No functions if already exists
                if (!NoFunctionGroups.TryGetValue(numNoFunctions, out noFunctionGroup))
                {
                    // No functions doesn't already exist - create one
                    noFunctionGroup = new FunctionGroup("NoFunctionsGroup" + numNoFunctions,
                                        AssignerRegularity.PerConsole, 0, 0);
                    for (var nfNum = 0; nfNum < numNoFunctions; ++nfNum)
                    {
                        noFunctionGroup.AddFunction(NoFunctionId);
                    }

                    // Add it to the function store
                    NoFunctionGroups.Add(numNoFunctions, noFunctionGroup);
                }
            }

            return noFunctionGroup;
        }

        /// <summary>
        /// Adds a network function to the group; null arguments take the group's own regularity,
        /// regular and index; with no location, the function is the audio server's.
        /// </summary>
        protected static FunctionGroup AddFunction(FunctionGroup functionGroup, string functionName,
                                                   AssignerRegularity? regularity = null, int? regular = null, int? index = null,
                                                   AssignerFunctionLocation functionLocation = AssignerFunctionLocation.AudioServer)
        {
            // The location defaults to AudioServer here, unlike the Here default on the
            // AddFunction extension in GroupBuilderNetworkLocationHelpers.
            return functionGroup.AddFunction(functionName, regularity, regular, index, functionLocation);
        }

        /// <summary>
        /// Adds a control to the group; null arguments take the group's own regularity, regular and
        /// index.
        /// </summary>
        protected static ControlGroup AddControl(ControlGroup controlGroup, string controlName,
                                                 AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
            // The location argument is left out here, so the control's location comes from the
            // default of the AddControl that this call binds to.
            return controlGroup.AddControl(controlName, regularity, regular, index);
        }

        #endregion

        #region Public Methods

        public void BuildGroups()
        {
            // Helper functions are built before either kind of group, and selection functions only
            // after both kinds exist, so overrides can rely on that order.
            BuildHelperFunctions();
            BuildControlGroups();
            BuildFunctionGroups();
            BuildSelectionFunctions();
        }

        protected abstract void BuildControlGroups();

        protected abstract void BuildFunctionGroups();

        #endregion
    }
}
