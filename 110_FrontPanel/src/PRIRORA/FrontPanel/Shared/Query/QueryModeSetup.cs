/*
 * Builds the per-console query panel functions for every regularity in s_regularitiesToSetup. Each
 * regularity gets a query-mode enum function and a show-mode enum function, one switch or
 * fixed-off LED per enum value, and a VCA query-mode switch or fixed-off LED. The two enum
 * functions are kept in dictionaries keyed by regularity for lookup. SetAllPathsShowMode uses the
 * show-mode dictionary to push one mode to every path that offers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class QueryModeSetup
    {

        /// <summary>
        /// Pairs a query mode with a show mode; the private setters are reached only from the
        /// constructor.
        /// </summary>
        public struct QueryPathSetting
        {
            public QueryPathSetting(QueryMode queryMode, ShowMode showMode) : this()
            {
                QueryMode = queryMode;
                ShowMode = showMode;
            }

            public QueryMode QueryMode { get; private set; }
            public ShowMode ShowMode { get; private set; }
        }

        /// <summary>
        /// Built once, when the type is first used, in a fixed order; matrix, track-bus and
        /// mix-minus paths are added only when their Options flags are set. For example, with
        /// HasMatrices true and the other two flags false, the result is PerChan, PerAux, PerStem,
        /// PerTalkbackChan, PerMatrixChan, PerMaster.
        /// </summary>
        public static readonly AssignerRegularity[] s_regularitiesToSetup = new[]
                                                                                {
                                                                                    AssignerRegularity.PerChan,
                                                                                    AssignerRegularity.PerAux,
                                                                                    AssignerRegularity.PerStem,
                                                                                    AssignerRegularity.PerTalkbackChan
                                                                                }
            .Concat(Options.Options.HasMatrices
                        ? new[] { AssignerRegularity.PerMatrixChan }
                        : new AssignerRegularity[0])
            .Concat(new[] { AssignerRegularity.PerMaster, })
            .Concat(Options.Options.HasTrackBusPaths
                        ? new[] { AssignerRegularity.PerTrackBus }
                        : new AssignerRegularity[0])
            .Concat(Options.Options.HasMixMinusPaths
                        ? new[] { AssignerRegularity.PerMixMinus }
                        : new AssignerRegularity[0]).ToArray();

        private readonly Dictionary<AssignerRegularity, GenericFunction> queryModeFunctions = new Dictionary<AssignerRegularity, GenericFunction>();

        /// <summary>
        /// SetAllPathsShowMode relies on this holding an entry for every regularity in
        /// s_regularitiesToSetup.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, GenericFunction> showModeFunctions = new Dictionary<AssignerRegularity, GenericFunction>();

        public QueryModeSetup()
        {
            // Told whether the console hardware has a master tile; this class keeps no reference
            // to it.
            var showOnFocusFaderFunc = new ShowQueryOnFocusFaderFunction("ShowQueryOnFocusFader", AssignerRegularity.PerConsole, 0, 0);
            showOnFocusFaderFunc.SetHasFocusFader(RalneRen.Platform.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.HasMasterTile());
            foreach (var regularityToSetUp in s_regularitiesToSetup)
            {
                // The id carries the regularity name, for example
                // "QueryModeEnumGenericFunctionPerAux". The function lives per-console, starts at
                // the default QueryMode and controls the path passed in as regularityToSetUp.
                var queryModeGenericFunctionId = string.Format("QueryModeEnumGenericFunction{0}", regularityToSetUp);
                var queryModeGenericFunction = new QueryModeFunction(queryModeGenericFunctionId, AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<QueryMode>.GetEnumValueEventArgs(default(QueryMode)), regularityToSetUp);
                queryModeFunctions.Add(regularityToSetUp, queryModeGenericFunction);
                // One switch per QueryMode value, bound to the enum function through its id; for
                // PerChan the switch ids read "QueryModePerChan" followed by the value name.
                foreach (QueryMode keyType in Enum.GetValues(typeof(QueryMode)).Cast<QueryMode>())
                {
                    var iD = string.Format("QueryMode{0}{1}", regularityToSetUp, keyType);
                    new EnumToSwitch<QueryMode>(queryModeGenericFunctionId, AssignerRegularity.PerConsole, 0, 0,
                                          iD, null, keyType);
                }
                var showModeGenericFunctionId = string.Format("ShowModeEnumGenericFunction{0}", regularityToSetUp);
                var showModeGenericFunction = new ShowModeEnumGenericFunction(showModeGenericFunctionId, AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<ShowMode>.GetEnumValueEventArgs(default(ShowMode)), regularityToSetUp);
                showModeFunctions.Add(regularityToSetUp, showModeGenericFunction);
                foreach (ShowMode keyType in Enum.GetValues(typeof(ShowMode)).Cast<ShowMode>())
                {
                    // For example, the Monitor path with ShowMode.Routes gives
                    // "ShowModeMonitorSource".
                    var iD = string.Format("ShowMode{0}{1}", regularityToSetUp, keyType);
                    // A mode the path does not offer still gets a control under the same id, but
                    // as an LED fixed off. So every ShowMode value has a control for every
                    // regularity, for example "ShowModePerMasterQuickControls".
                    if (IsShowModeOffered(regularityToSetUp, keyType))
                    {
                        new EnumToSwitch<ShowMode>(showModeGenericFunctionId, AssignerRegularity.PerConsole, 0, 0, iD, null, keyType);
                    }
                    else
                    {
                        new ReadonlyLedAssignerFunction(iD, AssignerRegularity.PerConsole, 0, 0, LedStatus.Off);
                    }
                }

                var id = string.Format("VcaQueryMode{0}", regularityToSetUp);
                // Only stem and aux paths get a working VCA switch tied to this path's show-mode
                // function; the others get an LED fixed off.
                if (HasVcaQueryMode(regularityToSetUp))
                {
                    new VcaQueryModeFunction(id, AssignerRegularity.PerConsole, 0, 0, showModeGenericFunction);
                }
                else
                {
                    new ReadonlyLedAssignerFunction(id, AssignerRegularity.PerConsole, 0, 0, LedStatus.Off);
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the test reads as (QuickControls on a channel) or
        /// any stem or any aux. For example, PerMaster with QuickControls gives false, PerChan with
        /// QuickControls gives true, and PerStem with any mode gives true.
        /// </summary>
        private bool IsShowModeOffered(AssignerRegularity regularity, ShowMode showMode)
        {
            if (showMode == ShowMode.Routes || showMode == ShowMode.Faders)
            {
                return true;
            }
            if (showMode == ShowMode.QuickControls && PathRegularityConfig.IsChan(regularity)
                || PathRegularityConfig.IsStem(regularity) || PathRegularityConfig.IsAux(regularity))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a regularity not set up, such as PerTrackBus when HasTrackBusPaths is
        /// false.
        /// </summary>
        public GenericFunction QueryModeFunctionFromRegularity(AssignerRegularity regularity)
        {
            return queryModeFunctions.TryGetValueOrDefault(regularity, null);
        }

        public GenericFunction ShowModeFunctionFromRegularity(AssignerRegularity regularity)
        {
            return showModeFunctions.TryGetValueOrDefault(regularity, null);
        }

        private static bool HasVcaQueryMode(AssignerRegularity regularity)
        {
            if (PathRegularityConfig.IsStem(regularity) || PathRegularityConfig.IsAux(regularity))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Paths that do not offer the mode are skipped and keep their current show mode.
        /// </summary>
        public void SetAllPathsShowMode(ShowMode showMode)
        {
            var eaArgs = EnumValueEventArgs<ShowMode>.GetEnumValueEventArgs(showMode);
            foreach (var type in s_regularitiesToSetup)
            {
                var genericFunction = ShowModeFunctionFromRegularity(type);
                if (IsShowModeOffered(type, showMode))
                {
                    genericFunction.SetValue(eaArgs);
                }
            }
        }
    }
}
