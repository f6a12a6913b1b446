/*
 * Builds the assigner layout for a tablet screen-query page: a control-group tree for each
 * instance, and function groups that fill it, built once for the class. The control tree holds
 * five type-select controls, six navigation controls, two count controls and 36 bus slots of six
 * controls each, and the function groups mirror it position by position. BuildHelperFunctions
 * creates the bus-pages, paging, radio-selection and index-format helpers, and BuildFunctionGroups
 * then reads the instance fields those helpers fill, so it must run after them on the same
 * instance. A console group of placeholders sits at the swap point "ScreenQuerySwapPoint", and
 * five per-regularity groups named "ScreenQueryFunctions" plus the regularity are built with the
 * same names the radio selection functions list.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.LiveTabletBridge.AssignerConfig;
using PRIRORA.UIConfig;
using PRIRORA.DisplayUtils;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Control names carry m_instancePrefix and are rebuilt on every BuildControlGroups call.
    /// Function and helper names carry no prefix and are built once for the class behind static
    /// flags, so the controls of every instance share one set of functions.
    /// </summary>
    internal class ScreenQueryGroups : GroupBuilder
    {
        /// <summary>
        /// Prepended to every control and control-group name built here, including the queried path
        /// fader names.
        /// </summary>
        private readonly string m_instancePrefix;

        /// <summary>
        /// Static, so shared by all instances: the first BuildFunctionGroups call on any instance
        /// builds the groups, and later calls on any instance do nothing. The flag is set before
        /// building, so a call that throws partway is not repeated.
        /// </summary>
        private static bool s_functionsCreated;
        /// <summary>
        /// Guards BuildHelperFunctions the same way. The helper objects it creates are stored in
        /// instance fields of whichever instance ran it first, so only that instance's
        /// BuildFunctionGroups can read them.
        /// </summary>
        private static bool s_helperFunctionsCreated;

        private const string ScreenQueryControlGroupName = "TabletScreenQueryControls";

        private const string ScreenQueryFunctionGroupName = "TabletScreenQueryFunctions";

        private const int FullBusPageSize = 36;
        private const int DryBusPageSize = 36;
        /// <summary>
        /// Set by BuildBusPagingFunctions and handed to each of this regularity's 36 slot groups in
        /// CreateScreenQuerySwapFunctions; null until the helpers are built.
        /// </summary>
        private PagingFunction AuxPagingFunction { get; set; }
        /// <summary>
        /// The full and dry bus-pages functions for each type are set by BuildPerAssignerHelpers
        /// and read through their Id in GetPagingFunctionIds; VCA has only a full one.
        /// </summary>
        private BusPagesFunction m_dryAuxBusPagesFunction;
        private BusPagesFunction m_auxBusPagesFunction;

        private PagingFunction StemPagingFunction { get; set; }
        private BusPagesFunction m_stemBusPagesFunction;
        private BusPagesFunction m_dryStemBusPagesFunction;

        private PagingFunction MasterPagingFunction { get; set; }
        private BusPagesFunction m_masterBusPagesFunction;
        private BusPagesFunction m_dryMasterBusPagesFunction;

        private PagingFunction ChannelPagingFunction { get; set; }
        private BusPagesFunction m_channelBusPagesFunction;
        private BusPagesFunction m_dryChannelBusPagesFunction;

        private PagingFunction VcaPagingFunction { get; set; }
        private BusPagesFunction m_vcaBusPagesFunction;

        /// <summary>
        /// Slot count per page. It sets the number of slot control groups, the number of slot
        /// function groups and the page size of every paging and bus-pages function, so the two
        /// trees stay the same size when it changes.
        /// </summary>
        private const int NumberOfBusesPerPage = 36;
        private const int c_numScreenQueryControls = 36;

        public ScreenQueryGroups(string instPrefix)
        {
            m_instancePrefix = instPrefix;
        }

        /// <summary>
        /// All page-level control group ids use the console's regular 1, as the screen query page assigns them, and default to index 0.
        /// </summary>
        private ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
        {
            return new ControlGroupId(controlGroupName, AssignerRegularity.PerConsole, 1, index);
        }

        protected override void BuildControlGroups()
        {
            // The five select controls line up by position with the five ScreenQuery_Select
            // functions added in BuildFunctionGroups.
            ControlGroup cg = new ControlGroup(GetControlGroupId(m_instancePrefix + ScreenQueryControlGroupName));
            {
                cg.AddControl(m_instancePrefix + "ScreenQueryControls.SelectAux", AssignerRegularity.PerConsole, 0, 0);
                cg.AddControl(m_instancePrefix + "ScreenQueryControls.SelectStem", AssignerRegularity.PerConsole, 0, 0);
                cg.AddControl(m_instancePrefix + "ScreenQueryControls.SelectMaster", AssignerRegularity.PerConsole, 0, 0);
                cg.AddControl(m_instancePrefix + "ScreenQueryControls.SelectChannel", AssignerRegularity.PerConsole, 0, 0);
                cg.AddControl(m_instancePrefix + "ScreenQueryControls.SelectVca", AssignerRegularity.PerConsole, 0, 0);

                // Six navigation controls that map by position onto the six functions each swap
                // group supplies: paging, full pages, dry pages, full count, dry count and the
                // full/dry label display.
                ControlGroup cgSwap = new ControlGroup(GetControlGroupId(m_instancePrefix + ScreenQueryControlGroupName + "Swap"));
                cg.AddControlGroup(cgSwap);
                {
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.FullAndDryPaging");
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.FullPagesSelectable");
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.DryPagesSelectable");
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.FullNumRegulars");
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.DryNumRegulars");
                    cgSwap.AddControl(m_instancePrefix + "Navigation.BusNavigationPanel.NavigationLabels");

                    // Built with regular 0 directly instead of through GetControlGroupId. Its two
                    // count controls pair with the two count functions at the head of each
                    // BusDetailsFunctions group, and the 36 slot groups follow them.
                    ControlGroup cgSwapPoint = new ControlGroup(new ControlGroupId(m_instancePrefix + "ScreenQueryControlsSwapPoint", AssignerRegularity.PerConsole, 0, 0));
                    {                        
                        cgSwapPoint.AddControl(m_instancePrefix + "ScreenQueryControls.FullRegularCount");
                        cgSwapPoint.AddControl(m_instancePrefix + "ScreenQueryControls.DryRegularCount");
                    }
                    cgSwap.AddControlGroup(cgSwapPoint);

                    for (int controlIndex = 0; controlIndex < NumberOfBusesPerPage; ++controlIndex)
                    {
                        // All slot groups share one name and differ only by controlIndex, 0 to 35,
                        // matching the index of the slot function group at the same position.
                        ControlGroup cgScreenQueryControls = new ControlGroup(
                            new ControlGroupId(
                                m_instancePrefix + "ScreenQueryControls",
                                AssignerRegularity.PerConsole, 
                                0,
                                controlIndex));
                        {
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.Query", AssignerRegularity.PerConsole);
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.QueryHold", AssignerRegularity.PerConsole);
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.Name", AssignerRegularity.PerConsole);
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.Colour", AssignerRegularity.PerConsole);
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.Ralvodor", AssignerRegularity.PerConsole);
                            cgScreenQueryControls.AddControl(m_instancePrefix + "ScreenQueryControls.RegularNo", AssignerRegularity.PerConsole);
                        }
                        cgSwapPoint.AddControlGroup(cgScreenQueryControls);
                    }
                }
            }

            // The queried fader group takes ten controls named from the prefix plus
            // "QueriedPathFader."; EmptyQueriedFaderFunctions supplies one placeholder for each.
            string name = m_instancePrefix + "Queried";
            ControlGroup cgFader = new ControlGroup(GetControlGroupId(name + "PathFader"));
            {
                cgFader.AddControl(name + "PathFader.PathName");
                cgFader.AddControl(name + "PathFader.Gain");
                cgFader.AddControl(name + "PathFader.PathColour");
                cgFader.AddControl(name + "PathFader.Meter");
                cgFader.AddControl(name + "PathFader.ChannelType");
                cgFader.AddControl(name + "PathFader.ChannelNo");
                cgFader.AddControl(name + "PathFader.Mute");
                cgFader.AddControl(name + "PathFader.In");
                cgFader.AddControl(name + "PathFader.Solo");
                cgFader.AddControl(name + "PathFader.Format");
            }
        }

        protected override void BuildFunctionGroups()
        {
            // Everything below depends on BuildHelperFunctions having run on this instance.
            // Otherwise the paging properties and bus-pages fields are null, and
            // GetPagingFunctionIds throws NullReferenceException on .Id.
            if (!s_functionsCreated)
            {
                s_functionsCreated = true;

                // The id (PerConsole, regular 1, index 0) and the name match the
                // FunctionGroupSpecifier and group name passed in BuildBusRoutingFunctions.
                FunctionGroup fg = new FunctionGroup(new FunctionGroupId(
                    ScreenQueryFunctionGroupName,
                    AssignerRegularity.PerConsole,
                    1,
                    0));
                {
                    fg.AddFunction(new FunctionId("ScreenQuery_SelectAux", AssignerRegularity.PerConsole, 0, 0));
                    fg.AddFunction(new FunctionId("ScreenQuery_SelectStem", AssignerRegularity.PerConsole, 0, 0));
                    fg.AddFunction(new FunctionId("ScreenQuery_SelectMaster", AssignerRegularity.PerConsole, 0, 0));
                    fg.AddFunction(new FunctionId("ScreenQuery_SelectChannel", AssignerRegularity.PerConsole, 0, 0));
                    fg.AddFunction(new FunctionId("ScreenQuery_SelectVca", AssignerRegularity.PerConsole, 0, 0));

                    FunctionGroup fgSwap = new FunctionGroup(new FunctionGroupId(
                        "ScreenQueryFuncs",
                        AssignerRegularity.PerConsole,
                        0,
                        0));
                    // Added under the swap point name "ScreenQuerySwapPoint", the same name
                    // BuildBusRoutingFunctions lists. This console group holds placeholders only.
                    fg.AddFunctionGroup(fgSwap, "ScreenQuerySwapPoint");
                    {
                        // Six placeholders, one for each navigation control in the swap control
                        // group, in the positions the per-regularity groups fill with real
                        // functions.
                        for (int i = 0; i < 6; ++i) { fgSwap.AddFunction(NoFunctionId); }

                        // The name resolves to "ScreenQueryPerConsoleBusDetailsFunctions", the
                        // same pattern as "ScreenQueryPerAuxBusDetailsFunctions" and the other
                        // per-regularity names.
                        FunctionGroup fgBusDetails = new FunctionGroup(new FunctionGroupId(
                            "ScreenQuery" + AssignerRegularity.PerConsole.ToString() + "BusDetailsFunctions",
                            AssignerRegularity.PerConsole,
                            1,
                            0));

                        fgSwap.AddFunctionGroup(fgBusDetails, null);

                        // Two placeholders for the full and dry count controls, then 36 blank
                        // groups for the 36 slots, giving this group the same shape as a
                        // per-regularity BusDetailsFunctions group.
                        fgBusDetails.AddFunction(NoFunctionId);
                        fgBusDetails.AddFunction(NoFunctionId);

                        for (int secondaryIndex = 0; secondaryIndex < NumberOfBusesPerPage; secondaryIndex++)
                        {
                            fgBusDetails.AddBlankFunctionGroup(null);
                        }
                    }
                }

                // Each call reads a paging property set in BuildBusPagingFunctions. These are the
                // same five regularities the radio selection functions name.
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerAux, AuxPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerStem, StemPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerMaster, MasterPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerChan, ChannelPagingFunction);
                CreateScreenQuerySwapFunctions(AssignerRegularity.PerVca, VcaPagingFunction);

                // Ten placeholders, matching the ten controls of the queried path fader group in
                // order.
                FunctionGroup fgEmpty = new FunctionGroup(new FunctionGroupId("EmptyQueriedFaderFunctions", AssignerRegularity.PerConsole, 0, 0));
                { 
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                    fgEmpty.AddFunction(NoFunctionId);
                }
            }
        }

        /// <summary>
        /// Builds "ScreenQueryFunctions" plus reg, for example "ScreenQueryFunctionsPerChan" for
        /// PerChan, which is the group name the matching select function lists in
        /// BuildBusRoutingFunctions. Its first six functions fill the six navigation positions. Its
        /// BusDetailsFunctions subgroup holds the two counts and 36 slot groups, mirroring the
        /// control tree under the swap point. pagingFunc and the bus-pages fields must already be
        /// set.
        /// </summary>
        private void CreateScreenQuerySwapFunctions(AssignerRegularity reg, PagingFunction pagingFunc)
        {
            FunctionGroup fg = new FunctionGroup(new FunctionGroupId(
                "ScreenQueryFunctions" + reg,
                AssignerRegularity.PerConsole,
                1,
                0));

            {
                // For PerChan the name is "TabletScreenQueryPerChanPaging", because an enum's
                // ToString gives the member name, and that matches the PagingFunction built in
                // BuildBusPagingFunctions.
                fg.AddFunction("TabletScreenQuery" + reg + "Paging", AssignerRegularity.PerConsole, 0, 0);

                {
                    FunctionId fullBusesId, dryBusesId, numFull, numDry;

                    // The four ids fill positions two to five: full pages, dry pages, full count
                    // and dry count. For PerVca the dry pair comes back as NoFunctionId.
                    GetPagingFunctionIds(reg, out fullBusesId, out dryBusesId, out numFull, out numDry);

                    fg.AddFunction(fullBusesId);
                    fg.AddFunction(dryBusesId);
                    fg.AddFunction(numFull);
                    fg.AddFunction(numDry);

                    // Sixth function, for the NavigationLabels control: a white display pairing
                    // "Full <label> Sends" with "Dry <label> Sends", using the regularity's
                    // Label().
                    fg.AddFunction(CommonFunctionStore.GetDisplayFunctionId(
                        "Full " + reg.Label() + " Sends",
                        LedColourType.White,
                        "Dry " + reg.Label() + " Sends"));

                    // Unlike the console placeholder group, this group uses reg as its regularity.
                    // The two counts are added again here for the swap point's count controls.
                    FunctionGroup fgBusDetails = new FunctionGroup(new FunctionGroupId(
                        "ScreenQuery" + reg + "BusDetailsFunctions",
                        reg,
                        1,
                        0
                        ));
                    {
                        fgBusDetails.AddFunction(numFull);
                        fgBusDetails.AddFunction(numDry);

                        for (int functionGroupIdx = 0; functionGroupIdx < NumberOfBusesPerPage; functionGroupIdx++)
                        {
                            // Slot groups share the name "BDFunctions." plus reg and differ by
                            // functionGroupIdx, 0 to 35. Each one is given this regularity's
                            // paging function.
                            BusPageFunctionGroup fgSingle = new BusPageFunctionGroup(new FunctionGroupId("BDFunctions." + reg, reg, 0, functionGroupIdx), pagingFunc);
                            fgBusDetails.AddFunctionGroup(fgSingle, null);

                            // Query buttons
                            if(PathRegularityConfig.HasQuery(reg))
                            {
                                // The six functions added to each slot map by position onto Query,
                                // QueryHold, Name, Colour, Ralvodor and RegularNo. Types without
                                // query still add two placeholders so the later four keep their
                                // positions.
                                fgSingle.AddFunction("Follow.Query", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.FrontPanel);
                                fgSingle.AddFunction("QueryHold", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.FrontPanel);
                            }
                            else
                            {
                                fgSingle.AddFunction(NoFunctionId);
                                fgSingle.AddFunction(NoFunctionId);
                            }

                            // These use the same NotSet, -1 form as the query pair, but their
                            // location is the audio server rather than the front panel.
                            fgSingle.AddFunction("PathLabel", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            fgSingle.AddFunction("PathColourLed", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            fgSingle.AddFunction("PathRalvodor", AssignerRegularity.NotSet, -1, 0, AssignerFunctionLocation.AudioServer);
                            // The index number is shown as a Regular at offset -2, made in this bridge
                            // (BuildIndexingFunctions), unlike the audio server's source functions above it.
                            fgSingle.AddFunction("IndexFormat", AssignerRegularity.PerConsole, 0, -2, AssignerFunctionLocation.Here);                       
                        }
                    }

                    // Added after the six navigation functions, in the same position it takes in
                    // the console placeholder group.
                    fg.AddFunctionGroup(fgBusDetails, null);
                }
            }
        }

        /// <summary>
        /// Maps a regularity to its full and dry bus-pages ids and its full and dry max path count
        /// ids. For PerStem it gives the stem and dry-stem bus-pages ids, the count id for PerStem
        /// and the count id for PerStem.ToDry(). PerVca has no dry variant, so both dry outputs are
        /// NoFunctionId. Any regularity not listed, PerAux included, falls to the aux pair.
        /// </summary>
        private void GetPagingFunctionIds(AssignerRegularity regularity, out FunctionId fullBusId, out FunctionId dryBusId, out FunctionId numFull, out FunctionId numDry)
        {
            switch (regularity)
            {
                case AssignerRegularity.PerChan:
                    fullBusId = m_channelBusPagesFunction.Id;
                    dryBusId = m_dryChannelBusPagesFunction.Id;
                    break;
                case AssignerRegularity.PerVca:
                    fullBusId = m_vcaBusPagesFunction.Id;
                    dryBusId = NoFunctionId;
                    break;
                case AssignerRegularity.PerStem:
                    fullBusId = m_stemBusPagesFunction.Id;
                    dryBusId = m_dryStemBusPagesFunction.Id;
                    break;
                case AssignerRegularity.PerMaster:
                    fullBusId = m_masterBusPagesFunction.Id;
                    dryBusId = m_dryMasterBusPagesFunction.Id;
                    break;
                default:
                    fullBusId = m_auxBusPagesFunction.Id;
                    dryBusId = m_dryAuxBusPagesFunction.Id;
                    break;
            }
            numFull = GroupSharedFunctions.GetMaxPathCountFunctionId(regularity);
            numDry = (regularity == AssignerRegularity.PerVca) ? NoFunctionId : GroupSharedFunctions.GetMaxPathCountFunctionId(regularity.ToDry());
        }

        protected override void BuildHelperFunctions()
        {
            // The four builders below only create objects and fill fields. All of them must finish
            // before BuildFunctionGroups reads those fields on this instance.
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
        /// Five pagers, each named "TabletScreenQuery" plus the regularity plus "Paging", with a
        /// ".Range" companion, a label that matches the radio selection labels, a colour and 36
        /// buses per page. Only the VCA pager passes the extra true argument.
        /// </summary>
        private void BuildBusPagingFunctions()
        {
            AuxPagingFunction = new PagingFunction(
                            "TabletScreenQueryPerAuxPaging",
                            AssignerRegularity.PerConsole, 0, 0,
                            "Aux",
                            AssignerRegularity.PerAux,
                            "TabletScreenQueryPerAuxPaging.Range",
                            ColourConstants.AuxColour,
                            NumberOfBusesPerPage);
            StemPagingFunction = new PagingFunction(
                            "TabletScreenQueryPerStemPaging",
                            AssignerRegularity.PerConsole, 0, 0,
                            "Stem",
                            AssignerRegularity.PerStem,
                            "TabletScreenQueryPerStemPaging.Range",
                            LedColourType.Green,
                            NumberOfBusesPerPage);
            MasterPagingFunction = new PagingFunction(
                            "TabletScreenQueryPerMasterPaging",
                            AssignerRegularity.PerConsole, 0, 0,
                            "Master",
                            AssignerRegularity.PerMaster,
                            "TabletScreenQueryPerMasterPaging.Range",
                            ColourConstants.MasterColour,
                            NumberOfBusesPerPage);
            ChannelPagingFunction = new PagingFunction(
                            "TabletScreenQueryPerChanPaging",
                            AssignerRegularity.PerConsole, 0, 0,
                            "Channel",
                            AssignerRegularity.PerChan,
                            "TabletScreenQueryPerChanPaging.Range",
                            LedColourType.Red,
                            NumberOfBusesPerPage);
            VcaPagingFunction = new PagingFunction(
                            "TabletScreenQueryPerVcaPaging",
                            AssignerRegularity.PerConsole, 0, 0,
                            "VCA",
                            AssignerRegularity.PerVca,
                            "TabletScreenQueryPerVcaPaging.Range",
                            LedColourType.Yellow,
                            NumberOfBusesPerPage,
                            true);
        }

        /// <summary>
        /// Nine bus-pages functions: full and dry for channel, aux, stem and master, plus full VCA,
        /// all white with 36 per page. GetPagingFunctionIds picks among these by regularity.
        /// </summary>
        private void BuildPerAssignerHelpers()
        {
            // Full bus group
            m_auxBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Aux", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerAux, NumberOfBusesPerPage, LedColourType.White);
            m_dryAuxBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.DryAux", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryAux, NumberOfBusesPerPage, LedColourType.White);
            m_stemBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Stem", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerStem, NumberOfBusesPerPage, LedColourType.White);
            m_dryStemBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.DryStem", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryStem, NumberOfBusesPerPage, LedColourType.White);
            m_masterBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Master", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerMaster, NumberOfBusesPerPage, LedColourType.White);
            m_dryMasterBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.DryMaster", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryMaster, NumberOfBusesPerPage, LedColourType.White);
            m_channelBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Chan", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerChan, NumberOfBusesPerPage, LedColourType.White);
            m_dryChannelBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.DryChan", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerDryChan, NumberOfBusesPerPage, LedColourType.White);
            m_vcaBusPagesFunction = new BusPagesFunction("ScreenQueryBusPages.Vca", AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerVca, NumberOfBusesPerPage, LedColourType.White);
        }

        private void BuildBusRoutingFunctions()
        {
            // The group name, swap point name and specifier (PerConsole, 1, 0) match the console
            // group built in BuildFunctionGroups. Each entry pairs a select function with a label
            // and a "ScreenQueryFunctions" group name from CreateScreenQuerySwapFunctions, so
            // renaming either side breaks the match.
            new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0,
                new[] { ScreenQueryFunctionGroupName },
                new[] { "ScreenQuerySwapPoint" },
                new[] { new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 1, 0) },
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectAux", new[] { "Aux" }, new[] { "ScreenQueryFunctionsPerAux" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectStem", new[] { "Stem" }, new[] { "ScreenQueryFunctionsPerStem" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectMaster", new[] { "Master" }, new[] { "ScreenQueryFunctionsPerMaster" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectChannel", new[] { "Channel" }, new[] { "ScreenQueryFunctionsPerChan" }),
                    new RadioGroupSelectionFunctions.FunctionDetails("ScreenQuery_SelectVca", new[] { "VCA" }, new[] { "ScreenQueryFunctionsPerVca" })
                },
                ColourConstants.AuxColour);
        }

        /// <summary>
        /// Nine regularities: full and dry for channel, aux, stem and master, and full only for
        /// VCA, the same set as the bus-pages functions in BuildPerAssignerHelpers.
        /// </summary>
        private static readonly AssignerRegularity[] s_busTypeNames =
            {
                AssignerRegularity.PerChan,
                AssignerRegularity.PerDryChan,
                AssignerRegularity.PerAux,
                AssignerRegularity.PerDryAux,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerDryStem,
                AssignerRegularity.PerMaster,
                AssignerRegularity.PerDryMaster,
                AssignerRegularity.PerVca
            };

        /// <summary>
        /// Creates one IndexFormatDisplayFunction for each bus of each listed type. Each is named
        /// with the regularity plus "IndexFormat" and told apart by bus as its last id number.
        /// </summary>
        private void BuildIndexingFunctions()
        {
            foreach (var busType in s_busTypeNames)
            {
                foreach (var bus in busType.AllRegulars())
                {
                    // "{0:000}" is the .NET custom numeric format that pads to three digits, so a
                    // value of 7 shows as the type's label followed by " 007".
                    new IndexFormatDisplayFunction(busType + "IndexFormat"
                        , AssignerRegularity.PerConsole, 0, bus
                        , busType.Label() + " {0:000}", busType
                        , LedColourType.White);
                }
            }
        }
    }
}
