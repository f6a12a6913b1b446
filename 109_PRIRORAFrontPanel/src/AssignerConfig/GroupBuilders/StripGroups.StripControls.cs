/*
 * Builds the front-panel control-group tree for each per-strip assigner specifier whose regular
 * lies between 1 and 12, giving every strip its own set of nested groups. Each pass first calls
 * the separate visibility builder, then creates a root "StripControls" group. Named subgroups are
 * attached beneath it, such as path protect, VCA list, fader, dynamics, inserts, routes, function
 * panel, aux, stem, master, mute group, VCA and lower panel. Most group ids come from the
 * specifier's ToControlGroupId. Repeated per-item panels instead build ControlGroupId directly
 * with a loop counter, so that each slot gets its own id.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Nothing is returned: the work is the group and control registrations made on each pass
        /// through the loop. Any new strip control must be added inside the loop so that every
        /// strip receives it with an id carrying that strip's regular.
        /// </summary>
        private void BuildStripControlGroups()
        {
            // The specifiers are requested with PerStrip regularity and regulars bounded to 1
            // through 12. Every group built below takes its regularity and regular from the
            // current specifier, so the same names can repeat across strips without sharing an id.
            foreach (ControlGroupSpecifier controlGroupSpecifier in GetControlGroupSpecifiers(AssignerRegularity.PerStrip, minRegular: 1, maxRegular: 12))
            {
                // The visibility group for this strip is built first, before the strip's own root
                // group is created and filled.
                BuildStripVisibilityControlGroup(controlGroupSpecifier);

                // Root group for this strip. Plain controls and every top-level subgroup below are
                // attached to it, while deeper groups hang from their own parents.
                var stripFp = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls"));

                // These three plain controls sit directly on the root group rather than in a
                // subgroup.
                stripFp.AddControl("AllowSetIn");

                stripFp.AddControl("AssignedRegularityRegular");

                stripFp.AddControl("StripControls.SnapshotProtect");

                // The path-protect group is attached to the root before it is filled, as every
                // subgroup in this method is.
                var path = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.PathProtect"));
                stripFp.AddControlGroup(path);

                // Each of the sixteen SelectOrProtect switches passes null and the strip's regular
                // as extra arguments, unlike the plain AddControl calls elsewhere. Together with
                // the indicator control this group holds seventeen controls.
                path.AddControl($"SelectOrProtectInput.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectFader.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectEQ.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectPanner.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectAllPassDelay.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectDynamics.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectInsertA.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectInsertB.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectAux.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectStem.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectMaster.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectVCA.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectMG.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectMGVCA.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectConfig.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                path.AddControl("SelectOrProtectExternalControl.TwoToOneSwitch.OnFunctionControl", null, controlGroupSpecifier.Regular);
                // The indicator control uses the plain overload, with no extra regular argument.
                path.AddControl("PathRecallProtectIndicators");

                // Lists of items assigned to VCAs, per target kind.
                var vcaList = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.VCAList"));
                stripFp.AddControlGroup(vcaList);

                // Channel, aux, stem and master each register both an AssignedItems and an
                // AssignedDryItems control. Talkback and matrix-channel register only
                // AssignedItems, giving ten list controls before the three visibility and
                // expansion controls.
                vcaList.AddControl("VcaChannelAssignedItems.AssignedItems");
                vcaList.AddControl("VcaChannelAssignedItems.AssignedDryItems");
                vcaList.AddControl("VcaAuxAssignedItems.AssignedItems");
                vcaList.AddControl("VcaAuxAssignedItems.AssignedDryItems");
                vcaList.AddControl("VcaStemAssignedItems.AssignedItems");
                vcaList.AddControl("VcaStemAssignedItems.AssignedDryItems");
                vcaList.AddControl("VcaMasterAssignedItems.AssignedItems");
                vcaList.AddControl("VcaMasterAssignedItems.AssignedDryItems");
                vcaList.AddControl("VcaTalkbackAssignedItems.AssignedItems");
                vcaList.AddControl("VcaMatrixChannelAssignedItems.AssignedItems");

                vcaList.AddControl("VcaListVisibility");
                vcaList.AddControl("VcaAutoExpand");
                vcaList.AddControl("ToggleExpansion");

                // Fader panel controls: label, name, gain value and control, selection, reset,
                // talkback dim, talkback, solo and mute.
                var faderPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.FaderPanel"));
                stripFp.AddControlGroup(faderPanel);

                faderPanel.AddControl("FaderPanel.FaderButtonLabel");
                faderPanel.AddControl("FaderPanel.PanelName");
                faderPanel.AddControl("FaderPanel.GainValue");
                faderPanel.AddControl("FaderPanel.Gain");
                faderPanel.AddControl("FaderPanel.SelectGain");
                faderPanel.AddControl("FaderPanel.ResetButton");
                faderPanel.AddControl("FaderPanel.TalkbackDim");
                faderPanel.AddControl("FaderPanel.DimValue");
                faderPanel.AddControl("FaderPanel.TalkBack");
                faderPanel.AddControl("FaderPanel.Solo");
                faderPanel.AddControl("FaderPanel.Mute");

                // Upper-panel indicator controls. Most route indicators come as a wet and a dry
                // pair for master, stem and aux.
                var upperLeds = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.UpperPanelLeds"));
                stripFp.AddControlGroup(upperLeds);

                upperLeds.AddControl("MGInList");
                upperLeds.AddControl("SafeOn");
                upperLeds.AddControl("VCARoutesIndicator");
                upperLeds.AddControl("MasterRoutesIndicator");
                upperLeds.AddControl("DryMasterRoutesIndicator");
                upperLeds.AddControl("FaderMute");
                upperLeds.AddControl("StemRoutesIndicator");
                upperLeds.AddControl("DryStemRoutesIndicator");
                upperLeds.AddControl("AuxRoutesIndicator");
                upperLeds.AddControl("DryAuxRoutesIndicator");

                // Panning graph controls for the four pan axes.
                var pan = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.Panning"));
                stripFp.AddControlGroup(pan);

                pan.AddControl("Pan.GraphLeftRight");
                pan.AddControl("Pan.GraphWidth");
                pan.AddControl("Pan.GraphFrontRear");
                pan.AddControl("Pan.GraphDepth");

                // Compressor and gate controls share the "DynamicsSection." prefix. The compressor
                // has six entries and the gate seven, the gate adding Range, Slope and DuckMode.
                var dynamics = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.Dynamics"));
                stripFp.AddControlGroup(dynamics);

                dynamics.AddControl("DynamicsSection.Compressor.In");
                dynamics.AddControl("DynamicsSection.Compressor.Meter");
                dynamics.AddControl("DynamicsSection.Compressor.Threshold");
                dynamics.AddControl("DynamicsSection.Compressor.Knee");
                dynamics.AddControl("DynamicsSection.Compressor.Ratio");
                dynamics.AddControl("DynamicsSection.Compressor.MakeupGain");
                dynamics.AddControl("DynamicsSection.Gate.In");
                dynamics.AddControl("DynamicsSection.Gate.Meter");
                dynamics.AddControl("DynamicsSection.Gate.Threshold");
                dynamics.AddControl("DynamicsSection.Gate.Knee");
                dynamics.AddControl("DynamicsSection.Gate.Range");
                dynamics.AddControl("DynamicsSection.Gate.Slope");
                dynamics.AddControl("DynamicsSection.Gate.DuckMode");

                // All-pass delay group with its value and graph controls.
                var allpass = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.StripAllPassDelay"));
                stripFp.AddControlGroup(allpass);

                allpass.AddControl("StripAllPass.DelayValue");
                allpass.AddControl("StripAllPass.Graph");

                // Fader context controls, including two solo values.
                var faderContext = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.FaderContext"));
                stripFp.AddControlGroup(faderContext);

                faderContext.AddControl("FaderContextControl.Solo1Value");
                faderContext.AddControl("FaderContextControl.Solo2Value");
                faderContext.AddControl("FaderContextControl.GainValue");
                faderContext.AddControl("FaderContextControl.DimValue");
                faderContext.AddControl("FaderContextControl.TalkBack");
                faderContext.AddControl("FaderContextControl.Mute");

                // Input-section controls use bare names with no dotted prefix. The TB variants of
                // the phantom and phase LEDs are registered alongside the normal ones.
                var inputGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.InputSection"));
                stripFp.AddControlGroup(inputGroup);

                inputGroup.AddControl("IsTalkBackChannel");
                inputGroup.AddControl("ShowDawPanel");
                inputGroup.AddControl("ChannelType");
                inputGroup.AddControl("ChannelNo");
                inputGroup.AddControl("PhantomLed");
                inputGroup.AddControl("PhaseLed");
                inputGroup.AddControl("PhantomLedTB");
                inputGroup.AddControl("PhaseLedTB");
                inputGroup.AddControl("SourceABSelect");
                inputGroup.AddControl("InputSourceTBAIn");
                inputGroup.AddControl("InputSourceTBBIn");
                inputGroup.AddControl("InputGain");
                inputGroup.AddControl("RecordReturnActive");
                inputGroup.AddControl("ChannelName");
                inputGroup.AddControl("ChannelColor");
                inputGroup.AddControl("DawSel");
                inputGroup.AddControl("RecArm");
                inputGroup.AddControl("AutoMode");
                inputGroup.AddControl("RfStatus");
                inputGroup.AddControl("BatteryStatus");

                // The output section holds a single routes control.
                var outputGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.OutputSection"));
                stripFp.AddControlGroup(outputGroup);

                outputGroup.AddControl("OutputSection.Routes");

                // One insert context panel is built for each of the letters A and B. The letter is
                // used in both the group id suffix and the control prefix.
                foreach (string insertAorB in new[] { "A", "B" })
                {
                    var insertPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId(
                                      $"StripControls.InsertContextPanel{insertAorB}"));
                    stripFp.AddControlGroup(insertPanel);

                    // The prefix ends in a dot, so plain concatenation yields names such as
                    // "InsertContextA.InsertLedIn" or "InsertContextB.FXImage.FxOnOff".
                    string pathPrefix = $"InsertContext{insertAorB}.";

                    foreach (string control in new[]
                    {
                        "InsertLedIn",
                        "InsertLedOut",
                        "SendRoutes",
                        "ReturnRoutes",
                        "FXImage.SelectedFX",
                        "FXImage.FxOnOff",
                        "FXImage.DSPDeallocated"
                    })
                    {
                        // Seven controls per insert panel, so fourteen insert-context controls per
                        // strip.
                        insertPanel.AddControl(pathPrefix + control);
                    }
                }

                // Input and output route selection controls; insert route selection is kept in a
                // separate group below.
                var routes = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.Routes"));
                stripFp.AddControlGroup(routes);

                routes.AddControl("ShowInputOutputRoutes");
                routes.AddControl("InputASelected");
                routes.AddControl("InputBSelected");
                routes.AddControl("OutputSelected");

                var insertRoutes = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.InsertRoutes"));
                stripFp.AddControlGroup(insertRoutes);

                insertRoutes.AddControl("ShowInsertRoutes");
                insertRoutes.AddControl("SendSelected");
                insertRoutes.AddControl("ReturnSelected");

                // The routes list scroll position gets its own group, holding one control.
                var scroll = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.ScrollRoutes"));
                stripFp.AddControlGroup(scroll);

                scroll.AddControl("RoutesListScrollPosition");

                // The function panel is nested four levels deep: StripFP, then Section, then
                // SubSection, then Page. Its controls are attached only to the innermost Page
                // group.
                var functionPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.StripFP"));
                stripFp.AddControlGroup(functionPanel);

                // Each level is added to its parent immediately after being created, so the chain
                // is linked before the page is filled.
                var section = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.StripFP.Section"));
                functionPanel.AddControlGroup(section);
                var subSection = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.StripFP.SubSection"));
                section.AddControlGroup(subSection);
                var page = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.StripFP.Page"));
                subSection.AddControlGroup(page);

                // The label adaptor is looked up by the strip's regular, so the control ids placed
                // on the page can differ from strip to strip rather than being fixed strings.
                FunctionPanelLabelAdaptor panelAdapter = ScreenStripFunctionPanelLabelAdaptors.GetLabelAdapter(controlGroupSpecifier.Regular);

                // Ten adaptor-supplied ids are added: title, encoder with press and label, and
                // switch/label pairs for top-left, bottom-left and bottom-right.
                page.AddControl(panelAdapter.TitleControlId);
                page.AddControl(panelAdapter.TopLeftSwitchControlId);
                page.AddControl(panelAdapter.TopLeftLabelControlId);
                page.AddControl(panelAdapter.EncoderControlId);
                page.AddControl(panelAdapter.EncoderPressControlId);
                page.AddControl(panelAdapter.EncoderLabelControlId);
                page.AddControl(panelAdapter.BottomLeftSwitchControlId);
                page.AddControl(panelAdapter.BottomLeftLabelControlId);
                page.AddControl(panelAdapter.BottomRightSwitchControlId);
                page.AddControl(panelAdapter.BottomRightLabelControlId);

                // The assigned items panel holds no controls of its own, only the swap group
                // nested beneath it.
                var assignedItemsPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("AssignedItemsPanel"));
                stripFp.AddControlGroup(assignedItemsPanel);

                // The swap group holds the wet and dry assigned-items controls together.
                var swapGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId("AssignedItemsPanelSwapGroup"));
                assignedItemsPanel.AddControlGroup(swapGroup);

                swapGroup.AddControl("AssignedItems");
                swapGroup.AddControl("AssignedDryItems");

                // The aux panel has one panel-name control plus eight indexed subgroups.
                var auxPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("AuxPanel"));
                stripFp.AddControlGroup(auxPanel);

                auxPanel.AddControl("AuxPanel.PanelName");

                // The loop counter runs from 1 to 8 inclusive and becomes the fourth part of each
                // subgroup's id.
                for (var c = 1; c <= 8; ++c)
                {
                    // ControlGroupId is built directly here rather than through ToControlGroupId,
                    // so that the counter c can be included. All eight subgroups share the name,
                    // regularity and regular but differ by index, and all use the same control
                    // names.
                    var auxIdx = new ControlGroup(new ControlGroupId("AuxPanel.Aux", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, c));
                    auxPanel.AddControlGroup(auxIdx);
                    // Eight controls per aux slot, so 64 aux slot controls per strip.
                    auxIdx.AddControl("AuxPanel.SelectButton");
                    auxIdx.AddControl("AuxPanel.InOutButton");

                    auxIdx.AddControl("AuxPanel.LedFormat");
                    auxIdx.AddControl("AuxPanel.LedPrePost");
                    auxIdx.AddControl("AuxPanel.AuxWidth");
                    auxIdx.AddControl("AuxPanel.AuxPan");
                    auxIdx.AddControl("AuxPanel.AuxLevel");

                    auxIdx.AddControl("AuxPanel.Name");
                }
                // The stem panel mirrors the aux panel: one name control plus eight indexed
                // subgroups of eight controls each. It reuses the AuxWidth, AuxPan and AuxLevel
                // control names under the StemPanel prefix.
                var stemPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StemPanel"));
                stripFp.AddControlGroup(stemPanel);

                stemPanel.AddControl("StemPanel.PanelName");

                // Counter from 1 to 8 inclusive, used as the stem subgroup index.
                for (var c = 1; c <= 8; ++c)
                {
                    var stemIdx = new ControlGroup(new ControlGroupId("StemPanel.Stem", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, c));
                    stemPanel.AddControlGroup(stemIdx);

                    stemIdx.AddControl("StemPanel.SelectButton");
                    stemIdx.AddControl("StemPanel.InOutButton");

                    stemIdx.AddControl("StemPanel.LedFormat");
                    stemIdx.AddControl("StemPanel.LedPrePost");
                    stemIdx.AddControl("StemPanel.AuxWidth");
                    stemIdx.AddControl("StemPanel.AuxPan");
                    stemIdx.AddControl("StemPanel.AuxLevel");

                    stemIdx.AddControl("StemPanel.Name");
                }

                // The master panel also has eight indexed slots, but with four controls each,
                // including a format name instead of the LED and level controls.
                var masterPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("MasterPanel"));
                stripFp.AddControlGroup(masterPanel);

                masterPanel.AddControl("MasterPanel.PanelName");

                // Counter from 1 to 8 inclusive, used as the master subgroup index.
                for (var c = 1; c <= 8; ++c)
                {
                    var masterIdx = new ControlGroup(new ControlGroupId("MasterPanel.Master", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, c));
                    masterPanel.AddControlGroup(masterIdx);
                    masterIdx.AddControl("MasterPanel.SelectButton");
                    masterIdx.AddControl("MasterPanel.InOutButton");
                    masterIdx.AddControl("MasterPanel.FormatName");

                    masterIdx.AddControl("MasterPanel.Name");
                }

                // Mute-group panel. Unlike the aux, stem, master and VCA panels, it adds no
                // panel-name control.
                var mgPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("MGPanel"));
                stripFp.AddControlGroup(mgPanel);
                // The slot count comes from NumMuteGroupsInStrip rather than a fixed eight. Each
                // slot gets an index from 1 to that count and four controls.
                for (var c = 1; c <= NumMuteGroupsInStrip; ++c)
                {
                    var mgIdx = new ControlGroup(new ControlGroupId("MGDetails", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, c));
                    mgPanel.AddControlGroup(mgIdx);
                    mgIdx.AddControl("MGDetails.SelectButton");
                    mgIdx.AddControl("MGDetails.Name");
                    mgIdx.AddControl("MGDetails.InOutButton");
                    mgIdx.AddControl("MGDetails.ButtonLabel");
                }

                // A single safe mute-group subgroup is added after the numbered ones. Its index is
                // taken from the specifier's Index rather than a loop counter, so its id follows
                // the specifier's index value.
                var safeMgIdx = new ControlGroup(new ControlGroupId("MGDetails.Safe", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, controlGroupSpecifier.Index));
                mgPanel.AddControlGroup(safeMgIdx);
                // Safe control names are the normal MGDetails names with a "Safe." prefix.
                safeMgIdx.AddControl("Safe.MGDetails.SelectButton");
                safeMgIdx.AddControl("Safe.MGDetails.Name");
                safeMgIdx.AddControl("Safe.MGDetails.InOutButton");
                safeMgIdx.AddControl("Safe.MGDetails.ButtonLabel");

                // VCA panel with its own name control and eight indexed VCA slots.
                var vcaPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("VCAPanel"));
                stripFp.AddControlGroup(vcaPanel);

                vcaPanel.AddControl("VCAPanelName");

                // Counter from 1 to 8 inclusive. Each VCA slot gets the same four controls as a
                // mute-group slot.
                for (var c = 1; c <= 8; ++c)
                {
                    var vcaIdx = new ControlGroup(new ControlGroupId("VCADetails", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, c));
                    vcaPanel.AddControlGroup(vcaIdx);
                    vcaIdx.AddControl("VCADetails.SelectButton");
                    vcaIdx.AddControl("VCADetails.Name");
                    vcaIdx.AddControl("VCADetails.InOutButton");
                    vcaIdx.AddControl("VCADetails.ButtonLabel");
                }

                // The lower panel mixes direct controls with one nested input subgroup.
                var lowerPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.LowerPanel"));
                stripFp.AddControlGroup(lowerPanel);

                // Mini EQ graphs: high-pass, low-pass and four bands.
                lowerPanel.AddControl("StripMiniEQ.HPFGraph");
                lowerPanel.AddControl("StripMiniEQ.LPFGraph");

                lowerPanel.AddControl("StripMiniEQ.Band1Graph");
                lowerPanel.AddControl("StripMiniEQ.Band2Graph");
                lowerPanel.AddControl("StripMiniEQ.Band3Graph");
                lowerPanel.AddControl("StripMiniEQ.Band4Graph");

                // Delay and all-pass state controls shown on the lower panel, separate from the
                // StripAllPassDelay group above.
                lowerPanel.AddControl("StripAllPassDelay.DelayState");
                lowerPanel.AddControl("StripAllPassDelay.AllPassState");

                // Insert box controls for inserts A and B.
                lowerPanel.AddControl("InsertA.InsertBox");
                lowerPanel.AddControl("InsertB.InsertBox");

                // The input details are a nested group inside the lower panel, placed between the
                // insert boxes and the Ralvodor controls.
                var inputPanel = new ControlGroup(controlGroupSpecifier.ToControlGroupId("StripControls.LowerPanel.Input"));
                lowerPanel.AddControlGroup(inputPanel);

                // Twenty input-detail controls. The generic amp value is registered alongside
                // separate mic and line amp values.
                inputPanel.AddControl("Input.Title");
                inputPanel.AddControl("Input.AmpValue");
                inputPanel.AddControl("Input.TrimValue");
                inputPanel.AddControl("Input.Format");
                inputPanel.AddControl("Input.TalkbackFlag");
                inputPanel.AddControl("Input.Pad");
                inputPanel.AddControl("Input.Mute");
                inputPanel.AddControl("Input.HighSensitivity");
                inputPanel.AddControl("Input.48V");
                inputPanel.AddControl("Input.Solo");
                inputPanel.AddControl("Input.Polarity");
                inputPanel.AddControl("Input.HPF");
                inputPanel.AddControl("Input.TBIn");
                inputPanel.AddControl("Input.BSelected");
                inputPanel.AddControl("Input.ARoutes");
                inputPanel.AddControl("Input.BRoutes");
                inputPanel.AddControl("Input.Family");
                inputPanel.AddControl("Input.MicState");
                inputPanel.AddControl("Input.MicAmpValue");
                inputPanel.AddControl("Input.LineAmpValue");

                // These four controls are added directly to the lower panel after the nested input
                // group.
                lowerPanel.AddControl("RalvodorControl.PathName");
                lowerPanel.AddControl("RalvodorControl.PathRalvodor");
                lowerPanel.AddControl("RalvodorControl.PathColour");
                lowerPanel.AddControl("RalvodorControl.DspDeallocated");

                // The strip-wide DSP deallocation control is added last, directly on the root
                // group, after all subgroups for the strip.
                stripFp.AddControl("Strip.DSPDeallocated");
            }
        }
    }
}
