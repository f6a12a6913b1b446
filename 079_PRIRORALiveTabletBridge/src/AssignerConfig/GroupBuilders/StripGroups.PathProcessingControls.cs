/*
 * Builds, for one instance prefix, a tree of ControlGroup objects for the path-processing
 * controls. It has a root group holding a few plain controls and child groups for inserts, the
 * path fader, bypass buttons, EQ, dynamics, bus and master details, paging, panning, VCA and mute
 * groups, delay, all-pass and channel input. Every group id and control name is m_instancePrefix
 * joined to a literal, and ids come from GetControlGroupId, whose two-argument form takes an index
 * for repeated groups. Repeated parts come from loops over EQ bands, bus and master numbers from
 * the static tables, and fixed VCA and mute group counts.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// All the virtual network objects for networked parameter updates from the tablet.
    /// </summary>
    internal partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Fills the tree in a fixed order, reading only m_instancePrefix,
        /// m_pathProcessingRegularities, m_masterRgularities, the static bus tables and the VCA and
        /// mute group count constants; it takes no arguments and returns nothing. A control is
        /// identified only by its exact concatenated string, so changing any literal here changes
        /// the name it is added under.
        /// </summary>
        private void BuildPathProcessingControlGroup()
        {
            {
                // The root takes its id from the prefixed PathProcessingControlGroupName, and
                // every group constructed in this method ends up under it, either directly or
                // through a parent group.
                ControlGroup controlGroup = new ControlGroup(GetControlGroupId(m_instancePrefix + PathProcessingControlGroupName));

                // These six controls sit directly on the root rather than in a child group, and
                // the value AddControl returns is ignored for each of them.
                controlGroup.AddControl(m_instancePrefix + "TabletLock");
                controlGroup.AddControl(m_instancePrefix + "SelectedChannelType");
                controlGroup.AddControl(m_instancePrefix + "SelectedChannelDisplay");
                controlGroup.AddControl(m_instancePrefix + "ChannelName");
                controlGroup.AddControl(m_instancePrefix + "Format");
                controlGroup.AddControl(m_instancePrefix + "PathColour");

                {
                    // InsertA is attached to the root before it has contents; its only content is
                    // the InsertAPage child group. The selected-effect name uses a dot
                    // ("InsertA.SelectedFX") but the slot name does not ("InsertASlot"), and both
                    // strings are used exactly as written.
                    ControlGroup insertA = new ControlGroup(GetControlGroupId($"{m_instancePrefix}InsertA"));
                    controlGroup.AddControlGroup(insertA);

                    {
                        ControlGroup insertAPage = new ControlGroup(GetControlGroupId($"{m_instancePrefix}InsertAPage"));
                        insertA.AddControlGroup(insertAPage);

                        insertAPage.AddControl(m_instancePrefix + @"InsertA.SelectedFX");
                        insertAPage.AddControl(m_instancePrefix + @"InsertASlot");
                    }
                }

                {
                    // Mirrors the InsertA block with B in every name, so a change to one insert's
                    // structure has to be repeated here by hand.
                    ControlGroup insertB = new ControlGroup(GetControlGroupId($"{m_instancePrefix}InsertB"));
                    controlGroup.AddControlGroup(insertB);

                    {
                        ControlGroup insertBPage = new ControlGroup(GetControlGroupId($"{m_instancePrefix}InsertBPage"));
                        insertB.AddControlGroup(insertBPage);

                        insertBPage.AddControl(m_instancePrefix + @"InsertB.SelectedFX");
                        insertBPage.AddControl(m_instancePrefix + @"InsertBSlot");
                    }
                }

                {
                    // The variable is called mainProcessesGroup, but the group id and all ten
                    // control names use the PathFader stem, so the strings contain "PathFader",
                    // not "mainProcesses".
                    ControlGroup mainProcessesGroup = new ControlGroup(GetControlGroupId($"{m_instancePrefix}PathFader"));
                    controlGroup.AddControlGroup(mainProcessesGroup);

                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.PathName");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.Gain");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.PathColour");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.Meter");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.ChannelType");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.ChannelNo");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.Mute");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.Solo");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.In");
                    mainProcessesGroup.AddControl(m_instancePrefix + @"PathFader.Format");
                }

                {
                    // Each bypass block creates its own group holding a single press-button
                    // control, and the variable name bypassControl can be reused because each pair
                    // of braces gives a fresh scope. With a prefix "X", this block yields the
                    // group name "XBypassEQ" and the control "XBypassEQ.PressButton".
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassEQ"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassEQ.PressButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassFilter"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassFilter.PressButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassComp"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassComp.PressButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassGate"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassGate.PressButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassDelay"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassDelay.PressButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassAllPass"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"BypassAllPass.PressButton");
                }

                {
                    // The two insert bypass groups keep the Bypass<Name> group naming, but their
                    // controls are InsertAInButton and InsertBInButton rather than
                    // "<group>.PressButton" like the six blocks above.
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassInsertA"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"InsertAInButton");
                }

                {
                    ControlGroup bypassControl = new ControlGroup(GetControlGroupId($"{m_instancePrefix}BypassInsertB"));
                    controlGroup.AddControlGroup(bypassControl);

                    bypassControl.AddControl(m_instancePrefix + @"InsertBInButton");
                }

                {
                    // mainName is both the EQ group's id source and, with a trailing dot, the stem
                    // of every EQ control name; with prefix "X" the stem is "XSsFullEQ.".
                    string mainName = $"{m_instancePrefix}SsFullEQ";

                    string controlNamePrefix = mainName + ".";

                    // Unlike most groups in this method, this one is filled first and attached to
                    // the root only at the end of its block.
                    ControlGroup certainEQGroups = new ControlGroup(GetControlGroupId(mainName));

                    // Select maps the two literals to full names before the loop runs, so the loop
                    // adds "…SsFullEQ.EQIn" and then "…SsFullEQ.FiltersIn".
                    foreach (string certainEQGroup in new[] {"EQ", "Filters"}.Select((s) => controlNamePrefix + s))
                    {
                        certainEQGroups.AddControl(certainEQGroup + "In");
                    }

                    // Runs for bands 1 to 4. Each pass first adds a graph control whose band
                    // number is part of its name, such as "…SsFullEQ.Band2Graph". It then adds
                    // frequency, gain, Q and reset controls that share one name across all bands
                    // and carry the band number only as the fourth argument of AddControl.
                    for (int i = 1; i <= 4; i++)
                    {
                        ControlGroup graphAnd4Values =
                            certainEQGroups.AddControl(controlNamePrefix + "Band" + i + "Graph");
                        // Each call is made on the group returned by the previous call rather than
                        // on certainEQGroups, and reassigning graphAnd4Values carries that chain
                        // forward; the two null arguments are the same in every call.
                        graphAnd4Values = graphAnd4Values.AddControl(controlNamePrefix + "BandFrequency", null, null, i);
                        graphAnd4Values = graphAnd4Values.AddControl(controlNamePrefix + "BandGain", null, null, i);
                        graphAnd4Values = graphAnd4Values.AddControl(controlNamePrefix + "BandQ", null, null, i);
                        graphAnd4Values.AddControl(controlNamePrefix + "BandReset", null, null, i);
                    }
                    
                    // Builds the high-pass and low-pass entries from one pattern: for "HPF" the
                    // chain adds "…SsFullEQ.HPFGraph", "…SsFullEQ.HPFFrequency",
                    // "…SsFullEQ.HPFReset" and a label control, each called on the group the
                    // previous call returned.
                    foreach (string optOut in new[] {"HPF", "LPF"}.Select((s) => controlNamePrefix + s ))
                    {
                        certainEQGroups.AddControl(optOut + "Graph")
                            .AddControl(optOut + "Frequency")
                            .AddControl(optOut + "Reset")
                            .AddControl(controlNamePrefix + "Labels." + optOut.Replace(controlNamePrefix, "") + "Frequency");
                    }

                    // Creates four separate label groups, one per band, each added to the EQ
                    // group. The band number is concatenated into the id name ("…SsFullEQLabels1"
                    // to "…SsFullEQLabels4") rather than passed as a second GetControlGroupId
                    // argument, as the bus, VCA and mute loops do.
                    for (int i = 1; i <= 4; i++)
                    {
                        ControlGroup labels = new ControlGroup(GetControlGroupId(m_instancePrefix + "SsFullEQLabels"+i));
                            // The frequency, gain and Q label controls each reuse one name across
                            // the four groups and carry the band number as the fourth AddControl
                            // argument.
                            labels.AddControl(controlNamePrefix + "Labels.Frequency", null, null, i)
                                .AddControl(controlNamePrefix + "Labels.Gain", null, null, i)
                                .AddControl(controlNamePrefix + "Labels.Q", null, null, i);
                            certainEQGroups.AddControlGroup(labels);
                    }

                    {
                        // The picker reuses the name labels in a fresh scope. Its id is built from
                        // the prefix rather than from mainName, so it reads
                        // "…SsFullEqFilterTypePicker", with a lower-case "q" unlike the "SsFullEQ"
                        // stem.
                        ControlGroup labels = new ControlGroup(GetControlGroupId(m_instancePrefix + "SsFullEqFilterTypePicker"));
                        // Adds one filter-type label per band, distinguished only by the index 1
                        // to 4.
                        for (int i = 1; i <= 4; i++)
                        {
                            labels.AddControl(controlNamePrefix + "FilterType.Label", null, null, i);
                        }
                        // Eighteen option controls follow in one chain: three names per band, then
                        // three slope names each for the high-pass and low-pass filters. Bands 1
                        // and 4 get Shelv, Const and Legacy names, while bands 2 and 3 get Const,
                        // Legacy and Notch names.
                        labels.AddControl(controlNamePrefix + "B1Shelv")
                            .AddControl(controlNamePrefix + "B1Const")
                            .AddControl(controlNamePrefix + "B1Legacy")
                            .AddControl(controlNamePrefix + "B2Const")
                            .AddControl(controlNamePrefix + "B2Legacy")
                            .AddControl(controlNamePrefix + "B2Notch")
                            .AddControl(controlNamePrefix + "B3Const")
                            .AddControl(controlNamePrefix + "B3Legacy")
                            .AddControl(controlNamePrefix + "B3Notch")
                            .AddControl(controlNamePrefix + "B4Shelv")
                            .AddControl(controlNamePrefix + "B4Const")
                            .AddControl(controlNamePrefix + "B4Legacy")

                            .AddControl(controlNamePrefix + "Hpf24dB")
                            .AddControl(controlNamePrefix + "Hpf18dB")
                            .AddControl(controlNamePrefix + "Hpf12dB")
                            .AddControl(controlNamePrefix + "Lpf24dB")
                            .AddControl(controlNamePrefix + "Lpf18dB")
                            .AddControl(controlNamePrefix + "Lpf12dB");
                        // The picker is the last child group added to the EQ group, after the four
                        // Labels groups.
                        certainEQGroups.AddControlGroup(labels);
                    }
                    // Only now does the filled EQ group join the root, so in call order it comes
                    // after the insert bypass groups.
                    controlGroup.AddControlGroup(certainEQGroups);
                }

                {
                    // The dynamics group is flat: every compressor, gate and related control,
                    // including the Bar-prefixed names, goes straight into it with no sub-groups.
                    ControlGroup compGroup = new ControlGroup(GetControlGroupId(m_instancePrefix + "CompGate"));
                    controlGroup.AddControlGroup(compGroup);

                    compGroup.AddControl(m_instancePrefix + "CompReset");
                    compGroup.AddControl(m_instancePrefix + "GateReset");
                    compGroup.AddControl(m_instancePrefix + "DynAutoGain");
                    compGroup.AddControl(m_instancePrefix + "CompressorMeter");
                    compGroup.AddControl(m_instancePrefix + "GateMeter");
                    compGroup.AddControl(m_instancePrefix + "GateMeterIn");
                    compGroup.AddControl(m_instancePrefix + "DynCompKeyListen");
                    compGroup.AddControl(m_instancePrefix + "DynGateKeyListen");
                    compGroup.AddControl(m_instancePrefix + "CompFilters");
                    compGroup.AddControl(m_instancePrefix + "GateFilters");
                    compGroup.AddControl(m_instancePrefix + "CompAttack");
                    compGroup.AddControl(m_instancePrefix + "CompRelease");
                    compGroup.AddControl(m_instancePrefix + "CompHold");
                    compGroup.AddControl(m_instancePrefix + "GateAttack");
                    compGroup.AddControl(m_instancePrefix + "GateRelease");
                    compGroup.AddControl(m_instancePrefix + "GateHold");
                    compGroup.AddControl(m_instancePrefix + "CompThreshold");
                    compGroup.AddControl(m_instancePrefix + "CompKnee");
                    compGroup.AddControl(m_instancePrefix + "CompRatio");
                    compGroup.AddControl(m_instancePrefix + "GateThreshold");
                    compGroup.AddControl(m_instancePrefix + "GateKnee");
                    compGroup.AddControl(m_instancePrefix + "GateRange");
                    compGroup.AddControl(m_instancePrefix + "CompKeySolo");
                    compGroup.AddControl(m_instancePrefix + "CompTubeIn");
                    compGroup.AddControl(m_instancePrefix + "GateKeySolo");
                    compGroup.AddControl(m_instancePrefix + "GateExpander");

                    // From here most names come in Bar and plain pairs, some interleaved
                    // (BarCompHPF then CompHPF). GateSlope and DuckMode have no Bar counterpart,
                    // and neither do the reset, meter, key and mode controls above.
                    compGroup.AddControl(m_instancePrefix + "BarCompAttack");
                    compGroup.AddControl(m_instancePrefix + "BarCompRelease");
                    compGroup.AddControl(m_instancePrefix + "BarCompHold");
                    compGroup.AddControl(m_instancePrefix + "BarGateAttack");
                    compGroup.AddControl(m_instancePrefix + "BarGateRelease");
                    compGroup.AddControl(m_instancePrefix + "BarGateHold");
                    compGroup.AddControl(m_instancePrefix + "BarCompThreshold");
                    compGroup.AddControl(m_instancePrefix + "BarCompKnee");
                    compGroup.AddControl(m_instancePrefix + "BarCompRatio");
                    compGroup.AddControl(m_instancePrefix + "BarGateThreshold");
                    compGroup.AddControl(m_instancePrefix + "BarGateKnee");
                    compGroup.AddControl(m_instancePrefix + "BarGateRange");
                    compGroup.AddControl(m_instancePrefix + "GateSlope");
                    compGroup.AddControl(m_instancePrefix + "BarCompHPF");
                    compGroup.AddControl(m_instancePrefix + "CompHPF");
                    compGroup.AddControl(m_instancePrefix + "BarCompLPF");
                    compGroup.AddControl(m_instancePrefix + "CompLPF");
                    compGroup.AddControl(m_instancePrefix + "BarGateHPF");
                    compGroup.AddControl(m_instancePrefix + "GateHPF");
                    compGroup.AddControl(m_instancePrefix + "BarGateLPF");
                    compGroup.AddControl(m_instancePrefix + "GateLPF");
                    compGroup.AddControl(m_instancePrefix + "CompGain");
                    compGroup.AddControl(m_instancePrefix + "BarCompGain");
                    compGroup.AddControl(m_instancePrefix + "CompMix");
                    compGroup.AddControl(m_instancePrefix + "BarCompMix");
                    compGroup.AddControl(m_instancePrefix + "DuckMode");
                }

                {
                    // One pass per entry of m_pathProcessingRegularities. Each pass adds two
                    // groups to the root: a details container with one child group per bus number,
                    // and a selects group of fixed controls. The bus-type name comes from the
                    // s_busTypeNames lookup for the regularity.
                    foreach (AssignerRegularity pathProcessingRegularity in m_pathProcessingRegularities)
                    {
                        // assignerRegularityName already begins with m_instancePrefix, and
                        // pathProcessingName holds the same string under a second name.
                        string assignerRegularityName = m_instancePrefix + s_busTypeNames[pathProcessingRegularity];

                        string pathProcessingName = assignerRegularityName;
                        // Only the regularity equal to BusPageSize, cast to AssignerRegularity,
                        // uses the "Details" stem for its per-bus controls; all others use
                        // "Detail". The three checks below also leave out Formatted, Value,
                        // ValueDisplay and FuncType for that regularity, so its bus groups hold
                        // just RouteIn and Name while every other regularity's bus groups hold six
                        // controls.
                        string busPluralName =
                            pathProcessingRegularity == (AssignerRegularity)BusPageSize ? "Details" : "Detail";

                        ControlGroup busDetailsControl =
                            new ControlGroup(GetControlGroupId(assignerRegularityName + "Details"));
                        controlGroup.AddControlGroup(busDetailsControl);

                        // Bus numbers run from 1 to the count stored in s_numBusControls for this
                        // regularity; a count of zero still adds the details container, only with
                        // no bus groups in it.
                        for (int busNo = 1;
                            busNo <= s_numBusControls[pathProcessingRegularity];
                            busNo++)
                        {
                            // Each bus group gets its id from the two-argument GetControlGroupId
                            // with the bus number as the index, while the control names inside are
                            // identical for every bus number.
                            ControlGroup busDetailControlGroup =
                                new ControlGroup(GetControlGroupId($"{m_instancePrefix}{pathProcessingName}DetailGroup", busNo));
                            busDetailsControl.AddControlGroup(busDetailControlGroup);

                            // The per-bus control order is Formatted, RouteIn, Value,
                            // ValueDisplay, Name, FuncType; for the BusPageSize regularity it
                            // reduces to RouteIn, Name.
                            if (pathProcessingRegularity != (AssignerRegularity)BusPageSize)
                            {
                                busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".Formatted");
                            }
                            busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".RouteIn");

                            if (pathProcessingRegularity != (AssignerRegularity)BusPageSize)
                            {
                                busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".Value");
                                busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".ValueDisplay");
                            }

                            busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".Name");
                            if (pathProcessingRegularity != (AssignerRegularity)BusPageSize)
                            {
                                busDetailControlGroup.AddControl(pathProcessingName + busPluralName + ".FuncType");
                            }
                        }

                        ControlGroup selectsControlGroup =
                            new ControlGroup(GetControlGroupId($"{m_instancePrefix}{pathProcessingName}Selects"));
                        controlGroup.AddControlGroup(selectsControlGroup);

                        // The select names always use the "Details." stem, whatever busPluralName
                        // is. For the other regularities the selects and per-bus controls
                        // therefore use different stems, such as "…Details.SelectGain" beside
                        // "…Detail.Name".
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectGain");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectPan");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectDivergence");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectWidth");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectFrontRear");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectDepth");
                        selectsControlGroup.AddControl(pathProcessingName + "Details.SelectLfeGain");

                        // The six navigation panel controls go into the same selects group as the
                        // seven select controls above.
                        selectsControlGroup.AddControl(
                                pathProcessingName + "Navigation.BusNavigationPanel.FullAndDryPaging");
                        selectsControlGroup.AddControl(pathProcessingName + "Navigation.BusNavigationPanel.FullPagesSelectable");
                        selectsControlGroup.AddControl(pathProcessingName + "Navigation.BusNavigationPanel.DryPagesSelectable");
                        selectsControlGroup.AddControl(
                                pathProcessingName + "Navigation.BusNavigationPanel.FullNumRegulars");
                        selectsControlGroup.AddControl(pathProcessingName + "Navigation.BusNavigationPanel.DryNumRegulars");
                        selectsControlGroup.AddControl(
                                pathProcessingName + "Navigation.BusNavigationPanel.NavigationLabels");
                    }

                    // Master regularities get only the details container and its numbered groups,
                    // with no selects group, and their count comes from s_numMasterControls rather
                    // than s_numBusControls.
                    foreach (AssignerRegularity masterRgularity in m_masterRgularities)
                    {
                        string assignerRegularityName = m_instancePrefix + s_busTypeNames[masterRgularity];

                        ControlGroup busDetailsControl =
                            new ControlGroup(GetControlGroupId(assignerRegularityName + "Details"));
                        controlGroup.AddControlGroup(busDetailsControl);

                        for (int busNo = 1;
                            busNo <= s_numMasterControls[masterRgularity];
                            busNo++)
                        {
                            ControlGroup busDetailControlGroup =
                                new ControlGroup(
                                    GetControlGroupId($"{m_instancePrefix}{assignerRegularityName}DetailGroup", busNo));
                            busDetailsControl.AddControlGroup(busDetailControlGroup);

                            // Every master detail group holds RouteIn, Name and PathNumber, always
                            // under the "Details." stem, with identical names for each number.
                            busDetailControlGroup.AddControl(
                                assignerRegularityName + "Details.RouteIn");
                            busDetailControlGroup.AddControl(assignerRegularityName + "Details.Name");
                            busDetailControlGroup.AddControl(
                                assignerRegularityName + "Details.PathNumber");
                        }
                    }

                    // Holds only the paged group below, so the six bay paging and maximum-path
                    // controls sit two levels under the root.
                    ControlGroup busRegularity1stLevel =
                        new ControlGroup(GetControlGroupId(m_instancePrefix + "BusDetailsControl"));
                    controlGroup.AddControlGroup(busRegularity1stLevel);

                    {
                        ControlGroup page1stLevel =
                            new ControlGroup(GetControlGroupId(m_instancePrefix + "BusDetailsPagedControl"));
                        busRegularity1stLevel.AddControlGroup(page1stLevel);

                        page1stLevel.AddControl(m_instancePrefix + @"BayPagesInput");
                        page1stLevel.AddControl(m_instancePrefix + @"BayDryPagesInput");
                        page1stLevel.AddControl(m_instancePrefix + @"BayPaging");
                        page1stLevel.AddControl(m_instancePrefix + @"BayDryPaging");
                        page1stLevel.AddControl(m_instancePrefix + @"BusRegularityMaxPaths");
                        page1stLevel.AddControl(m_instancePrefix + @"BusRegularityMaxDryPaths");

                        {
                            // The pan group is created and filled in one chain of thirteen
                            // controls: seven pan values followed by six label controls.
                            ControlGroup pan1stLevel =
                                new ControlGroup(GetControlGroupId(m_instancePrefix + "SsPanControl"))
                                .AddControl(m_instancePrefix + @"Pan.ResetPan")
                                .AddControl(m_instancePrefix + @"Pan.LeftRight")
                                .AddControl(m_instancePrefix + @"Pan.Width")
                                .AddControl(m_instancePrefix + @"Pan.Divergence")
                                .AddControl(m_instancePrefix + @"Pan.FrontRear")
                                .AddControl(m_instancePrefix + @"Pan.Depth")
                                .AddControl(m_instancePrefix + @"Pan.LfeGain")
                                .AddControl(m_instancePrefix + @"Pan.LeftRightLabel")
                                .AddControl(m_instancePrefix + @"Pan.WidthLabel")
                                .AddControl(m_instancePrefix + @"Pan.DivergenceLabel")
                                .AddControl(m_instancePrefix + @"Pan.FrontRearLabel")
                                .AddControl(m_instancePrefix + @"Pan.DepthLabel")
                                .AddControl(m_instancePrefix + @"Pan.LfeGainLabel");
                            // pan1stLevel holds whatever the last AddControl in the chain
                            // returned, and that is what goes to the root. The nested braces here
                            // only scope variables and do not nest groups, so the pan, VCA, mute
                            // group, delay, all-pass and channel-input containers all attach
                            // directly to controlGroup.
                            controlGroup.AddControlGroup(pan1stLevel);

                            {
                                ControlGroup vcaControl = new ControlGroup(GetControlGroupId(m_instancePrefix + "VCADetails"));
                                controlGroup.AddControlGroup(vcaControl);
                                // One entry group per VCA, from 1 to NumVcasInVcaMgDisplay, with i
                                // as the id's index. The four control names are the same in every
                                // entry, so only the enclosing group's id tells the entries apart.
                                for (int i = 1; i <= NumVcasInVcaMgDisplay; i++)
                                {
                                    ControlGroup vcaGroup = new ControlGroup(GetControlGroupId(m_instancePrefix + "VCADetailGroup", i));
                                    vcaControl.AddControlGroup(vcaGroup);
                                    vcaGroup.AddControl(m_instancePrefix + @"SsVcaMg.VCADetails.SelectButton");
                                    vcaGroup.AddControl(m_instancePrefix + @"SsVcaMg.VCADetails.Name");
                                    vcaGroup.AddControl(m_instancePrefix + @"SsVcaMg.VCADetails.InOutButton");
                                    vcaGroup.AddControl(m_instancePrefix + @"SsVcaMg.VCADetails.ButtonLabel");
                                }

                                // The three paging controls are added to the VCA container itself,
                                // after all the entry groups, not to any entry.
                                vcaControl.AddControl(m_instancePrefix + @"SsVcaMg.VcaBayPagesInput");
                                vcaControl.AddControl(m_instancePrefix + @"SsVcaMg.VcaBayPaging");
                                vcaControl.AddControl(m_instancePrefix + @"SsVcaMg.VcaMaxPaths");
                            }

                            {
                                ControlGroup muteGroupControl = new ControlGroup(GetControlGroupId(m_instancePrefix + "MGDetails"));
                                controlGroup.AddControlGroup(muteGroupControl);
                                // Builds the mute group entries the same way as the VCA entries,
                                // counted by NumMuteGroupsInVcaMgDisplay.
                                for (int i = 1; i <= NumMuteGroupsInVcaMgDisplay; i++)
                                {
                                    ControlGroup mgGroup = new ControlGroup(GetControlGroupId(m_instancePrefix + "MGDetailGroup", i));
                                    muteGroupControl.AddControlGroup(mgGroup);
                                    mgGroup.AddControl(m_instancePrefix + @"SsVcaMg.MGDetails.SelectButton");
                                    mgGroup.AddControl(m_instancePrefix + @"SsVcaMg.MGDetails.Name");
                                    mgGroup.AddControl(m_instancePrefix + @"SsVcaMg.MGDetails.InOutButton");
                                    mgGroup.AddControl(m_instancePrefix + @"SsVcaMg.MGDetails.ButtonLabel");
                                }

                                // Adds one more entry after the numbered ones, with a single
                                // unindexed id. Its control names put "Safe" before "MGDetails",
                                // while the id puts it after ("SsVcaMg.MGDetails.Safe"), and
                                // SelectButton comes third instead of first.
                                ControlGroup safeMgGroupControl = new ControlGroup(GetControlGroupId(m_instancePrefix + "SsVcaMg.MGDetails.Safe"));
                                muteGroupControl.AddControlGroup(safeMgGroupControl);
                                safeMgGroupControl.AddControl(m_instancePrefix + "SsVcaMg.Safe.MGDetails.Name");
                                safeMgGroupControl.AddControl(m_instancePrefix + "SsVcaMg.Safe.MGDetails.InOutButton");
                                safeMgGroupControl.AddControl(m_instancePrefix + "SsVcaMg.Safe.MGDetails.SelectButton");
                                safeMgGroupControl.AddControl(m_instancePrefix + "SsVcaMg.Safe.MGDetails.ButtonLabel");
                            }

                            {
                                // The name delayControl is reused by three sibling blocks. This
                                // first one, with id DelayAllPass, holds the DelayDisplay,
                                // DelayBar, DelayDec and DelayInc controls plus the all-pass
                                // frequency, Q, order and Phi controls.
                                ControlGroup delayControl = new ControlGroup(GetControlGroupId(m_instancePrefix + "DelayAllPass"));
                                controlGroup.AddControlGroup(delayControl);

                                delayControl.AddControl(m_instancePrefix + @"DelayDisplay");
                                delayControl.AddControl(m_instancePrefix + @"DelayBar");
                                delayControl.AddControl(m_instancePrefix + @"DelayDec");
                                delayControl.AddControl(m_instancePrefix + @"DelayInc");

                                delayControl.AddControl(m_instancePrefix + @"AllpassFDisplay");
                                delayControl.AddControl(m_instancePrefix + @"AllpassFBar");
                                delayControl.AddControl(m_instancePrefix + @"AllpassQDisplay");
                                delayControl.AddControl(m_instancePrefix + @"AllpassQBar");
                                delayControl.AddControl(m_instancePrefix + @"AllPassOrder");
                                delayControl.AddControl(m_instancePrefix + @"AllPassPhi");
                            }

                            {
                                // The time and distance groups each carry their own
                                // TimeDistanceUnits control, named under their own stem.
                                ControlGroup delayControl =
                                    new ControlGroup(GetControlGroupId(m_instancePrefix + "DelayTimeCtrl"));
                                controlGroup.AddControlGroup(delayControl);

                                delayControl.AddControl(m_instancePrefix + @"DelayTimeCtrl.DelayTime");
                                delayControl.AddControl(m_instancePrefix + @"DelayTimeCtrl.TimeDistanceUnits");
                            }

                            {
                                ControlGroup delayControl =
                                    new ControlGroup(GetControlGroupId(m_instancePrefix + "DelayDistanceCtrl"));
                                controlGroup.AddControlGroup(delayControl);

                                delayControl.AddControl(m_instancePrefix + @"DelayDistanceCtrl.DelayDistance");
                                delayControl.AddControl(m_instancePrefix + @"DelayDistanceCtrl.TimeDistanceUnits");
                            }

                            {
                                // Holds eight all-pass controls under the "AllPass." stem,
                                // separate from the Allpass and AllPass names in the DelayAllPass
                                // group; both groups are attached to the root.
                                ControlGroup allPassControls =
                                    new ControlGroup(GetControlGroupId(m_instancePrefix + "AllPass"));
                                controlGroup.AddControlGroup(allPassControls);

                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassInLed");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassGraphDisplay");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassSelected");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassFreqThumb");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassQThumb");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassFreq");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.AllPassQ");
                                allPassControls.AddControl(m_instancePrefix + "AllPass.SecondOrderLed");
                            }

                            {
                                // The variable is named allPassControls, but the group's id is
                                // ChannelInputDetails.AB; it receives only the source A and source
                                // B child groups.
                                ControlGroup allPassControls =
                                    new ControlGroup(GetControlGroupId(m_instancePrefix + "ChannelInputDetails.AB"));
                                controlGroup.AddControlGroup(allPassControls);

                                {
                                    // Each source group pairs its SourceAIn or SourceBIn
                                    // PressHoldButton control with the matching PreTrimSolo
                                    // control. The group id uses the ChannelInputDetails stem
                                    // while the controls use ChannelInput.
                                    ControlGroup channelInputA =
                                        new ControlGroup(GetControlGroupId(m_instancePrefix +
                                                                           @"ChannelInputDetails.SourceAIn"));
                                    allPassControls.AddControlGroup(channelInputA);
                                    channelInputA.AddControl(m_instancePrefix + "ChannelInput.SourceAIn.PressHoldButton");
                                    channelInputA.AddControl(m_instancePrefix + "ChannelInput.PreTrimSoloA");
                                }

                                {
                                    ControlGroup channelInputB =
                                        new ControlGroup(GetControlGroupId(m_instancePrefix +
                                                                           @"ChannelInputDetails.SourceBIn"));
                                    allPassControls.AddControlGroup(channelInputB);
                                    channelInputB.AddControl(m_instancePrefix + "ChannelInput.SourceBIn.PressHoldButton");
                                    channelInputB.AddControl(m_instancePrefix + "ChannelInput.PreTrimSoloB");
                                }

                                {
                                    // Although declared inside the AB block, the digital group is
                                    // added to the root rather than the AB group, and so are the
                                    // per-source and reset groups after it.
                                    ControlGroup channelInputDigitalDetails =
                                        new ControlGroup(GetControlGroupId(m_instancePrefix +
                                                                           @"ChannelInputDetails.Digital"));
                                    controlGroup.AddControlGroup(channelInputDigitalDetails);
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.Trim");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.TrimLabel");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.TrimSolo");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.Polarity");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.MonoLeft");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.MonoRight");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.MonoLeftAndRight");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.LeftRightReverse");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.Balance");
                                    channelInputDigitalDetails.AddControl(m_instancePrefix + "ChannelInput.BalanceDisplay");
                                }

                                {
                                    // The eleven ChannelInput controls are added directly to this
                                    // group, each without an index argument.
                                    ControlGroup channelInput =
                                        new ControlGroup(GetControlGroupId(m_instancePrefix +
                                                                           @"ChannelInputDetails.PerSource"));
                                    controlGroup.AddControlGroup(channelInput);

                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Gain");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.GainLabel");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Pad");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.PhantomPower");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.GainShare");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Attention");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.AttentionClearAll");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Family");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Audition");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.Mic");
                                    channelInput.AddControl(m_instancePrefix + "ChannelInput.HpfLimiter");
                                }

                                {
                                    // The reset picker's six control names are built from the
                                    // prefix alone, with no SsFullEQ stem. They are therefore
                                    // distinct names from the "…SsFullEQ.BandReset" and
                                    // "…SsFullEQ.HPFReset" controls added in the EQ block.
                                    ControlGroup resetControlGroup =
                                        new ControlGroup(GetControlGroupId(m_instancePrefix + "EQBandResetPicker"));
                                    controlGroup.AddControlGroup(resetControlGroup);

                                    resetControlGroup.AddControl(m_instancePrefix + "HPFReset");
                                    resetControlGroup.AddControl(m_instancePrefix + "Band1Reset");
                                    resetControlGroup.AddControl(m_instancePrefix + "Band2Reset");
                                    resetControlGroup.AddControl(m_instancePrefix + "Band3Reset");
                                    resetControlGroup.AddControl(m_instancePrefix + "Band4Reset");
                                    resetControlGroup.AddControl(m_instancePrefix + "LPFReset");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
