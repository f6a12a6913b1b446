/*
 * Builds the assigner's I/O setup hierarchy: one console-wide root control group and one root
 * function group, each holding a subtree per internal I/O unit, effects loop, Dante card, MADI
 * card and Blacklight card. Each per-kind builder is an iterator that yields one fully populated
 * subtree per card or unit, and the BuildControlGroups and BuildFunctionGroups overrides enumerate
 * these and attach them to their root. Control and function trees are built in parallel, mostly
 * from the same name lists. BuildSelectionFunctions adds radio-group selection functions for
 * per-port DAC gains; these refer by string to the "CardFunctions" groups, the CardParams swap
 * point and the "ParamsFunctions{port}.Dac{n}" group names made here.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Every builder here is static and driven from the three overrides. The iterators run lazily,
    /// so any side effect inside them happens only while the override's foreach enumerates them.
    /// </summary>
    internal sealed class IOSetupGroups : IOGroupBuilder
    {
        /// <summary>
        /// Number of DAC gains per MADI or Blacklight port. It sets how many SelectDacGain{n}
        /// controls, selection functions and ParamsFunctions groups each port gets.
        /// </summary>
        private const int NumGlobalDacGainsPerBulkIOPort = 2;
        /// <summary>
        /// Shared name of the parameter subgroup under every card or unit root, on both the control
        /// and function side.
        /// </summary>
        private const string CardParamsGroupName = "CardParams";
        /// <summary>
        /// Swap point name. It must match both the one given to the MADI and Blacklight CardParams
        /// groups and the one given to RadioGroupSelectionFunctions, since the two are linked only
        /// by this string.
        /// </summary>
        private const string CardParamsSwapPointName = "CardParamsSwapPoint";


        /// <summary>
        /// The control and function stems have the same value but are kept separate. Changing one
        /// changes only that side's AdcGain names.
        /// </summary>
        private const string AdcGainControlNameStem = "AdcGain";
        private const string AdcGainFunctionNameStem = "AdcGain";
        /// <summary>
        /// Number of AdcGain entries per internal I/O unit: controls use the stem with an index of
        /// 1 to 16, functions use the names "AdcGain1" to "AdcGain16".
        /// </summary>
        private const int NumAnalogueInputSlotsPerInternalIO = 16;
        /// <summary>
        /// Number of entries in each internal unit's Input Route Names group. The Output constant
        /// below plays the same role for outputs.
        /// </summary>
        private const int NumInputsPerInternalIO = 24;
        private const int NumOutputsPerInternalIO = 24;
        /// <summary>
        /// Dante cards are counted from this constant, not from AssignerRegularityHelper, so
        /// raising it adds one more DanteCardControls/CardFunctions subtree per card.
        /// </summary>
        private const int NumDanteCards = 1;
        /// <summary>
        /// Each pair stands for two ports, so a MADI card gets 2 RedundantPortPairConfig groups and
        /// 2 × 2 = 4 port groups. BuildSelectionFunctions passes the literal 4, which has to follow
        /// this value.
        /// </summary>
        private const int NumPortPairsPerMadiCard = 2;
        /// <summary>
        /// With 4 pairs a Blacklight card gets 8 port groups, matching the literal 8 passed in
        /// BuildSelectionFunctions.
        /// </summary>
        private const int NumPortPairsPerBlacklightCard = 4;

        /// <summary>
        /// The routed-domain builders append a space and a number to these stems, giving names such
        /// as "Input Route Names 1". The internal I/O route-name builders form the same stem text
        /// but pass the number as a separate index.
        /// </summary>
        private const string InputRoutedDomainsNameStem = "Input Route Names";
        private const string OutputRoutedDomainsNameStem = "Output Route Names";
    
    /// <summary>
    /// Names added to each InternalIOControls group. They are identical to the function list below,
    /// so both internal I/O trees get the same five leaf names.
    /// </summary>
    private static readonly string[] s_perInternalIOControlNames =
{
                "IsFitted", "IOSettings", "IOSettingsChange", "DacGain", "ClearAttentionLeds",
            };

        private static readonly string[] s_perInternalIOFunctionNames =
        {
            "IsFitted", "IOSettings", "IOSettingsChange", "DacGain", "ClearAttentionLeds",
        };

        /// <summary>
        /// Per-port settings controls. Blacklight ports add them a second time with a "Secondary"
        /// prefix, for example "SecondaryLock".
        /// </summary>
        private static readonly string[] s_bulkIOPortSettingsControlNames =
        {
            "Lock", "SampleRate", "PeripheralSampleRate", "RedundancyEnabledState", "ActiveRedundantPort",
        };

        /// <summary>
        /// Function counterpart of the settings controls, with five entries like the control list.
        /// Several names differ from their control names, for example "MadiPortSignalLock" against
        /// "Lock" and "PortSampleRate" against "SampleRate".
        /// </summary>
        private static readonly string[] s_bulkIOPortSettingsFunctionNames =
        {
            "MadiPortSignalLock", "PortSampleRate", "PeripheralSampleRate", "PortRedundancyEnabledState",
            "ActiveRedundantPort",
        };

        /// <summary>
        /// Device management names for each MADI and Blacklight port. Both lists have ten entries,
        /// and the last four control names map to function names with "Port" or "ClearRack" added,
        /// for example DacGain1 to PortDacGain1.
        /// </summary>
        private static readonly string[] s_deviceManagementControlNames =
        {
            "SupportedDeviceClassifications", "DevicesSettings", "ChangeDeviceSettings", "ConflictingDevicesSettings",
            "ResolveDeviceConflict", "SetDevice", "DacGain1", "DacGain2", "ClearAttentionLeds1", "ClearAttentionLeds2",
        };

        private static readonly string[] s_deviceManagementFunctionNames =
        {
            "SupportedDeviceClassifications", "DevicesSettings", "ChangeDeviceSettings", "ConflictingDevicesSettings",
            "ResolveDeviceConflict", "SetDevice", "PortDacGain1", "PortDacGain2", "ClearRackAttentionLeds1",
            "ClearRackAttentionLeds2",
        };
        
        /// <summary>
        /// A new identifier is built on every access: console-wide, with regular 1 and index 0. The
        /// function root below uses the same shape.
        /// </summary>
        public static ControlGroupId RootControlGroupId => new ControlGroupId(
            "IOSetupControls", AssignerRegularity.PerConsole, 1, 0
        );

        public static FunctionGroupId RootFunctionGroupId => new FunctionGroupId(
            "IOSetupFunctions", AssignerRegularity.PerConsole, 1, 0
        );

        /// <summary>
        /// Creates the console-wide control root, then enumerates every per-kind iterator and adds
        /// each yielded subtree as a child of that root.
        /// </summary>
        protected override void BuildControlGroups()
        {
            var rootGroup = new ControlGroup(RootControlGroupId);

            // The five iterators are joined by Enumerables.Flatten. No subtree is built until the
            // foreach below pulls it, so any exception in a builder surfaces during that loop.
            var allGroups = Enumerables.Flatten(
                BuildPerInternalIOControlGroups(),
                BuildPerEffectsLoopControlGroups(),
                BuildPerDanteCardControlGroups(),
                BuildPerMadiCardControlGroups(),
                BuildPerBlacklightCardControlGroups()
            );

            foreach (var group in allGroups)
            {
                rootGroup.AddControlGroup(group);
            }
        }

        /// <summary>
        /// Function-side twin of BuildControlGroups, with the same five kinds. The MADI and
        /// Blacklight function iterators also build the per-port DAC gain parameter groups while
        /// they are being enumerated.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            var rootGroup = new FunctionGroup(RootFunctionGroupId);

            var allGroups = Enumerables.Flatten(
                BuildPerInternalIOFunctionGroups(),
                BuildPerEffectsLoopFunctionGroups(),
                BuildPerDanteCardFunctionGroups(),
                BuildPerMadiCardFunctionGroups(),
                BuildPerBlacklightCardFunctionGroups()
            );

            foreach (var group in allGroups)
            {
                rootGroup.AddFunctionGroup(group);
            }
        }

        /// <summary>
        /// The base selection functions are built first, then one radio-group set per card kind.
        /// The port counts have to equal 2 × the port pairs per card, which is 4 for MADI and 8 for
        /// Blacklight.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            base.BuildSelectionFunctions();

            // For MADI with 4 ports and 2 DAC gains this yields 8 selection entries.
            BuildDacGainSelectionFunctions(AssignerRegularity.PerMadiCard, 4);
            BuildDacGainSelectionFunctions(AssignerRegularity.PerBlacklightCard, 8);
        }

        /// <summary>
        /// Creates one RadioGroupSelectionFunctions at console scope. It ties the "CardFunctions"
        /// groups of the given card kind and the CardParams swap point to the list of port DAC gain
        /// entries from GetDacGainSelectionFunctionDetails.
        /// </summary>
        private static void BuildDacGainSelectionFunctions(AssignerRegularity regularity, int numBulkIOPorts)
        {
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerConsole, 0, 0, "CardFunctions", CardParamsSwapPointName,
                GetFunctionGroupSpecifiers(regularity).ToArray(),
                GetDacGainSelectionFunctionDetails(regularity, numBulkIOPorts)
            );
        }

        /// <summary>
        /// Enumerates ports from 1 to numPorts and, within each, DAC gains from 1 to 2, so entries
        /// run port 1 gain 1, port 1 gain 2, port 2 gain 1, and so on. Each entry pairs a selection
        /// function name, the single tag "OpGn" and the target group name; for port 3, gain 2 on
        /// MADI these are "Select PerMadiCard.3 DacGain2" and "ParamsFunctions3.Dac2".
        /// </summary>
        private static RadioGroupSelectionFunctions.FunctionDetails[] GetDacGainSelectionFunctionDetails(AssignerRegularity regularity, int numPorts)
        {
            return Enumerable
                .Range(1, numPorts)
                .SelectMany(
                    portNumber => Enumerable
                        .Range(1, NumGlobalDacGainsPerBulkIOPort)
                        .Select(
                            dacGainNumber => new RadioGroupSelectionFunctions.FunctionDetails(
                                GetDacGainSelectionFunctionName(regularity, portNumber, dacGainNumber), new[] { "OpGn" },
                                GetPortDacGainParamsFunctionGroupName(portNumber, dacGainNumber)
                            )
                        )
                )
                .ToArray();
        }

        /// <summary>
        /// Interpolating the enum writes its member name. The same text is produced in
        /// AddPortDacGainSelectionFunctionsToGroup, and the two must stay in step for selection to
        /// find its functions.
        /// </summary>
        private static string GetDacGainSelectionFunctionName(AssignerRegularity regularity, int portNumber, int dacGainNumber)
        {
            return $"Select {regularity}.{portNumber} DacGain{dacGainNumber}";
        }

        /// <summary>
        /// Yields one InternalIOControls group for each internal I/O regular. Each group holds the
        /// five shared controls, one SelectDacGain, a CardParams display subgroup, input and output
        /// route-name subgroups, and a 16-entry AdcGainControls subgroup.
        /// </summary>
        private static IEnumerable<ControlGroup> BuildPerInternalIOControlGroups()
        {
            foreach (var srcRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerInternalIO))
            {
                var group = new ControlGroup("InternalIOControls", AssignerRegularity.PerInternalIO, srcRegular, 0);

                AddControlsToGroup(group, s_perInternalIOControlNames);
                
                // Internal units get one unnumbered SelectDacGain control, unlike bulk ports,
                // which get SelectDacGain1 and SelectDacGain2.
                group.AddControl("SelectDacGain");

                // The route-name and AdcGain subgroups reuse this group's regular, so unit N's
                // subgroups are all tagged with regular N.
                AddParamsDisplayControlsToGroup(group);
                AddInternalRouteNamesControlsToGroup(group, "Input", NumInputsPerInternalIO);
                AddInternalRouteNamesControlsToGroup(group, "Output", NumOutputsPerInternalIO);
                // The AdcGain subgroup identifier is built here with the current regular and index
                // 0, rather than inside the helper.
                AddInternalAdcGainControlsToGroup(group, new ControlGroupId("AdcGainControls", AssignerRegularity.PerInternalIO, srcRegular, 0));

                yield return group;
            }
        }
        
        /// <summary>
        /// Function-side twin of the internal I/O controls. The CardParams subgroup here holds the
        /// network "DacGain" function, not a display control.
        /// </summary>
        private static IEnumerable<FunctionGroup> BuildPerInternalIOFunctionGroups()
        {
            foreach (var srcRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerInternalIO))
            {
                var group = new FunctionGroup("InternalIOFunctions", AssignerRegularity.PerInternalIO, srcRegular, 0);

                AddFunctionsToGroup(group, s_perInternalIOFunctionNames);

                // Adds the shared no-function entry next to the five named functions. The control
                // side has "SelectDacGain" at this point instead.
                group.AddFunction(GroupBuilder.NoFunctionId);

                // Unlike the MADI and Blacklight cards, this CardParams group is added without a
                // swap point name.
                var cardParamsGroup = new FunctionGroup(CardParamsGroupName, AssignerRegularity.PerInternalIO, srcRegular, 0);
                group.AddFunctionGroup(cardParamsGroup);
                GroupBuilderNetworkLocationHelpers.AddFunction(cardParamsGroup, "DacGain");

                AddInternalRouteNamesFunctionsToGroup(group, "Input", NumInputsPerInternalIO);
                AddInternalRouteNamesFunctionsToGroup(group, "Output", NumOutputsPerInternalIO);
                AddInternalAdcGainFunctionsToGroup(group, new FunctionGroupId("AdcGainFunctions", AssignerRegularity.PerInternalIO, srcRegular, 0));

                yield return group;
            }
        }

        /// <summary>
        /// Adds a CardParams subgroup holding a single "ParamDisplay" control. It copies the
        /// parent's regularity and regular and uses index 0, so it works for every card or unit
        /// kind it is called with.
        /// </summary>
        private static void AddParamsDisplayControlsToGroup(ControlGroup controlGroup)
        {
            var group = new ControlGroup(CardParamsGroupName, controlGroup.Id.Regularity, controlGroup.Id.Regular, 0);
            controlGroup.AddControlGroup(group);
            group.AddControl("ParamDisplay");
        }

        /// <summary>
        /// Creates the given subgroup and adds 16 AdcGain controls. All share the stem and differ
        /// only in the index argument, from 1 to 16.
        /// </summary>
        private static void AddInternalAdcGainControlsToGroup(ControlGroup controlGroup, ControlGroupId subGroupId)
        {
            var group = new ControlGroup(subGroupId);
            controlGroup.AddControlGroup(group);

            foreach (var index in Enumerable.Range(1, NumAnalogueInputSlotsPerInternalIO))
            {
                // The two null arguments are passed positionally before the index, and their
                // meaning is set by ControlGroup.AddControl.
                group.AddControl(AdcGainControlNameStem, null, null, index);
            }
        }
        
        /// <summary>
        /// Function side of the internal AdcGain set. Here the number is part of the name
        /// ("AdcGain1" to "AdcGain16") and no index is passed, unlike the controls.
        /// </summary>
        private static void AddInternalAdcGainFunctionsToGroup(FunctionGroup functionGroup, FunctionGroupId subGroupId)
        {
            var subGroup = new FunctionGroup(subGroupId);
            functionGroup.AddFunctionGroup(subGroup);

            foreach (var index in Enumerable.Range(1, NumAnalogueInputSlotsPerInternalIO))
            {
                // Uses the control stem constant; its text equals AdcGainFunctionNameStem, so the
                // names come out the same.
                GroupBuilderNetworkLocationHelpers.AddFunction(subGroup, $"{AdcGainControlNameStem}{index}");
            }
        }

        /// <summary>
        /// With prefix "Input" and count 24 this creates an "InputRouteNamesControls" subgroup
        /// holding 24 "Input Route Names" controls indexed from 1 to 24. The subgroup is always
        /// tagged PerInternalIO, whatever the parent's regularity.
        /// </summary>
        private static void AddInternalRouteNamesControlsToGroup(ControlGroup controlGroup, string controlNamePrefix, int count)
        {
            var groupName = $"{controlNamePrefix}RouteNamesControls";
            var group = new ControlGroup(groupName, AssignerRegularity.PerInternalIO, controlGroup.Id.Regular, 0);
            controlGroup.AddControlGroup(group);

            // The space-separated stem matches the text of InputRoutedDomainsNameStem and
            // OutputRoutedDomainsNameStem, but here the number goes in the index argument, not in
            // the name.
            var stem = $"{controlNamePrefix} Route Names";
            foreach (var n in Enumerable.Range(1, count))
            {
                group.AddControl(stem, null, null, n);
            }
        }

        /// <summary>
        /// Mirrors the route-name controls. It adds a "{prefix}RouteNamesFunctions" subgroup with
        /// count network functions, each sharing the stem and numbered by the index argument.
        /// </summary>
        private static void AddInternalRouteNamesFunctionsToGroup(FunctionGroup functionGroup, string functionNamePrefix, int count)
        {
            var groupName = $"{functionNamePrefix}RouteNamesFunctions";
            var group = new FunctionGroup(groupName, AssignerRegularity.PerInternalIO, functionGroup.Id.Regular, 0);
            functionGroup.AddFunctionGroup(group);

            var stem = $"{functionNamePrefix} Route Names";
            foreach (var n in Enumerable.Range(1, count))
            {
                // The named index argument skips any optional parameters that come before it in
                // the helper.
                GroupBuilderNetworkLocationHelpers.AddFunction(group, stem, index: n);
            }
        }

        /// <summary>
        /// Yields one EffectsLoopControls group per effects loop. Its PortConfig child gets the
        /// five port settings, 128 I/O name controls and 128 routed-domain controls, and a
        /// CardParams display group is added to the root.
        /// </summary>
        private static IEnumerable<ControlGroup> BuildPerEffectsLoopControlGroups()
        {
            foreach (var srcRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerEffectsLoop))
            {
                var rootGroup = new ControlGroup("EffectsLoopControls", AssignerRegularity.PerEffectsLoop, srcRegular, 0);

                var portControlGroup = new ControlGroup("PortConfig", AssignerRegularity.PerEffectsLoop, srcRegular, 0);
                rootGroup.AddControlGroup(portControlGroup);
                AddBulkIOPortSettingsControlsToGroup(portControlGroup);
                AddBulkIOPortIONamesControlsToGroup(portControlGroup);
                AddBulkIOPortRoutedDomainsControlsToGroup(portControlGroup);
                // The display group hangs off the root, not off PortConfig, so it sits beside the
                // port settings.
                AddParamsDisplayControlsToGroup(rootGroup);

                yield return rootGroup;
            }
        }

        /// <summary>
        /// The effects loop function root is named "CardFunctions", unlike its control root
        /// "EffectsLoopControls". Its CardParams group holds only the no-function entry.
        /// </summary>
        private static IEnumerable<FunctionGroup> BuildPerEffectsLoopFunctionGroups()
        {
            foreach (var srcRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerEffectsLoop))
            {
                var rootGroup = new FunctionGroup("CardFunctions", AssignerRegularity.PerEffectsLoop, srcRegular, 0);

                // The function-side PortConfig group takes index 1 while its control-side
                // counterpart uses 0.
                var portFunctionGroup = new FunctionGroup("PortConfig", AssignerRegularity.PerEffectsLoop, srcRegular, 1);
                rootGroup.AddFunctionGroup(portFunctionGroup);
                AddBulkIOPortSettingsFunctionsToGroup(portFunctionGroup);
                AddBulkIOPortIONamesFunctionsToGroup(portFunctionGroup);
                AddBulkIOPortRoutedDomainsFunctionsToGroup(portFunctionGroup);

                // No swap point name is given here, unlike the MADI and Blacklight CardParams
                // groups.
                var cardFunctionGroup = new FunctionGroup(CardParamsGroupName, AssignerRegularity.PerEffectsLoop, srcRegular, 0);
                rootGroup.AddFunctionGroup(cardFunctionGroup);
                cardFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);

                yield return rootGroup;
            }
        }

        /// <summary>
        /// Yields one DanteCardControls group per Dante card, tagged PerNetworkIOCard. It holds
        /// five card-level controls, a PortConfig child built from the bulk port builders, and a
        /// CardParams display group.
        /// </summary>
        private static IEnumerable<ControlGroup> BuildPerDanteCardControlGroups()
        {
            // Card numbers run from 1 to NumDanteCards. With the value 1 this yields exactly one
            // subtree.
            foreach (var srcRegular in Enumerable.Range(1, NumDanteCards))
            {
                var rootControlGroup = new ControlGroup("DanteCardControls", AssignerRegularity.PerNetworkIOCard, srcRegular, 0);

                rootControlGroup
                    .AddControl("CardIsFitted")
                    .AddControl("SrcIn")
                    .AddControl("NetworkDeviceName")
                    .AddControl("VirtualTieLinesCount")
                    .AddControl("VirtualTieLineMinAndMax")
                  ;

                var portControlGroup = new ControlGroup("PortConfig", AssignerRegularity.PerNetworkIOCard, srcRegular, 0);
                rootControlGroup.AddControlGroup(portControlGroup);
                AddBulkIOPortSettingsControlsToGroup(portControlGroup);
                AddBulkIOPortIONamesControlsToGroup(portControlGroup);
                AddBulkIOPortRoutedDomainsControlsToGroup(portControlGroup);

                AddParamsDisplayControlsToGroup(rootControlGroup);

                yield return rootControlGroup;
            }
        }

        private static IEnumerable<FunctionGroup> BuildPerDanteCardFunctionGroups()
        {
            foreach (var srcRegular in Enumerable.Range(1, NumDanteCards))
            {
                var rootFunctionGroup = new FunctionGroup("CardFunctions", AssignerRegularity.PerNetworkIOCard, srcRegular, 0);

                // The nested calls are used because each AddFunction call is passed the group
                // returned by the call inside it, so functions are added from the innermost call
                // outward, starting with "CardIsFitted".
                GroupBuilderNetworkLocationHelpers.AddFunction(
                    GroupBuilderNetworkLocationHelpers.AddFunction(
                        GroupBuilderNetworkLocationHelpers.AddFunction(
                            GroupBuilderNetworkLocationHelpers.AddFunction(
                                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "CardIsFitted"),
                                "SrcIn"),
                            "NetworkDeviceName"),
                        "VirtualTieLinesCount"),
                    "VirtualTieLinesCount");

                // As with effects loops, the function-side PortConfig takes index 1, while the
                // control side uses 0.
                var portFunctionGroup = new FunctionGroup("PortConfig", AssignerRegularity.PerNetworkIOCard, srcRegular, 1);
                rootFunctionGroup.AddFunctionGroup(portFunctionGroup);
                AddBulkIOPortSettingsFunctionsToGroup(portFunctionGroup);
                AddBulkIOPortIONamesFunctionsToGroup(portFunctionGroup);
                AddBulkIOPortRoutedDomainsFunctionsToGroup(portFunctionGroup);

                var cardFunctionGroup = new FunctionGroup(CardParamsGroupName, AssignerRegularity.PerNetworkIOCard, srcRegular, 0);
                rootFunctionGroup.AddFunctionGroup(cardFunctionGroup);
                cardFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);

                yield return rootFunctionGroup;
            }
        }
        
        /// <summary>
        /// For each MADI card this builds a CardControls root with CardName, 2 redundant pair
        /// groups (index = pair number) and 4 port groups (index = port number). Each port holds
        /// settings, ten device management controls, 64 AdcGain, 128 I/O name and 128 routed-domain
        /// controls, and two SelectDacGain controls.
        /// </summary>
        private static IEnumerable<ControlGroup> BuildPerMadiCardControlGroups()
        {
            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMadiCard))
            {
                var rootControlGroup = new ControlGroup("CardControls", AssignerRegularity.PerMadiCard, cardNumber, 0);
                rootControlGroup.AddControl("CardName");

                // Pairs and ports are both children of the card root and are not linked by
                // nesting; the only link between them is the arithmetic 2 × pairs = ports.
                foreach (var pairNumber in Enumerable.Range(1, NumPortPairsPerMadiCard))
                {
                    var pairControlGroup = new ControlGroup("RedundantPortPairConfig", AssignerRegularity.PerMadiCard,
                        cardNumber, pairNumber);
                    rootControlGroup.AddControlGroup(pairControlGroup);

                    pairControlGroup.AddControl("CardRedundantPairStatus");
                }

                // Ports are numbered from 1 to 4, and that number becomes each port group's index.
                foreach (var portNumber in Enumerable.Range(1, 2 * NumPortPairsPerMadiCard))
                {
                    var portControlGroup = new ControlGroup("PortControls", AssignerRegularity.PerMadiCard,
                        cardNumber, portNumber);
                    rootControlGroup.AddControlGroup(portControlGroup);

                    AddBulkIOPortSettingsControlsToGroup(portControlGroup);
                    AddBulkIODeviceManagementControlsToGroup(portControlGroup);
                    AddBulkIOPortAdcGainControlsToGroup(portControlGroup);
                    AddBulkIOPortIONamesControlsToGroup(portControlGroup);
                    AddBulkIOPortRoutedDomainsControlsToGroup(portControlGroup);

                    // Gives SelectDacGain1 and SelectDacGain2, one for each DAC gain handled by
                    // the selection functions.
                    foreach (var dacGainNumber in Enumerable.Range(1, NumGlobalDacGainsPerBulkIOPort))
                    {
                        portControlGroup.AddControl($"SelectDacGain{dacGainNumber}");
                    }
                }

                AddParamsDisplayControlsToGroup(rootControlGroup);

                yield return rootControlGroup;
            }
        }

        /// <summary>
        /// Function-side twin of the MADI controls. Each port group also receives console-scoped
        /// DAC gain selection functions, and its DAC gain parameter groups are built alongside it.
        /// </summary>
        private static IEnumerable<FunctionGroup> BuildPerMadiCardFunctionGroups()
        {
            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMadiCard))
            {
                var rootFunctionGroup = new FunctionGroup("CardFunctions", AssignerRegularity.PerMadiCard, cardNumber, 0);

                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "CardName");

                foreach (var pairNumber in Enumerable.Range(1, NumPortPairsPerMadiCard))
                {
                    var pairFunctionGroup = new FunctionGroup("RedundantPortPairConfig", AssignerRegularity.PerMadiCard, cardNumber, pairNumber);
                    rootFunctionGroup.AddFunctionGroup(pairFunctionGroup);
                    GroupBuilderNetworkLocationHelpers.AddFunction(pairFunctionGroup, "CardRedundantPairStatus");
                }

                // Each port loop step also runs BuildSwappablePortDacGainFunctionGroups, so with 4
                // ports and 2 gains it creates 8 parameter groups per card during enumeration.
                foreach (var portNumber in Enumerable.Range(1, 2 * NumPortPairsPerMadiCard))
                {
                    var portFunctionGroup = new FunctionGroup("PortFunctions", AssignerRegularity.PerMadiCard, cardNumber, portNumber);
                    rootFunctionGroup.AddFunctionGroup(portFunctionGroup);
                    AddBulkIOPortSettingsFunctionsToGroup(portFunctionGroup);
                    AddBulkIODeviceManagementFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortAdcGainFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortIONamesFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortRoutedDomainsFunctionsToGroup(portFunctionGroup);
                    // Adds one selection function per DAC gain, formed by the same name function
                    // used in BuildSelectionFunctions.
                    AddPortDacGainSelectionFunctionsToGroup(portFunctionGroup);

                    // Card number and port number are passed separately; the resulting group names
                    // carry only the port and gain, for example "ParamsFunctions2.Dac1".
                    BuildSwappablePortDacGainFunctionGroups(AssignerRegularity.PerMadiCard, cardNumber, portNumber);
                }

                // The CardParams group is attached at the named swap point and starts with only
                // the no-function entry. This gives the radio-group selection functions a place to
                // switch the contents of parameter groups.
                var cardParamsFunctionGroup = new FunctionGroup(CardParamsGroupName, AssignerRegularity.PerMadiCard, cardNumber, 0);
                rootFunctionGroup.AddFunctionGroup(cardParamsFunctionGroup, CardParamsSwapPointName);
                cardParamsFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);

                yield return rootFunctionGroup;
            }
        }
        
        /// <summary>
        /// Blacklight control subtree built like the MADI one, but with 13 extra card-level status
        /// and mode controls, 4 redundant pairs and 8 ports. Each port also carries a second,
        /// "Secondary"-prefixed copy of the settings controls.
        /// </summary>
        private static IEnumerable<ControlGroup> BuildPerBlacklightCardControlGroups()
        {
            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                var rootControlGroup = new ControlGroup("CardControls", AssignerRegularity.PerBlacklightCard, cardNumber, 0);
                rootControlGroup.AddControl("CardName");
                
                rootControlGroup.AddControl("BlacklightDeviceType");
                rootControlGroup.AddControl("PhysicalPortMode");
                rootControlGroup.AddControl("RequestedBlacklightPortMode");
                rootControlGroup.AddControl("ConfiguredBlacklightPortMode");
                rootControlGroup.AddControl("BlacklightPortPeripheralSampleRate");
                rootControlGroup.AddControl("BlacklightIIBridgeDeviceName");
                rootControlGroup.AddControl("BlacklightBridgeDeviceIpAddress");
                rootControlGroup.AddControl("BlacklightBridgeDevicePsuStatus");
                rootControlGroup.AddControl("ModeIsInConflict");
                rootControlGroup.AddControl("InputVirtualTieLinesCount");
                rootControlGroup.AddControl("InputVirtualTieLineMinAndMax");
                rootControlGroup.AddControl("OutputVirtualTieLinesCount");
                rootControlGroup.AddControl("OutputVirtualTieLineMinAndMax");

                foreach (var pairNumber in Enumerable.Range(1, NumPortPairsPerBlacklightCard))
                {
                    var pairControlGroup = new ControlGroup("RedundantPortPairConfig", AssignerRegularity.PerBlacklightCard,
                        cardNumber, pairNumber);
                    rootControlGroup.AddControlGroup(pairControlGroup);

                    pairControlGroup.AddControl("CardRedundantPairStatus");
                }

                // 2 × 4 gives ports 1 to 8, each used as a port group index.
                foreach (var portNumber in Enumerable.Range(1, 2 * NumPortPairsPerBlacklightCard))
                {
                    var portControlGroup = new ControlGroup("PortControls", AssignerRegularity.PerBlacklightCard,
                        cardNumber, portNumber);
                    rootControlGroup.AddControlGroup(portControlGroup);

                    AddBulkIOPortSettingsControlsToGroup(portControlGroup);
                    // The prefix is added to each name, giving SecondaryLock, SecondarySampleRate
                    // and so on, on top of the unprefixed five above.
                    AddBulkIOPortSettingsControlsToGroup(portControlGroup, @namePrefix: "Secondary");
                    AddBulkIODeviceManagementControlsToGroup(portControlGroup);
                    AddBulkIOPortAdcGainControlsToGroup(portControlGroup);
                    AddBulkIOPortIONamesControlsToGroup(portControlGroup);
                    AddBulkIOPortRoutedDomainsControlsToGroup(portControlGroup);

                    foreach (var dacGainNumber in Enumerable.Range(1, NumGlobalDacGainsPerBulkIOPort))
                    {
                        portControlGroup.AddControl($"SelectDacGain{dacGainNumber}");
                    }
                }

                AddParamsDisplayControlsToGroup(rootControlGroup);

                yield return rootControlGroup;
            }
        }

        /// <summary>
        /// Blacklight function subtree. It builds card-level network functions, 4 pair groups and 8
        /// port groups with the same contents as MADI plus the secondary settings, and attaches
        /// CardParams at the swap point.
        /// </summary>
        private static IEnumerable<FunctionGroup> BuildPerBlacklightCardFunctionGroups()
        {
            foreach (var cardNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                var rootFunctionGroup = new FunctionGroup("CardFunctions", AssignerRegularity.PerBlacklightCard, cardNumber, 0);

                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "CardName");

                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "BlacklightDeviceType");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "PhysicalPortMode");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "RequestedBlacklightPortMode");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "ConfiguredBlacklightPortMode");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "BlacklightPortPeripheralSampleRate");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "BlacklightIIBridgeDeviceName");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "BlacklightBridgeDeviceIpAddress");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "BlacklightBridgeDevicePsuStatus");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "ModeIsInConflict");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "InputBlacklightBridgeVirtualTieLineCount");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "InputBlacklightBridgeVirtualTieLineCount");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "OutputBlacklightBridgeVirtualTieLineCount");
                GroupBuilderNetworkLocationHelpers.AddFunction(rootFunctionGroup, "OutputBlacklightBridgeVirtualTieLineCount");
                

                foreach (var pairNumber in Enumerable.Range(1, NumPortPairsPerBlacklightCard))
                {
                    var pairFunctionGroup = new FunctionGroup("RedundantPortPairConfig", AssignerRegularity.PerBlacklightCard, cardNumber, pairNumber);
                    rootFunctionGroup.AddFunctionGroup(pairFunctionGroup);
                    GroupBuilderNetworkLocationHelpers.AddFunction(pairFunctionGroup, "CardRedundantPairStatus");
                }

                // Each of the 8 ports also builds two DAC gain parameter groups, 16 per card in
                // total.
                foreach (var portNumber in Enumerable.Range(1, 2 * NumPortPairsPerBlacklightCard))
                {
                    var portFunctionGroup = new FunctionGroup("PortFunctions", AssignerRegularity.PerBlacklightCard, cardNumber, portNumber);
                    rootFunctionGroup.AddFunctionGroup(portFunctionGroup);
                    AddBulkIOPortSettingsFunctionsToGroup(portFunctionGroup);
                    // Gives "SecondaryMadiPortSignalLock", "SecondaryPortSampleRate" and so on.
                    AddBulkIOPortSettingsFunctionsToGroup(portFunctionGroup, namePrefix: "Secondary");
                    AddBulkIODeviceManagementFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortAdcGainFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortIONamesFunctionsToGroup(portFunctionGroup);
                    AddBulkIOPortRoutedDomainsFunctionsToGroup(portFunctionGroup);
                    AddPortDacGainSelectionFunctionsToGroup(portFunctionGroup);

                    BuildSwappablePortDacGainFunctionGroups(AssignerRegularity.PerBlacklightCard, cardNumber, portNumber);
                }

                var cardParamsFunctionGroup = new FunctionGroup(CardParamsGroupName, AssignerRegularity.PerBlacklightCard, cardNumber, 0);
                rootFunctionGroup.AddFunctionGroup(cardParamsFunctionGroup, CardParamsSwapPointName);
                cardParamsFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);

                yield return rootFunctionGroup;
            }
        }

        /// <summary>
        /// The default prefix of "" leaves the names as they stand; any other prefix is
        /// concatenated in front of every name.
        /// </summary>
        private static void AddBulkIOPortSettingsControlsToGroup(ControlGroup controlGroup, string namePrefix = "")
        {
            AddControlsToGroup(controlGroup, s_bulkIOPortSettingsControlNames.Select(name => namePrefix + name));
        }

        private static void AddBulkIOPortSettingsFunctionsToGroup(FunctionGroup functionGroup, string namePrefix = "")
        {
            AddFunctionsToGroup(functionGroup, s_bulkIOPortSettingsFunctionNames.Select(name => namePrefix + name));
        }

        /// <summary>
        /// Adds the ten device management controls in array order, the same set for every MADI and
        /// Blacklight port.
        /// </summary>
        private static void AddBulkIODeviceManagementControlsToGroup(ControlGroup controlGroup)
        {
            AddControlsToGroup(controlGroup, s_deviceManagementControlNames);
        }

        private static void AddBulkIODeviceManagementFunctionsToGroup(FunctionGroup functionGroup)
        {
            AddFunctionsToGroup(functionGroup, s_deviceManagementFunctionNames);
        }

        /// <summary>
        /// Bulk ports get 64 AdcGain controls named "AdcGain1" to "AdcGain64", with the number in
        /// the name. The internal I/O set instead uses 16 entries with an index argument.
        /// </summary>
        private static void AddBulkIOPortAdcGainControlsToGroup(ControlGroup controlGroup)
        {
            var names = Enumerable.Range(1, 64).Select(n => AdcGainControlNameStem + n);
            AddControlsToGroup(controlGroup, names);
        }

        private static void AddBulkIOPortAdcGainFunctionsToGroup(FunctionGroup functionGroup)
        {
            var names = Enumerable.Range(1, 64).Select(n => AdcGainFunctionNameStem + n);
            AddFunctionsToGroup(functionGroup, names);
        }

        /// <summary>
        /// Produces 128 names: "Input Name 1" to "Input Name 64", then "Output Name 1" to "Output
        /// Name 64". The trailing space in each stem separates the word from the number.
        /// </summary>
        private static void AddBulkIOPortIONamesControlsToGroup(ControlGroup portControlGroup)
        {
            var names = new[] { "Input Name ", "Output Name " }
                .SelectMany(nameStem => Enumerable.Range(1, 64).Select(n => nameStem + n));
            AddControlsToGroup(portControlGroup, names);
        }

        private static void AddBulkIOPortIONamesFunctionsToGroup(FunctionGroup portFunctionGroup)
        {
            var names = new[] { "Input Name ", "Output Name " }
                .SelectMany(nameStem => Enumerable.Range(1, 64).Select(n => nameStem + n));
            AddFunctionsToGroup(portFunctionGroup, names);
        }

        /// <summary>
        /// Same 64 + 64 layout as the I/O names, giving "Input Route Names 1" to "Output Route
        /// Names 64".
        /// </summary>
        private static void AddBulkIOPortRoutedDomainsControlsToGroup(ControlGroup portControlGroup)
        {
            var names = new[] { $"{InputRoutedDomainsNameStem} ", $"{OutputRoutedDomainsNameStem} " }
                .SelectMany(nameStem => Enumerable.Range(1, 64).Select(n => nameStem + n));
            AddControlsToGroup(portControlGroup, names);
        }

        private static void AddBulkIOPortRoutedDomainsFunctionsToGroup(FunctionGroup portFunctionGroup)
        {
            var names = new[] { $"{InputRoutedDomainsNameStem} ", $"{OutputRoutedDomainsNameStem} " }
                .SelectMany(nameStem => Enumerable.Range(1, 64).Select(n => nameStem + n));
            AddFunctionsToGroup(portFunctionGroup, names);
        }

        /// <summary>
        /// Reads the regularity and Id.Index from the port group and adds, for gains 1 and 2, a
        /// selection function registered at console scope (regular 0, index 0). Its name is built
        /// by GetDacGainSelectionFunctionName, so it has to produce the same text as the details
        /// list in BuildSelectionFunctions.
        /// </summary>
        private static void AddPortDacGainSelectionFunctionsToGroup(FunctionGroup portFunctionGroup)
        {
            var regularity = portFunctionGroup.Id.Regularity;
            var cardNumber = portFunctionGroup.Id.Index;
            foreach (var dacNumber in Enumerable.Range(1, NumGlobalDacGainsPerBulkIOPort))
            {
                var name = GetDacGainSelectionFunctionName(regularity, cardNumber, dacNumber);
                portFunctionGroup.AddFunction(name, AssignerRegularity.PerConsole, 0, 0);
            }
        }

        /// <summary>
        /// For each DAC gain this creates a function group named by
        /// GetPortDacGainParamsFunctionGroupName, tagged with the card kind, card number and index
        /// 0. It holds one "PortDacGain{n}" network function indexed by the port number; for
        /// example, port 3, gain 1 gives group "ParamsFunctions3.Dac1" with "PortDacGain1" at index
        /// 3.
        /// </summary>
        private static void BuildSwappablePortDacGainFunctionGroups(AssignerRegularity regularity, int cardNumber, int portNumber)
        {
            foreach (int dacGainIndex in Enumerable.Range(1, NumGlobalDacGainsPerBulkIOPort))
            {
                var subGroup = new FunctionGroup(GetPortDacGainParamsFunctionGroupName(portNumber, dacGainIndex), regularity, cardNumber, 0);

                GroupBuilderNetworkLocationHelpers.AddFunction(subGroup, $"PortDacGain{dacGainIndex}", index: portNumber);
            }
        }

        /// <summary>
        /// Port 2, gain 1 gives "ParamsFunctions2.Dac1". The selection function details use this
        /// same method, so both sides always agree on these group names.
        /// </summary>
        private static string GetPortDacGainParamsFunctionGroupName(int portNumber, int dacGainNumber)
        {
            return $"ParamsFunctions{portNumber}.Dac{dacGainNumber}";
        }
    }
}
