/*
 * Builds the front panel's mix-select page: a fixed tree of control groups, a tree of function
 * groups whose contents can be swapped per bus type, and the helper functions those groups refer
 * to. BuildHelperFunctions must run before BuildFunctionGroups on the same instance, because the
 * function groups read the paging, bus-page and count functions that the helpers store in fields.
 * Static flags make function and helper creation happen once per process, while control groups are
 * rebuilt on every call. The control and function trees mirror each other: five select entries,
 * then a swap point with six page-level entries and sixty per-bus groups of six entries each.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    class MixSelectGroups : GroupBuilder
    {
        /// <summary>
        /// These flags are static, so they outlast any single builder. Once one is set, later calls
        /// on any instance skip creation, and nothing in this class resets them.
        /// </summary>
        static bool s_functionsCreated = false;
        static bool s_helperFunctionsCreated = false;
        /// <summary>
        /// Sets how many per-bus detail groups CreateMixSelectSwapFunctions builds for each bus
        /// type. It also feeds the page size given to every paging and bus-pages function, through
        /// the two readonly copies below.
        /// </summary>
        const int NumberOfBusesPerPage = 60;

        /// <summary>
        /// Holds one bus-pages function per bus type and its dry variant. VCA has no dry one, so
        /// GetPagingFunctionIds hands out NoFunctionId in that slot. All of these are set in
        /// BuildPerAssignerHelpers, and afterwards only their Id is read.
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
        /// Holds one paging function per selectable type. Each is set in BuildBusPagingFunctions
        /// and passed to every path group of that type in CreateMixSelectSwapFunctions.
        /// </summary>
        private PagingFunction AuxPagingFunction { get; set; }
        private PagingFunction StemPagingFunction { get; set; }
        private PagingFunction MasterPagingFunction { get; set; }
        private PagingFunction ChannelPagingFunction { get; set; }
        private PagingFunction VcaPagingFunction { get; set; }

        // actually constant but C# considers that constant readonly is not compile time constant
        static readonly int s_fullBusPageSize = NumberOfBusesPerPage;
        /// <summary>
        /// This size goes to every dry bus-pages function, and the full size goes to the rest. Both
        /// are 60 now, so full and dry pages hold the same number of buses.
        /// </summary>
        static readonly int s_dryBusPageSize = NumberOfBusesPerPage;

        /// <summary>
        /// These count functions are read back through GetPagingFunctionIds as the full and dry
        /// number-of-regulars entries of each swap group. Each is built with
        /// AssignerRegularityHelper.Max of its bus type, except the dry VCA one, which is built
        /// with 0.
        /// </summary>
        private ReadonlyIntAssignerFunction m_perAuxNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perDryAuxNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perStemNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perDryStemNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perMasterNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perDryMasterNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perChannelNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perDryChannelNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perVcaNumRegularsFunction;
        private ReadonlyIntAssignerFunction m_perDryVcaNumRegularsFunction;

        /// <summary>
        /// Lists the nine bus types that BuildIndexingFunctions walks: full and dry channel, aux,
        /// stem and master, plus VCA, which has no dry entry here.
        /// </summary>
        static readonly AssignerRegularity[] s_busTypeNames = new AssignerRegularity[]
        {
            AssignerRegularity.Chan,
            AssignerRegularity.DryChan,
            AssignerRegularity.Aux,
            AssignerRegularity.DryAux,
            AssignerRegularity.Stem,
            AssignerRegularity.DryStem,
            AssignerRegularity.Master,
            AssignerRegularity.DryMaster,
            AssignerRegularity.Vca
        };

        /// <summary>
        /// These name the roots of the control and function trees. The function group name is also
        /// the group the radio selection functions are pointed at in BuildBusRoutingFunctions.
        /// </summary>
        const string MixSelectControlGroupName = "FPMixSelectControls";
        const string MixSelectFunctionGroupName = "FPMixSelectFunctions";

        /// <summary>
        /// Builds the id for a panel-level group at MinIndex. The index defaults to 0, which is
        /// what every caller here uses.
        /// </summary>
        private ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
        {
            return new ControlGroupId(
                controlGroupName,
                AssignerRegularity.Panel,
                AssignerRegularityHelper.MinIndex,
                index);
        }

        /// <summary>
        /// Builds the control tree: five select controls, then a swap group of six page-level
        /// controls that holds a screen-level swap point of sixty per-bus groups. There is no
        /// static guard here, so each call builds a fresh tree.
        /// </summary>
        protected override void BuildControlGroups()
        {
            ControlGroup mixSelectControlGroup =
                new ControlGroup(
                    GetControlGroupId(MixSelectControlGroupName),
                        AssignerControlLocation.OffScreen);

            // The five select controls come in the same order as the MixSelect_Select functions in
            // BuildFunctionGroups: aux, stem, master, channel, VCA.
            mixSelectControlGroup.AddControl("MixSelectControls.SelectAux", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex);
            mixSelectControlGroup.AddControl("MixSelectControls.SelectStem", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex);
            mixSelectControlGroup.AddControl("MixSelectControls.SelectMaster", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex);
            mixSelectControlGroup.AddControl("MixSelectControls.SelectChannel", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex);
            mixSelectControlGroup.AddControl("MixSelectControls.SelectVca", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex);

            // The name is the root name with Swap appended, giving FPMixSelectControlsSwap.
            ControlGroup mixSelectControlSwapPointGroup =
               new ControlGroup(
                    GetControlGroupId(MixSelectControlGroupName + "Swap"),
                        AssignerControlLocation.OffScreen);

            mixSelectControlGroup.AddControlGroup(mixSelectControlSwapPointGroup);

            // These six page-level controls follow the order of the six entries each per-type swap
            // function group gets: paging, full pages, dry pages, full count, dry count, label.
            // The default swap group also holds six empty entries.
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.FullAndDryPaging");
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.FullPagesSelectable");
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.DryPagesSelectable");
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.FullNumRegulars");
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.DryNumRegulars");
            mixSelectControlSwapPointGroup.AddControl("Navigation.BusNavigationPanel.NavigationLabels");

            ControlGroup mixSelectSwapPoint = new ControlGroup(
                new ControlGroupId("MixSelectControlsSwapPoint",
                                   AssignerRegularity.Screen,
                                   AssignerRegularityHelper.BaseIndex,
                                   AssignerRegularityHelper.BaseIndex),
                                AssignerControlLocation.OffScreen);

            mixSelectControlSwapPointGroup.AddControlGroup(mixSelectSwapPoint);

            // Builds one group per on-screen bus slot, indexed 0 to 59 by i. The count comes from
            // c_numMixSelectControls, while the per-bus function groups use NumberOfBusesPerPage.
            // Both are 60, so changing only one makes the control and function trees differ in
            // size.
            for (int i = 0; i < c_numMixSelectControls; i++)
            {
                ControlGroup mixSelectRegularControls =
                    new ControlGroup(
                        new ControlGroupId(
                            "MixSelectControls",
                            AssignerRegularity.Screen,
                            AssignerRegularityHelper.BaseIndex,
                            i),
                            AssignerControlLocation.OffScreen);

                // Each slot gets six controls, matching the six entries each BusPageFunctionGroup
                // gets: query, query hold, name, colour, Ralvodor and regular number.
                mixSelectRegularControls.AddControl("MixSelectControls.Query", AssignerRegularity.Screen);
                mixSelectRegularControls.AddControl("MixSelectControls.QueryHold", AssignerRegularity.Screen);
                mixSelectRegularControls.AddControl("MixSelectControls.Name", AssignerRegularity.Screen);
                mixSelectRegularControls.AddControl("MixSelectControls.Colour", AssignerRegularity.Screen);
                mixSelectRegularControls.AddControl("MixSelectControls.Ralvodor", AssignerRegularity.Screen);
                mixSelectRegularControls.AddControl("MixSelectControls.RegularNo", AssignerRegularity.Screen);

                mixSelectSwapPoint.AddControlGroup(mixSelectRegularControls);
            }
        }

        /// <summary>
        /// Used both for the control slots above and for the empty detail groups in
        /// BuildFunctionGroups.
        /// </summary>
        const int c_numMixSelectControls = 60;

        /// <summary>
        /// Builds the function tree once per process. It reads the paging properties and bus-page
        /// fields, so BuildHelperFunctions must already have run on this instance; a null field
        /// throws NullReferenceException when GetPagingFunctionIds reads its Id.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            if (!s_functionsCreated)
            {
                s_functionsCreated = true;

                // The root function group uses the same Panel, MinIndex, 0 id shape as the root
                // control group.
                FunctionGroup mixSelectFunctions =
                    new FunctionGroup(
                        new FunctionGroupId(
                            MixSelectFunctionGroupName,
                            AssignerRegularity.Panel,
                            AssignerRegularityHelper.MinIndex,
                            0));

                // These function names are the same strings that BuildBusRoutingFunctions lists in
                // its radio selection details, so renaming one side alone breaks the link between
                // them.
                mixSelectFunctions.AddFunction(new FunctionId("MixSelect_SelectAux", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex));
                mixSelectFunctions.AddFunction(new FunctionId("MixSelect_SelectStem", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex));
                mixSelectFunctions.AddFunction(new FunctionId("MixSelect_SelectMaster", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex));
                mixSelectFunctions.AddFunction(new FunctionId("MixSelect_SelectChannel", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex));
                mixSelectFunctions.AddFunction(new FunctionId("MixSelect_SelectVca", AssignerRegularity.Screen, AssignerRegularityHelper.BaseIndex, AssignerRegularityHelper.BaseIndex));

                // This Global group with no real functions is the default content of the swap
                // point. It is registered under the name MixSelectSwapPoint, which is the swap
                // point name given to the radio selection functions.
                FunctionGroup mixSelectSwapPoint = new FunctionGroup(new FunctionGroupId("MixSelectFuncs", AssignerRegularity.Global));
                mixSelectFunctions.AddFunctionGroup(mixSelectSwapPoint, "MixSelectSwapPoint");

                // Adds six empty entries, one per page-level control in the swap control group.
                for (int controlIndex = 0; controlIndex < 6; ++controlIndex)
                {
                    mixSelectSwapPoint.AddFunction(NoFunctionId);
                }

                // The name concatenates to MixSelectGlobalBusDetailsFunctions, the Global
                // counterpart of the per-type MixSelect plus type plus BusDetailsFunctions groups
                // made in CreateMixSelectSwapFunctions.
                FunctionGroup nullBusDetails =
                    new FunctionGroup(
                        new FunctionGroupId(
                            "MixSelect" + AssignerRegularity.Global + "BusDetailsFunctions",
                                AssignerRegularity.Global,
                                AssignerRegularityHelper.MinIndex,
                                0));

                mixSelectSwapPoint.AddFunctionGroup(nullBusDetails);

                // Adds sixty empty detail groups of six entries each, one per on-screen bus slot,
                // so the default tree has the same shape as a filled one.
                for (int i = 0; i < c_numMixSelectControls; i++)
                {
                    nullBusDetails.AddFunctionGroup(GetNoFunctionGroup(6));
                }

                // Builds one swap group per selectable type. Each paging property is read at this
                // call, so it must already be set; a null here would be handed on to all sixty
                // path groups of that type.
                CreateMixSelectSwapFunctions(AssignerRegularity.Aux, AuxPagingFunction);
                CreateMixSelectSwapFunctions(AssignerRegularity.Stem, StemPagingFunction);
                CreateMixSelectSwapFunctions(AssignerRegularity.Master, MasterPagingFunction);
                CreateMixSelectSwapFunctions(AssignerRegularity.Chan, ChannelPagingFunction);
                CreateMixSelectSwapFunctions(AssignerRegularity.Vca, VcaPagingFunction);
            }
        }

        /// <summary>
        /// Builds the function group that one bus type supplies for the swap point: six page-level
        /// functions, then a details group of sixty path groups. Its id uses Panel, MinIndex, 0,
        /// the same values as the single FunctionGroupSpecifier given to the radio selection
        /// functions.
        /// </summary>
        private void CreateMixSelectSwapFunctions(AssignerRegularity reg, PagingFunction pagingFunc)
        {
            FunctionGroup swap =
                new FunctionGroup(
                    new FunctionGroupId(
                        "MixSelectFunctions" + reg,
                        AssignerRegularity.Panel,
                        AssignerRegularityHelper.MinIndex,
                        0));

            // This paging entry is the first of the six page-level slots. The four ids below and
            // the display function fill the other five.
            swap.AddFunction("TabletMixSelect" + reg + "Paging",
                             AssignerRegularity.Screen,
                             AssignerRegularityHelper.BaseIndex,
                             AssignerRegularityHelper.BaseIndex,
                             AssignerFunctionLocation.OffScreen);

            FunctionId pagedBus;
            FunctionId pagedDryBus;
            FunctionId numBuses;
            FunctionId numDryBuses;
            // The four ids come from the per-type fields. For VCA the dry page id is NoFunctionId,
            // so that slot stays in place but holds nothing.
            GetPagingFunctionIds(reg, out pagedBus, out pagedDryBus, out numBuses, out numDryBuses);

            swap.AddFunction(pagedBus);
            swap.AddFunction(pagedDryBus);
            swap.AddFunction(numBuses);
            swap.AddFunction(numDryBuses);

            // The display function, keyed by the type's label, fills the sixth page-level slot.
            swap.AddFunction(CommonFunctionStore.GetDisplayFunctionId(reg.Label()));

            // Unlike the Global default details group, this one uses the bus type itself as its
            // regularity.
            FunctionGroup detailsSwapPoint =
                new FunctionGroup(
                    new FunctionGroupId(
                        "MixSelect" + reg + "BusDetailsFunctions",
                            reg,
                            AssignerRegularityHelper.MinIndex,
                            0));

            // regularIndex runs from 0 to 59. Each path group takes it as its index and shares the
            // paging function of its type.
            for (int regularIndex = 0; regularIndex < NumberOfBusesPerPage; ++regularIndex)
            {
                BusPageFunctionGroup pathFunctions =
                    new BusPageFunctionGroup(
                        new FunctionGroupId(
                            "BDFunctions." + reg,
                                reg,
                                AssignerRegularityHelper.BaseIndex,
                                regularIndex),
                        pagingFunc);

                detailsSwapPoint.AddFunctionGroup(pathFunctions);

                // Types without a query still get two NoFunctionId entries. This keeps every path
                // group at six entries, so PathLabel and the entries after it sit at the same
                // positions for every type.
                if (PathRegularityConfig.HasQuery(reg))
                {
                    pathFunctions.AddFunction("Follow.Query",
                                              AssignerRegularity.Global,
                                              AssignerRegularityHelper.NoIndex,
                                              AssignerRegularityHelper.BaseIndex,
                                              AssignerFunctionLocation.OnScreenStrip);

                    pathFunctions.AddFunction("QueryHold",
                                              AssignerRegularity.Global,
                                              AssignerRegularityHelper.NoIndex,
                                              AssignerRegularityHelper.BaseIndex,
                                              AssignerFunctionLocation.OnScreenStrip);
                }
                else
                {
                    pathFunctions.AddFunction(NoFunctionId);
                    pathFunctions.AddFunction(NoFunctionId);
                }

                // Add the input's label
                pathFunctions.AddFunction("PathLabel",
                                          AssignerRegularity.Global,
                                          AssignerRegularityHelper.NoIndex,
                                          AssignerRegularityHelper.BaseIndex,
                                          AssignerFunctionLocation.OnScreenStyle);


                pathFunctions.AddFunction("PathColourLed",
                                          AssignerRegularity.Global,
                                          AssignerRegularityHelper.NoIndex,
                                          AssignerRegularityHelper.BaseIndex,
                                          AssignerFunctionLocation.OnScreenStyle);

                pathFunctions.AddFunction("PathRalvodor",
                                          AssignerRegularity.Global,
                                          AssignerRegularityHelper.NoIndex,
                                          AssignerRegularityHelper.BaseIndex,
                                          AssignerFunctionLocation.OnScreenStyle);

                pathFunctions.AddFunction("IndexFormat",
                                          AssignerRegularity.Screen,
                                          AssignerRegularityHelper.BaseIndex,
                                          -2,
                                          AssignerFunctionLocation.OffScreen);
            }

            // The details group goes in after the six page-level entries, so it follows them in
            // the swap group.
            swap.AddFunctionGroup(detailsSwapPoint);
        }

        /// <summary>
        /// Picks the four page-level ids for one type. Aux and any regularity not listed, such as
        /// DryChan or Global, fall through the default label to the Aux fields.
        /// </summary>
        private void GetPagingFunctionIds(
            AssignerRegularity regularity,
            out FunctionId fullBusId,
            out FunctionId dryBusId,
            out FunctionId numFull,
            out FunctionId numDry
            )
        {
            switch (regularity)
            {
                case AssignerRegularity.Chan:
                    fullBusId = m_channelBusPagesFunction.Id;
                    dryBusId = m_dryChannelBusPagesFunction.Id;
                    numFull = m_perChannelNumRegularsFunction.Id;
                    numDry = m_perDryChannelNumRegularsFunction.Id;
                    break;
                case AssignerRegularity.Vca:
                    fullBusId = m_vcaBusPagesFunction.Id;
                    // VCA has no dry bus-pages function here. Its dry count function still exists
                    // and was built with 0.
                    dryBusId = NoFunctionId;
                    numFull = m_perVcaNumRegularsFunction.Id;
                    numDry = m_perDryVcaNumRegularsFunction.Id;
                    break;
                case AssignerRegularity.Stem:
                    fullBusId = m_stemBusPagesFunction.Id;
                    dryBusId = m_dryStemBusPagesFunction.Id;
                    numFull = m_perStemNumRegularsFunction.Id;
                    numDry = m_perDryStemNumRegularsFunction.Id;
                    break;
                case AssignerRegularity.Master:
                    fullBusId = m_masterBusPagesFunction.Id;
                    dryBusId = m_dryMasterBusPagesFunction.Id;
                    numFull = m_perMasterNumRegularsFunction.Id;
                    numDry = m_perDryMasterNumRegularsFunction.Id;
                    break;
                case AssignerRegularity.Aux:
                default:
                    fullBusId = m_auxBusPagesFunction.Id;
                    dryBusId = m_dryAuxBusPagesFunction.Id;
                    numFull = m_perAuxNumRegularsFunction.Id;
                    numDry = m_perDryAuxNumRegularsFunction.Id;
                    break;
            }
        }

        /// <summary>
        /// Builds the helpers once per process, in this order: per-type page and count functions,
        /// radio selection, index formats, then paging. BuildFunctionGroups depends on the fields
        /// set by the first and last of these steps.
        /// </summary>
        protected override void BuildHelperFunctions()
        {
            if (!s_helperFunctionsCreated)
            {
                s_helperFunctionsCreated = true;
                BuildPerAssignerHelpers();
                BuildBusRoutingFunctions();
                BuildIndexingFunctions();
                BuildBusPagingFunctions();
            }
        }

        /// <summary>
        /// Builds one paging function per selectable type, all with the full page size. They differ
        /// only in name, label text, bus regularity, LED colour and the final flag, which is true
        /// only for VCA.
        /// </summary>
        private void BuildBusPagingFunctions()
        {
            AuxPagingFunction = new PagingFunction
            (
                "TabletMixSelectPerAuxPaging",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                "Aux",
                AssignerRegularity.Aux,
                "TabletMixSelectPerAuxPaging.Range",
                LedColourType.Aux,
                s_fullBusPageSize,
                false
            );

            StemPagingFunction = new PagingFunction
            (
                "TabletMixSelectPerStemPaging",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                "Stem",
                AssignerRegularity.Stem,
                "TabletMixSelectPerStemPaging.Range",
                LedColourType.Bus,
                s_fullBusPageSize,
                false
            );

            MasterPagingFunction = new PagingFunction
            (
                "TabletMixSelectPerMasterPaging",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                "Master",
                AssignerRegularity.Master,
                "TabletMixSelectPerMasterPaging.Range",
                LedColourType.Mix,
                s_fullBusPageSize,
                false
            );

            ChannelPagingFunction = new PagingFunction
            (
                "TabletMixSelectPerChanPaging",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                "Channel",
                AssignerRegularity.Chan,
                "TabletMixSelectPerChanPaging.Range",
                LedColourType.Mix,
                s_fullBusPageSize,
                false
            );

            VcaPagingFunction = new PagingFunction
            (
                "TabletMixSelectPerVcaPaging",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                "Vca",
                AssignerRegularity.Vca,
                "TabletMixSelectPerVcaPaging.Range",
                LedColourType.Dca,
                s_fullBusPageSize,
                true
            );
        }

        /// <summary>
        /// Creates nine bus-pages functions, full ones with the full page size and dry ones with
        /// the dry size. It also creates ten count functions; the extra one is the dry VCA count.
        /// </summary>
        private void BuildPerAssignerHelpers()
        {
            m_auxBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.Aux",
                busRegularity: AssignerRegularity.Aux,
                fullRegularBusesPerPage: s_fullBusPageSize);

            m_dryAuxBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.DryAux",
                busRegularity: AssignerRegularity.DryAux,
                fullRegularBusesPerPage: s_dryBusPageSize);

            m_stemBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.Stem",
                busRegularity: AssignerRegularity.Stem,
                fullRegularBusesPerPage: s_fullBusPageSize);

            m_dryStemBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.DryStem",
                busRegularity: AssignerRegularity.DryStem,
                fullRegularBusesPerPage: s_dryBusPageSize);

            m_masterBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.Master",
                busRegularity: AssignerRegularity.Master,
                fullRegularBusesPerPage: s_fullBusPageSize);

            m_dryMasterBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.DryMaster",
                busRegularity: AssignerRegularity.DryMaster,
                fullRegularBusesPerPage: s_dryBusPageSize);

            m_channelBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.Chan",
                busRegularity: AssignerRegularity.Chan,
                fullRegularBusesPerPage: s_fullBusPageSize);

            m_dryChannelBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.DryChan",
                busRegularity: AssignerRegularity.DryChan,
                fullRegularBusesPerPage: s_dryBusPageSize);

            m_vcaBusPagesFunction = new BusPagesFunction(
                "MixSelectBusPages.Vca",
                busRegularity: AssignerRegularity.Vca,
                fullRegularBusesPerPage: s_fullBusPageSize);

            m_perAuxNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerAux.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.Aux),
                LedColourType.None);

            m_perDryAuxNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerDryAux.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.DryAux),
                LedColourType.None);

            m_perStemNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerStem.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.Stem),
                LedColourType.None);

            m_perDryStemNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerDryStem.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.DryStem),
                LedColourType.None);

            m_perMasterNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerMaster.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.Master),
                LedColourType.None);

            m_perDryMasterNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerDryMaster.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.DryMaster),
                LedColourType.None);

            m_perChannelNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerChan.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.Chan),
                LedColourType.None);

            m_perDryChannelNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerDryChan.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.DryChan),
                LedColourType.None);

            m_perVcaNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerVca.NumRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.Max(AssignerRegularity.Vca),
                LedColourType.None);

            // This one is built with 0 rather than a Max value, matching the absence of any dry
            // VCA bus-pages function in this class.
            m_perDryVcaNumRegularsFunction = new ReadonlyIntAssignerFunction(
                "MixSelectPerVca.NumDryRegulars",
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                0,
                LedColourType.None);
        }

        /// <summary>
        /// Sets up the radio selection that swaps content into the MixSelectSwapPoint of the
        /// FPMixSelectFunctions group. Each choice pairs a select function with a label and the
        /// name of a group to swap in. The single specifier (Panel, MinIndex, 0) matches the ids of
        /// the groups built in CreateMixSelectSwapFunctions. The object is not stored, so any
        /// effect comes from its constructor.
        /// </summary>
        private void BuildBusRoutingFunctions()
        {
            FunctionGroupSpecifier[] swapOptions = new FunctionGroupSpecifier[]
            {
                new FunctionGroupSpecifier(AssignerRegularity.Panel, AssignerRegularityHelper.MinIndex, 0)
            };

            RadioGroupSelectionFunctions.FunctionDetails[] mixSelectChoice = new RadioGroupSelectionFunctions.FunctionDetails[]
            {
                new RadioGroupSelectionFunctions.FunctionDetails("MixSelect_SelectAux", new [] {"Aux" }, new string[]{"MixSelectFunctionsPerAux" }),
                new RadioGroupSelectionFunctions.FunctionDetails("MixSelect_SelectStem", new [] {"Stem" }, new string[]{"MixSelectFunctionsPerStem" }),
                new RadioGroupSelectionFunctions.FunctionDetails("MixSelect_SelectMaster", new [] {"Master" }, new string[]{"MixSelectFunctionsPerMaster" }),
                new RadioGroupSelectionFunctions.FunctionDetails("MixSelect_SelectChannel", new [] {"Channel" }, new string[]{"MixSelectFunctionsPerChan" }),
                new RadioGroupSelectionFunctions.FunctionDetails("MixSelect_SelectVca", new [] {"Vca" }, new string[]{"MixSelectFunctionsPerVca" })
            };

            new RadioGroupSelectionFunctions(
                AssignerRegularity.Screen,
                AssignerRegularityHelper.BaseIndex,
                AssignerRegularityHelper.BaseIndex,
                new string[] { MixSelectFunctionGroupName },
                new string[] { "MixSelectSwapPoint" },
                swapOptions,
                mixSelectChoice,
                LedColourType.Dca);
        }

        /// <summary>
        /// For each of the nine bus types and each regular that
        /// AssignerRegularityHelper.AllRegulars yields, creates an index format function named
        /// after the type, such as ChanIndexFormat, with the regular as its index. The {0:000}
        /// specifier pads a number to at least three digits: 7 becomes 007, while 1234 stays 1234.
        /// The objects are not stored, as in BuildBusRoutingFunctions.
        /// </summary>
        private void BuildIndexingFunctions()
        {
            foreach (var busType in s_busTypeNames)
            {
                foreach (int route in AssignerRegularityHelper.AllRegulars(busType))
                {
                    new IndexFormatDisplayFunction(
                        busType + "IndexFormat",
                        AssignerRegularity.Screen,
                        AssignerRegularityHelper.BaseIndex,
                        route,
                        busType.Label() + " {0:000}",
                        busType);
                }
            }
        }
    }
}
