/*
 * ControlStack builds the query-mode and show-mode switch functions for each switch-panel
 * regularity. A static constructor first fixes the list of regularities from option flags. Each
 * instance then creates, for every regularity in that list, a query-mode adaptor and a show-mode
 * adaptor, which it keeps in two dictionaries. It also creates one switch per enum value, joined
 * to its adaptor through a shared function name. Show modes that IsShowModeSupported rejects get a
 * read-only LED instead of a switch. QuoteReference later pushes one show mode to the show-mode
 * adaptor of every listed regularity that supports it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{

    /// <summary>
    /// This class takes care about the initialisation and functionality of the
    /// control stack funtions.
    /// </summary>
    public class ControlStack
    {
        /// <summary>
        /// ImageTree is an immutable pair of a query mode and a show mode, because both setters are
        /// private.
        /// </summary>
        public struct ImageTree
        {
            private QueryMode queryMode;
            private ShowMode showMode;

            /// <summary>
            /// The ": this()" call zero-initialises the struct so that its properties may be
            /// assigned before every field is definitely assigned.
            /// </summary>
            public ImageTree(QueryMode queryMode, ShowMode showMode)
                : this()
            {
                QueryMode = queryMode;
                ShowMode = showMode;
            }

            public QueryMode QueryMode
            {
                get { return queryMode; }
                private set { queryMode = value; }
            }

            public ShowMode ShowMode
            {
                get { return showMode; }
                private set { showMode = value; }
            }
        }

        /// <summary>
        /// Both dictionaries are keyed by the regularities in nextPropStore and are filled only in
        /// the instance constructor.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, IconDesigner> queryModeFunctions = new Dictionary<AssignerRegularity, IconDesigner>();

        private readonly Dictionary<AssignerRegularity, IconDesigner> showModeFunctions = new Dictionary<AssignerRegularity, IconDesigner>();

        /// <summary>
        /// The options are read once, when the static constructor runs, so flag changes after first
        /// use do not alter this list.
        /// </summary>
        public static readonly AssignerRegularity[] nextPropStore;

        // ===========================================================================
        //  Constructor
        // ===========================================================================

        static ControlStack()
        {
            // The order is fixed: Query, Del, Amc, CtrlF, then Xed only with matrices, then
            // NumberMode. For example, with matrices and mix-minus paths but no track-bus paths,
            // the list is Query, Del, Amc, CtrlF, Xed, NumberMode, Mix, which is seven entries.
            var regularities = new[] { AssignerRegularity.SwitchPanelQuery, AssignerRegularity.SwitchPanelDel, AssignerRegularity.SwitchPanelAmc, AssignerRegularity.SwitchPanelCtrlF }
                .Concat(Options.Options.HasMatrices ? new[] { AssignerRegularity.SwitchPanelXed } : new AssignerRegularity[0])
                .Concat(new[] { AssignerRegularity.SwitchPanelNumberMode });

            // The track-bus and mix-minus entries are appended after NumberMode, in that order,
            // each only when its option flag is set.
            nextPropStore = regularities.Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.SwitchPanelTb } : new AssignerRegularity[0])
                                   .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.SwitchPanelMix } : new AssignerRegularity[0])
                                   .ToArray();
        }

        public ControlStack()
        {
            foreach (AssignerRegularity regularity in nextPropStore)
            {
                // Construct query mode enum adaptor
                string queryModeEnumGenericFunctionName = string.Format("QueryModeEnumGenericFunction{0}", regularity);
                // The adaptor starts at QueryMode.Undefined and receives the panel regularity as
                // its last argument, while it is itself registered under ControlShellFacilityTree
                // at regular 0 and index 0.
                var queryModeFunction = new AssistantConverter(queryModeEnumGenericFunctionName, AssignerRegularity.ControlShellFacilityTree, 0, 0
                    , new EnumValueEventArgs<QueryMode>(QueryMode.Undefined), regularity);

                // Dictionary.Add throws if the same regularity occurs twice in nextPropStore.
                queryModeFunctions.Add(regularity, queryModeFunction);

                // Create query mode switches for each supported query mode
                IEnumerable<QueryMode> queryModes = System.Enum.GetValues(typeof(QueryMode)).Cast<QueryMode>();
                foreach (QueryMode queryMode in queryModes)
                {
                    // For example, regularity SwitchPanelDel with query mode Undefined gives
                    // "QueryModeSwitchPanelDelUndefined".
                    string queryModeSwitchName = string.Format("QueryMode{0}{1}", regularity, queryMode);
                    // The switch is not stored here. It refers to its adaptor only through
                    // queryModeEnumGenericFunctionName, and it lights its LED On only for its own
                    // query mode.
                    new EnumToSwitch<QueryMode>(
                        queryModeEnumGenericFunctionName, AssignerRegularity.ControlShellFacilityTree, 0, 0,
                        queryModeSwitchName, null, new List<QueryMode> { queryMode }, new Dictionary<QueryMode, LedValueEventArgs> { { queryMode, LedValueEventArgs.On } },
                        location: AssignerFunctionLocation.Ui);
                }

                // Construct show mode enum adaptor
                string showModeEnumGenericFunctionName = string.Format("ShowModeEnumGenericFunction{0}", regularity);
                var showModeFunction = new ShowModeSwitchGf(showModeEnumGenericFunctionName, AssignerRegularity.ControlShellFacilityTree, 0, 0, new EnumValueEventArgs<ShowMode>(ShowMode.Undefined), regularity);
                showModeFunctions.Add(regularity, showModeFunction);

                // Create show mode switches for each supported show mode
                IEnumerable<ShowMode> showModes = System.Enum.GetValues(typeof(ShowMode)).Cast<ShowMode>();
                foreach (ShowMode showMode in showModes)
                {
                    string showModeSwitchName = string.Format("ShowMode{0}{1}", regularity, showMode);
                    // Every show mode gets a function under the same name pattern, either as a
                    // real switch or as a read-only LED, so the set of names never depends on
                    // support.
                    if (IsShowModeSupported(regularity, showMode))
                    {
                        new EnumToSwitch<ShowMode>(
                            showModeEnumGenericFunctionName, AssignerRegularity.ControlShellFacilityTree, 0, 0,
                            showModeSwitchName, null, new List<ShowMode> { showMode }, new Dictionary<ShowMode, LedValueEventArgs> { { showMode, LedValueEventArgs.On } },
                            location: AssignerFunctionLocation.Ui);
                    }
                    else
                    {
                        // An unsupported mode gets an LED with status Undefined and no switch
                        // behaviour.
                        new ReadonlyLedAssignerFunction(showModeSwitchName, AssignerRegularity.ControlShellFacilityTree, 0, 0, LedStatus.Undefined, null);
                    }
                }
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, ReduceConfig restricts only Memory, while
        /// ReplaceContext or IncreaseAssistant make any mode supported. For example, Memory with
        /// ReduceConfig false and ReplaceContext true returns true.
        /// </summary>
        private bool IsShowModeSupported(AssignerRegularity regularity, ShowMode showMode)
        {
            // Undefined and Routing count as supported for every regularity.
            if (showMode == ShowMode.Undefined ||
                showMode == ShowMode.Routing)
            {
                return true;
            }
            if ((showMode == ShowMode.Memory &&
                PRIRORA.UIConfig.RegistryManagerServerLayout.ReduceConfig(regularity)) ||
                    PRIRORA.UIConfig.RegistryManagerServerLayout.ReplaceContext(regularity) ||
                    PRIRORA.UIConfig.RegistryManagerServerLayout.IncreaseAssistant(regularity))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The lookup goes through the EnablePane helper with null as its second argument, so the
        /// result for an unlisted regularity depends on that helper.
        /// </summary>
        public IconDesigner PrintStub(AssignerRegularity regularity)
        {
            return queryModeFunctions.EnablePane(regularity, null);
        }

        public IconDesigner DisconnectAspect(AssignerRegularity regularity)
        {
            return showModeFunctions.EnablePane(regularity, null);
        }

        /// <summary>
        /// One EnumValueEventArgs is built and shared by all regularities. Regularities that do not
        /// support the mode are skipped, so their show-mode value stays unchanged.
        /// </summary>
        public void QuoteReference(ShowMode showMode)
        {
            var showModeValue = new EnumValueEventArgs<ShowMode>(showMode);
            foreach (AssignerRegularity regularity in ControlStack.nextPropStore)
            {
                IconDesigner showModeFunction = DisconnectAspect(regularity);
                if (IsShowModeSupported(regularity, showMode))
                {
                    // The false argument is passed the same way for every regularity.
                    showModeFunction.DisposeContext(showModeValue, false);
                }
            }
        }
    }
}
