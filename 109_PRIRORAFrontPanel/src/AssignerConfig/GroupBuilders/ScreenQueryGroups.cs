/*
 * Builds the front-panel screen query assigner layout as a per-console control tree and a matching
 * function tree. Five select functions are wired as a radio group that targets one of five
 * per-bus-type function groups (aux, stem, master, channel, VCA) for the swap point. The two trees
 * mirror each other: six navigation slots, then sixty per-bus slots of seven entries each, so
 * counts and order on both sides must stay aligned. BuildHelperFunctions fills the instance fields
 * and properties that BuildFunctionGroups later reads, so it must run first. Both steps are
 * guarded by static flags, so their work happens once per process however many instances exist.
 */
#region Using Directives

using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

#endregion

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal class ScreenQueryGroups : GroupBuilder
    {
        #region Constants

        /// <summary>
        /// Sets both the number of bus details function groups per regularity and the page size of
        /// every paging and bus pages function; it must stay equal to c_numScreenQueryControls so
        /// each control group has a function group at the same position.
        /// </summary>
        private const int NumberOfBusesPerPage = 60;
        /// <summary>
        /// Number of per-bus control groups under the swap point; changing it without changing
        /// NumberOfBusesPerPage leaves control and function slots unmatched.
        /// </summary>
        private const int c_numScreenQueryControls = 60;

        #endregion

        #region Private fields

        /// <summary>
        /// Static, so the function tree is built by whichever instance calls BuildFunctionGroups
        /// first, and later calls on any instance do nothing.
        /// </summary>
        private static bool s_functionsCreated;
        /// <summary>
        /// Static guard for BuildHelperFunctions; only the instance that first runs it gets the bus
        /// pages fields and paging properties set.
        /// </summary>
        private static bool s_helperFunctionsCreated;
        /// <summary>
        /// Filled by BuildPerAssignerHelpers and read by GetPagingFunctionIds; each field is still
        /// null until BuildHelperFunctions has run on this instance.
        /// </summary>
        private BusPagesFunction m_dryAuxBusPagesFunction;
        private BusPagesFunction m_auxBusPagesFunction;
        private BusPagesFunction m_stemBusPagesFunction;
        private BusPagesFunction m_dryStemBusPagesFunction;
        private BusPagesFunction m_masterBusPagesFunction;
        private BusPagesFunction m_dryMasterBusPagesFunction;
        private BusPagesFunction m_channelBusPagesFunction;
        private BusPagesFunction m_dryChannelBusPagesFunction;
        private BusPagesFunction m_vcaBusPagesFunction;

        /// <summary>
        /// Name of the root control group; the function side uses ScreenQueryFunctionGroupName,
        /// which BuildBusRoutingFunctions also passes to the radio group so it can find the swap
        /// point.
        /// </summary>
        private const string ScreenQueryControlGroupName = "FPScreenQueryControls";
        private const string ScreenQueryFunctionGroupName = "FPScreenQueryFunctions";

        #endregion

        #region Public constructors

        public ScreenQueryGroups()
        {
        }

        #endregion

        #region Private static fields

        /// <summary>
        /// Full and dry page sizes are kept as separate values even though both currently equal
        /// NumberOfBusesPerPage, so either can be changed without touching the other.
        /// </summary>
        private static readonly int s_fullBusPageSize = NumberOfBusesPerPage;
        private static readonly int s_dryBusPageSize = NumberOfBusesPerPage;

        /// <summary>
        /// The nine regularities that get index format functions and the only ones for which
        /// GetNumRegularsFunctionIds returns a real max path count id; there is no dry VCA entry.
        /// </summary>
        private static readonly AssignerRegularity[] s_busTypeNames =
        {
            AssignerRegularity.PerChan, AssignerRegularity.PerDryChan, AssignerRegularity.PerAux, AssignerRegularity.PerDryAux, AssignerRegularity.PerStem, AssignerRegularity.PerDryStem,
            AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster, AssignerRegularity.PerVca
        };

        #endregion

        #region Private Properties

        /// <summary>
        /// Set by BuildBusPagingFunctions and passed into each BusPageFunctionGroup by
        /// CreateScreenQuerySwapFunctions; they stay null if BuildHelperFunctions has not run
        /// first.
        /// </summary>
        private PagingFunction AuxPagingFunction { get; set; }
        private PagingFunction StemPagingFunction { get; set; }
        private PagingFunction MasterPagingFunction { get; set; }
        private PagingFunction ChannelPagingFunction { get; set; }
        private PagingFunction VcaPagingFunction { get; set; }

        #endregion

        #region Methods - protected override

        /// <summary>
        /// Wraps the per-console, NumGroup.One form of ControlGroupId; the swap point and per-bus
        /// groups need NumGroup.None, so they build their ids directly.
        /// </summary>
        ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
        {
            return new ControlGroupId(controlGroupName, AssignerRegularity.PerConsole, NumGroup.One, index);
        }

        protected override void BuildControlGroups()
        {
            const string controlsPrefix = "ScreenQueryControls.";

            // The root holds five select controls, then a nested swap group, matching the five
            // select functions and swap point added in BuildFunctionGroups.
            var screenQueryControlGroup = new ControlGroup(GetControlGroupId(ScreenQueryControlGroupName));

            screenQueryControlGroup.AddControl(controlsPrefix + "SelectAux", AssignerRegularity.PerConsole, 0, 0);
            screenQueryControlGroup.AddControl(controlsPrefix + "SelectStem", AssignerRegularity.PerConsole, 0, 0);
            screenQueryControlGroup.AddControl(controlsPrefix + "SelectMaster", AssignerRegularity.PerConsole, 0, 0);
            screenQueryControlGroup.AddControl(controlsPrefix + "SelectChannel", AssignerRegularity.PerConsole, 0, 0);
            screenQueryControlGroup.AddControl(controlsPrefix + "SelectVca", AssignerRegularity.PerConsole, 0, 0);

            // Six navigation controls, then a nested swap point group, in the same order as the
            // six functions and bus details group added by CreateScreenQuerySwapFunctions.
            var lQueriesSwapGroup = new ControlGroup(GetControlGroupId("FPScreenQueryControlsSwap"));
            screenQueryControlGroup.AddControlGroup(lQueriesSwapGroup);

            const string navigationName = "Navigation.BusNavigationPanel";
            lQueriesSwapGroup.AddControl(navigationName + ".FullAndDryPaging");
            lQueriesSwapGroup.AddControl(navigationName + ".FullPagesSelectable");
            lQueriesSwapGroup.AddControl(navigationName + ".DryPagesSelectable");
            lQueriesSwapGroup.AddControl(navigationName + ".FullNumRegulars");
            lQueriesSwapGroup.AddControl(navigationName + ".DryNumRegulars");
            lQueriesSwapGroup.AddControl(navigationName + ".NavigationLabels");

            // Holds the sixty per-bus groups, matching the sixty blank or BusPageFunctionGroup
            // entries on the function side.
            var lQuerySwapPointGroup = new ControlGroup(new ControlGroupId("ScreenQueryControlsSwapPoint", AssignerRegularity.PerConsole, NumGroup.None, 0));
            lQueriesSwapGroup.AddControlGroup(lQuerySwapPointGroup);

            for (int i = 0; i < c_numScreenQueryControls; i++)
            {
                string groupName = "ScreenQueryControls";
                // Every group has the same name and differs only by index i, running from 0 to 59.
                var lQueryGroup = new ControlGroup(new ControlGroupId(groupName, AssignerRegularity.PerConsole, NumGroup.None, i));

                // Add controls to each group
                lQueryGroup.AddControl(controlsPrefix + "Query", AssignerRegularity.PerConsole);
                // The seven controls line up in order with the seven functions each
                // BusPageFunctionGroup receives: Query, QueryHold, label, colour LED, Ralvodor,
                // index format and DSP deallocated.
                lQueryGroup.AddControl(controlsPrefix + "QueryHold", AssignerRegularity.PerConsole);
                lQueryGroup.AddControl(controlsPrefix + "Name", AssignerRegularity.PerConsole);
                lQueryGroup.AddControl(controlsPrefix + "Colour", AssignerRegularity.PerConsole);
                lQueryGroup.AddControl(controlsPrefix + "Ralvodor", AssignerRegularity.PerConsole);
                lQueryGroup.AddControl(controlsPrefix + "RegularNo", AssignerRegularity.PerConsole);
                lQueryGroup.AddControl(controlsPrefix + "DspDeallocated", AssignerRegularity.PerConsole);

                lQuerySwapPointGroup.AddControlGroup(lQueryGroup);
            }
        }

        protected override void BuildFunctionGroups()
        {
            // The flag is set before the body runs, so if construction throws partway, a later
            // call will not retry it.
            if (!s_functionsCreated)
            {
                s_functionsCreated = true;

                // Five select functions here match the five select controls and the radio group
                // entries named in BuildBusRoutingFunctions.
                var fpScreenQueryFunctionsGroup = new FunctionGroup(new FunctionGroupId(ScreenQueryFunctionGroupName, AssignerRegularity.PerConsole, NumGroup.One, 0));

                fpScreenQueryFunctionsGroup.AddFunction(new FunctionId("ScreenQuery_SelectAux", AssignerRegularity.PerConsole, 0, 0));
                fpScreenQueryFunctionsGroup.AddFunction(new FunctionId("ScreenQuery_SelectStem", AssignerRegularity.PerConsole, 0, 0));
                fpScreenQueryFunctionsGroup.AddFunction(new FunctionId("ScreenQuery_SelectMaster", AssignerRegularity.PerConsole, 0, 0));
                fpScreenQueryFunctionsGroup.AddFunction(new FunctionId("ScreenQuery_SelectChannel", AssignerRegularity.PerConsole, 0, 0));
                fpScreenQueryFunctionsGroup.AddFunction(new FunctionId("ScreenQuery_SelectVca", AssignerRegularity.PerConsole, 0, 0));

                // Swap point for actual screen query functions
                var lScreenQuerySwapPoint = new FunctionGroup(new FunctionGroupId("ScreenQueryFuncs", AssignerRegularity.PerConsole, NumGroup.None, 0));
                // The name given here, "ScreenQuerySwapPoint", is the swap point name passed to
                // RadioGroupSelectionFunctions, so the two strings must match.
                fpScreenQueryFunctionsGroup.AddFunctionGroup(lScreenQuerySwapPoint, "ScreenQuerySwapPoint");

                // Placeholders for paging, numRegulars and labels. We need as many as the number of screen query controls we have for screen swapping
                for (int i = 0; i < 6; i++)
                {
                    // Six NoFunctionId entries reserve the slots that each per-type group from
                    // CreateScreenQuerySwapFunctions fills with its paging, two bus pages, two num
                    // regulars and display functions.
                    lScreenQuerySwapPoint.AddFunction(NoFunctionId);
                }

                // create a group that will be used to set custom function that per bus details buttons will call
                // this will only contain 60 places, regardless how many elements we will have on the screen query tabe s
                var lScreenQueryBusDetailsFunctionsGroup = new FunctionGroup(
                    new FunctionGroupId("ScreenQuery" + AssignerRegularity.PerConsole + "BusDetailsFunctions", AssignerRegularity.PerConsole, NumGroup.One, 0));
                // Added after the six placeholders, so it takes the same position in the swap
                // point as the per-type bus details group does in each swapped-in group.
                lScreenQuerySwapPoint.AddFunctionGroup(lScreenQueryBusDetailsFunctionsGroup);
                for (int i = 0; i < NumberOfBusesPerPage; ++i)
                {
                    // Blank groups keep sixty slots present until a bus type is selected.
                    lScreenQueryBusDetailsFunctionsGroup.AddBlankFunctionGroup();
                }

                // These calls read the paging properties and bus pages fields, which only
                // BuildHelperFunctions sets.
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerAux, AuxPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerStem, StemPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerMaster, MasterPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerChan, ChannelPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerVca, VcaPagingFunction);
            }
        }

        private void CreateScreenQuerySwapFunctions(AssignerRegularity reg, PagingFunction pagingFunc)
        {
            // The id becomes, for example, "ScreenQueryFunctionsPerAux" because an enum value
            // concatenates as its name; those are exactly the group names the radio group entries
            // target.
            var functionGroup = new FunctionGroup(new FunctionGroupId("ScreenQueryFunctions" + reg, AssignerRegularity.PerConsole, NumGroup.One, 0));
            // For PerAux this yields "TabletScreenQueryPerAuxPaging", the name given to
            // AuxPagingFunction in BuildBusPagingFunctions.
            functionGroup.AddFunction("TabletScreenQuery" + reg + "Paging", AssignerRegularity.PerConsole, 0, 0);

            // For PerVca the dry bus pages id is NoFunctionId, so the slot still exists but does
            // nothing.
            GetPagingFunctionIds(reg, out FunctionId fullBusPagesFunctionId, out FunctionId dryBusPagesFunctionId);
            GetNumRegularsFunctionIds(reg, out var fullRegularsFunctionId, out var dryRegularsFunctionId);

            functionGroup.AddFunction(fullBusPagesFunctionId);
            functionGroup.AddFunction(dryBusPagesFunctionId);
            functionGroup.AddFunction(fullRegularsFunctionId);
            functionGroup.AddFunction(dryRegularsFunctionId);
            // This sixth function fills the last navigation slot, matching the NavigationLabels
            // control.
            functionGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId(reg.Label()));

            // create a group that will be used to set a custom bus details 
            // functions that per bus details buttons will call
            // this will only contain 60 places, regardless how many elements we will have on the screen query tabe s
            var lScreenQueryBusDetailsFunctionsGroup = new FunctionGroup(new FunctionGroupId("ScreenQuery" + reg + "BusDetailsFunctions", reg, NumGroup.One, 0));
            // Builds one BusPageFunctionGroup per index 0 to 59, each linked to the paging
            // function for this bus type and holding exactly seven functions.
            for (int i = 0; i < NumberOfBusesPerPage; ++i)
            {
                var busPageFunctions = new BusPageFunctionGroup(new FunctionGroupId("BDFunctions." + reg, reg, NumGroup.None, i), pagingFunc);
                lScreenQueryBusDetailsFunctionsGroup.AddFunctionGroup(busPageFunctions);

                // Add this assigner network's path name label as a function, very useful for vertical layout as we dont show labels for those controls
                if (PathRegularityConfig.HasQuery(reg))
                {
                    // When the regularity has no query, two NoFunctionId entries keep the count at
                    // seven so later functions stay aligned with their controls.
                    busPageFunctions.AddFunction("Follow.Query", AssignerRegularity.NotSet, -1);
                    busPageFunctions.AddFunction("QueryHold", AssignerRegularity.NotSet, -1);
                }
                else
                {
                    busPageFunctions.AddFunction(NoFunctionId);
                    busPageFunctions.AddFunction(NoFunctionId);
                }

                busPageFunctions.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);

                busPageFunctions.AddFunction("PathColourLed", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);

                busPageFunctions.AddFunction("PathRalvodor", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);

                // Add this assigner network's bus index label  as a function
                busPageFunctions.AddFunction("IndexFormat", AssignerRegularity.PerConsole, 0, -2, AssignerFunctionLocation.Here);

                // Same rule as the query pair: a NoFunctionId stands in so every group ends with a
                // seventh entry.
                if (PathRegularityConfig.HasDspInterop(reg))
                {
                    busPageFunctions.AddFunction("DSPDeallocated", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    busPageFunctions.AddFunction(NoFunctionId);
                }
            }

            // Added after the six functions, so it sits where the bus details group sits in the
            // swap point.
            functionGroup.AddFunctionGroup(lScreenQueryBusDetailsFunctionsGroup);
        }

        private void GetPagingFunctionIds(AssignerRegularity regularity, out FunctionId fullBusId, out FunctionId dryBusId)
        {
            // Regularities without their own case fall to default and get the aux bus pages ids.
            switch (regularity)
            {
                case AssignerRegularity.PerChan:
                {
                    fullBusId = m_channelBusPagesFunction.Id;
                    dryBusId = m_dryChannelBusPagesFunction.Id;
                    break;
                }
                case AssignerRegularity.PerVca:
                {
                    fullBusId = m_vcaBusPagesFunction.Id;
                    // VCA has no dry bus pages function, so its dry slot gets NoFunctionId.
                    dryBusId = NoFunctionId;
                    break;
                }
                case AssignerRegularity.PerStem:
                {
                    fullBusId = m_stemBusPagesFunction.Id;
                    dryBusId = m_dryStemBusPagesFunction.Id;
                    break;
                }
                case AssignerRegularity.PerMaster:
                {
                    fullBusId = m_masterBusPagesFunction.Id;
                    dryBusId = m_dryMasterBusPagesFunction.Id;
                    break;
                }
                default:
                {
                    fullBusId = m_auxBusPagesFunction.Id;
                    dryBusId = m_dryAuxBusPagesFunction.Id;
                    break;
                }
            }
        }

        private void GetNumRegularsFunctionIds(AssignerRegularity regularity, out NetworkFunctionId fullRegsId, out NetworkFunctionId dryRegsId)
        {
            // ToDry maps the input to its dry form. IsDry checks the result, so a regularity with
            // no dry form does not produce a dry id.
            var dry = regularity.ToDry();

            var dryRegularity = dry.IsDry();

            // For example, PerChan is in s_busTypeNames and gets its max path count id. A
            // regularity outside the list gets a NetworkFunctionId wrapping NoFunctionId.
            fullRegsId = s_busTypeNames.Contains(regularity) ? GroupSharedFunctions.GetMaxPathCountFunctionId(regularity) : new NetworkFunctionId(NoFunctionId);

            // A dry id needs both checks. For PerVca the list has no dry VCA entry, so its dry
            // slot is always NoFunctionId.
            dryRegsId = dryRegularity && s_busTypeNames.Contains(dry) ? GroupSharedFunctions.GetMaxPathCountFunctionId(dry) : new NetworkFunctionId(NoFunctionId);
        }

        protected override void BuildHelperFunctions()
        {
            if (!s_helperFunctionsCreated)
            {
                // Bus pages fields come first, and paging properties last; BuildFunctionGroups
                // needs both.
                s_helperFunctionsCreated = true;

                BuildPerAssignerHelpers();
                BuildBusRoutingFunctions();
                BuildIndexingFunctions();
                BuildBusPagingFunctions();
            }
        }

        private void BuildBusPagingFunctions()
        {
            // All five paging functions use the full page size of 60. Their names must equal
            // "TabletScreenQuery" + regularity + "Paging", which CreateScreenQuerySwapFunctions
            // adds to each swapped group.
            AuxPagingFunction = new PagingFunction(
                name: "TabletScreenQueryPerAuxPaging",
                regularity: AssignerRegularity.PerConsole,
                regular: 0,
                index: 0,
                label: "Aux",
                busRegularity: AssignerRegularity.PerAux,
                rangeFunctionName: "TabletScreenQueryPerAuxPaging.Range",
                funcColour: LedColourType.Cyan,
                pageSize: s_fullBusPageSize,
                fixedRegularity: false);

            StemPagingFunction = new PagingFunction(
                name: "TabletScreenQueryPerStemPaging",
                regularity: AssignerRegularity.PerConsole,
                regular: 0,
                index: 0,
                label: "Stem",
                busRegularity: AssignerRegularity.PerStem,
                rangeFunctionName: "TabletScreenQueryPerStemPaging.Range",
                funcColour: LedColourType.Yellow,
                pageSize: s_fullBusPageSize,
                fixedRegularity: false);

            MasterPagingFunction = new PagingFunction(
                name: "TabletScreenQueryPerMasterPaging",
                regularity: AssignerRegularity.PerConsole,
                regular: 0,
                index: 0,
                label: "Master",
                busRegularity: AssignerRegularity.PerMaster,
                rangeFunctionName: "TabletScreenQueryPerMasterPaging.Range",
                funcColour: LedColourType.Red,
                pageSize: s_fullBusPageSize,
                fixedRegularity: false);

            ChannelPagingFunction = new PagingFunction(
                name: "TabletScreenQueryPerChanPaging",
                regularity: AssignerRegularity.PerConsole,
                regular: 0,
                index: 0,
                label: "Channel",
                busRegularity: AssignerRegularity.PerChan,
                rangeFunctionName: "TabletScreenQueryPerChanPaging.Range",
                funcColour: LedColourType.Red,
                pageSize: s_fullBusPageSize,
                fixedRegularity: false);

            // VCA alone passes fixedRegularity true; it also has no dry bus pages function.
            VcaPagingFunction = new PagingFunction(
                name: "TabletScreenQueryPerVcaPaging",
                regularity: AssignerRegularity.PerConsole,
                regular: 0,
                index: 0,
                label: "Vca",
                busRegularity: AssignerRegularity.PerVca,
                rangeFunctionName: "TabletScreenQueryPerVcaPaging.Range",
                funcColour: LedColourType.White,
                pageSize: s_fullBusPageSize,
                fixedRegularity: true);
        }

        private void BuildPerAssignerHelpers()
        {
            // Full and dry variants of each bus type, plus one VCA function, give nine bus pages
            // functions, one per regularity in s_busTypeNames.
            m_auxBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Aux", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerAux, s_fullBusPageSize, LedColourType.NotSet);

            m_dryAuxBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.DryAux",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerDryAux,
                s_dryBusPageSize, LedColourType.NotSet);

            m_stemBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Stem", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerStem, s_fullBusPageSize, LedColourType.NotSet);

            m_dryStemBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.DryStem",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerDryStem,
                s_dryBusPageSize, LedColourType.NotSet);

            m_masterBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.Master",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerMaster,
                s_fullBusPageSize, LedColourType.NotSet);

            m_dryMasterBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.DryMaster",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerDryMaster,
                s_dryBusPageSize, LedColourType.NotSet);

            m_channelBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.Chan",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerChan,
                s_fullBusPageSize, LedColourType.NotSet);

            m_dryChannelBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.DryChan",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerDryChan,
                s_dryBusPageSize, LedColourType.NotSet);

            m_vcaBusPagesFunction = new BusPagesFunction(
                "ScreenQueryBusPages.Vca",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerRegularity.PerVca,
                s_fullBusPageSize, LedColourType.NotSet);
        }

        private void BuildBusRoutingFunctions()
        {
            var groupSpecifiers = new[]
            {
                new FunctionGroupSpecifier(AssignerRegularity.PerConsole, NumGroup.One, (int) 0)
            };

            // Maps each select function to a label and the per-type function group placed in the
            // swap point under ScreenQueryFunctionGroupName. For example, ScreenQuery_SelectAux
            // targets "ScreenQueryFunctionsPerAux".
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerConsole, 0, 0,
                new[] { ScreenQueryFunctionGroupName },
                new[] { "ScreenQuerySwapPoint" },
                groupSpecifiers,
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectAux", new[] { "Aux" }, new[] { "ScreenQueryFunctionsPerAux" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectStem", new[] { "Stem" }, new[] { "ScreenQueryFunctionsPerStem" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectMaster", new[] { "Master" }, new[] { "ScreenQueryFunctionsPerMaster" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectChannel", new[] { "Channel" }, new[] { "ScreenQueryFunctionsPerChan" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectVca", new[] { "Vca" }, new[] { "ScreenQueryFunctionsPerVca" })
                },
                LedColourType.White
            );
        }

        private void BuildIndexingFunctions()
        {
            // Creates one index format function per regular of each of the nine bus types, named
            // for example "PerAuxIndexFormat". The "{0:000}" format pads a value to three digits,
            // so 7 shows as the label followed by "007".
            foreach (AssignerRegularity regularity in s_busTypeNames)
            {
                foreach (int index in regularity.AllRegulars())
                {
                    new IndexFormatDisplayFunction(
                        regularity + "IndexFormat",
                        AssignerRegularity.PerConsole,
                        0,
                        index,
                        regularity.Label() + " {0:000}",
                        regularity);
                }
            }
        }

        #endregion
    }
}
