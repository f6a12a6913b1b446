/*
 * Builds the control-group tree for the small screen in a single method. PublishDockingPane makes
 * a root ControlGroup from GenerateDomain("SmallScreen", 0) and fills it in a fixed order:
 * top-level controls first, then subgroups for inserts, delay and all-pass, dynamics, EQ, pan,
 * channel and talkback inputs, solo input, MG, VCA, fader and bus details. Each subgroup is
 * attached with AddControlGroup, and each control is registered with AddControl under a dotted
 * path string. Repeated layouts come from loops over small string arrays and over counts, and
 * three of those counts are the class members outputCollection, addressPosition and urlEnabled.
 * Nearly every AddControl call passes null for its three optional arguments. The only calls that
 * pass a non-null value are the four EQ bands, which use the mask argument to tell apart controls
 * that share one path.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace SmallScreen   
{
    internal partial class ConfigInvokerDriveConverter : PRIRORA.AssignerGroups.GroupBuilder
    {

		#region Private Functions


		#region Publish DockingPane
		/// <summary>
		/// Takes no parameters and returns nothing, and every group it touches is created inside
		/// the call with new, so calling it twice builds two separate trees. Its result depends on
		/// only three member values: outputCollection, addressPosition and urlEnabled, the
		/// inclusive upper bounds of the MG, VCA and bus-detail loops. These must hold their
		/// intended values before the call. With any of them at 0 or below, the matching parent
		/// group is still created and attached but gets no indexed subgroups.
		/// </summary>
		private void PublishDockingPane()
		{
            // This is the root of the tree. Every group that appears once gets index 0 from
            // GenerateDomain, and only the MG, VCA and bus-detail loops pass a loop index. The
            // "SmallScreen" name also reappears as a prefix in the domain strings of the dynamics
            // group and its SwitchingFilters child, "SmallScreen.Dynamics1" and
            // "SmallScreen.Dynamics1.SwitchingFilters".
            PRIRORA.AssignerGroups.ControlGroup rootGroup = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SmallScreen", 0));
            // Every registration in the method has the same shape: pick the target group into a
            // local, set the path, set the three optional arguments to null, then call AddControl.
            // The next six controls go straight onto the root. Only the last of them,
            // "Path.DSPDeallocated", has a dotted prefix.
            PRIRORA.AssignerGroups.ControlGroup controlGroup33 = rootGroup;
            string path20 = "PrevChan";
            AssignerRegularity? minRegularity20 = null;
            int? modifierMask20 = null;
            int? mask20 = null;
            // AddControl returns a ControlGroup, and here the result is discarded, as it is in
            // every flat block. The dynamics section further down uses the result instead, so the
            // two styles are not interchangeable when moving code between sections.
            controlGroup33.AddControl(path20, minRegularity20, modifierMask20, mask20);
            PRIRORA.AssignerGroups.ControlGroup controlGroup34 = rootGroup;
            string path21 = "SelectedChannelType";
            AssignerRegularity? minRegularity21 = null;
            int? modifierMask21 = null;
            int? mask21 = null;
            controlGroup34.AddControl(path21, minRegularity21, modifierMask21, mask21);
            PRIRORA.AssignerGroups.ControlGroup controlGroup35 = rootGroup;
            string path22 = "SelectedChannelDisplay";
            AssignerRegularity? minRegularity22 = null;
            int? modifierMask22 = null;
            int? mask22 = null;
            controlGroup35.AddControl(path22, minRegularity22, modifierMask22, mask22);
            PRIRORA.AssignerGroups.ControlGroup controlGroup36 = rootGroup;
            string path23 = "ChannelName";
            AssignerRegularity? minRegularity23 = null;
            int? modifierMask23 = null;
            int? mask23 = null;
            controlGroup36.AddControl(path23, minRegularity23, modifierMask23, mask23);
            PRIRORA.AssignerGroups.ControlGroup controlGroup37 = rootGroup;
            string path24 = "NextChan";
            AssignerRegularity? minRegularity24 = null;
            int? modifierMask24 = null;
            int? mask24 = null;
            controlGroup37.AddControl(path24, minRegularity24, modifierMask24, mask24);
            PRIRORA.AssignerGroups.ControlGroup controlGroup38 = rootGroup;
            string path25 = "Path.DSPDeallocated";
            AssignerRegularity? minRegularity25 = null;
            int? modifierMask25 = null;
            int? mask25 = null;
            controlGroup38.AddControl(path25, minRegularity25, modifierMask25, mask25);
            // InsertA is built two levels deep. The InsertA group gets no controls of its own,
            // only the InsertAPage child, and the child holds the four insert controls. The child
            // is attached to InsertA before its controls are added.
            PRIRORA.AssignerGroups.ControlGroup controlGroup39 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("InsertA", 0));
            rootGroup.AddControlGroup(controlGroup39);
            PRIRORA.AssignerGroups.ControlGroup controlGroup40 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("InsertAPage", 0));
            controlGroup39.AddControlGroup(controlGroup40);
            PRIRORA.AssignerGroups.ControlGroup controlGroup41 = controlGroup40;
            // The paths in this page mix two forms. "InsertA.SelectedFX" is dotted, while
            // "InsertASlot" and the two route paths run the insert letter straight into the name.
            // Keep each string exactly as written, because AddControl receives nothing else to
            // identify the control.
            string path26 = "InsertA.SelectedFX";
            AssignerRegularity? minRegularity26 = null;
            int? modifierMask26 = null;
            int? mask26 = null;
            controlGroup41.AddControl(path26, minRegularity26, modifierMask26, mask26);
            PRIRORA.AssignerGroups.ControlGroup controlGroup42 = controlGroup40;
            string path27 = "InsertASlot";
            AssignerRegularity? minRegularity27 = null;
            int? modifierMask27 = null;
            int? mask27 = null;
            controlGroup42.AddControl(path27, minRegularity27, modifierMask27, mask27);
            PRIRORA.AssignerGroups.ControlGroup controlGroup43 = controlGroup40;
            string path28 = "InsertASendRouteMade";
            AssignerRegularity? minRegularity28 = null;
            int? modifierMask28 = null;
            int? mask28 = null;
            controlGroup43.AddControl(path28, minRegularity28, modifierMask28, mask28);
            PRIRORA.AssignerGroups.ControlGroup controlGroup44 = controlGroup40;
            string path29 = "InsertAReturnRouteMade";
            AssignerRegularity? minRegularity29 = null;
            int? modifierMask29 = null;
            int? mask29 = null;
            controlGroup44.AddControl(path29, minRegularity29, modifierMask29, mask29);
            // Repeats the InsertA layout with B in every domain and path: an InsertB group holding
            // an InsertBPage child with four controls. The two inserts are separate blocks of
            // code, so an edit to one is not carried over to the other.
            PRIRORA.AssignerGroups.ControlGroup controlGroup45 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("InsertB", 0));
            rootGroup.AddControlGroup(controlGroup45);
            PRIRORA.AssignerGroups.ControlGroup controlGroup46 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("InsertBPage", 0));
            controlGroup45.AddControlGroup(controlGroup46);
            PRIRORA.AssignerGroups.ControlGroup controlGroup47 = controlGroup46;
            string path30 = "InsertB.SelectedFX";
            AssignerRegularity? minRegularity30 = null;
            int? modifierMask30 = null;
            int? mask30 = null;
            controlGroup47.AddControl(path30, minRegularity30, modifierMask30, mask30);
            PRIRORA.AssignerGroups.ControlGroup controlGroup48 = controlGroup46;
            string path31 = "InsertBSlot";
            AssignerRegularity? minRegularity31 = null;
            int? modifierMask31 = null;
            int? mask31 = null;
            controlGroup48.AddControl(path31, minRegularity31, modifierMask31, mask31);
            PRIRORA.AssignerGroups.ControlGroup controlGroup49 = controlGroup46;
            string path32 = "InsertBSendRouteMade";
            AssignerRegularity? minRegularity32 = null;
            int? modifierMask32 = null;
            int? mask32 = null;
            controlGroup49.AddControl(path32, minRegularity32, modifierMask32, mask32);
            PRIRORA.AssignerGroups.ControlGroup controlGroup50 = controlGroup46;
            string path33 = "InsertBReturnRouteMade";
            AssignerRegularity? minRegularity33 = null;
            int? modifierMask33 = null;
            int? mask33 = null;
            controlGroup50.AddControl(path33, minRegularity33, modifierMask33, mask33);
            // DelayAllPass is one flat group of ten controls that mixes delay displays and buttons
            // with all-pass frequency, Q, order and phase controls. The separate "AllPass",
            // "Delay", "DelayTimeCtrl" and "DelayDistanceCtrl" groups further down are distinct
            // groups with their own dotted paths and do not share these registrations.
            PRIRORA.AssignerGroups.ControlGroup controlGroup51 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("DelayAllPass", 0));
            rootGroup.AddControlGroup(controlGroup51);
            PRIRORA.AssignerGroups.ControlGroup controlGroup52 = controlGroup51;
            string path34 = "DelayDisplay";
            AssignerRegularity? minRegularity34 = null;
            int? modifierMask34 = null;
            int? mask34 = null;
            controlGroup52.AddControl(path34, minRegularity34, modifierMask34, mask34);
            PRIRORA.AssignerGroups.ControlGroup controlGroup53 = controlGroup51;
            string path35 = "DelayDec";
            AssignerRegularity? minRegularity35 = null;
            int? modifierMask35 = null;
            int? mask35 = null;
            controlGroup53.AddControl(path35, minRegularity35, modifierMask35, mask35);
            PRIRORA.AssignerGroups.ControlGroup controlGroup54 = controlGroup51;
            string path36 = "DelayInc";
            AssignerRegularity? minRegularity36 = null;
            int? modifierMask36 = null;
            int? mask36 = null;
            controlGroup54.AddControl(path36, minRegularity36, modifierMask36, mask36);
            PRIRORA.AssignerGroups.ControlGroup controlGroup55 = controlGroup51;
            string path37 = "AllpassFDisplay";
            AssignerRegularity? minRegularity37 = null;
            int? modifierMask37 = null;
            int? mask37 = null;
            controlGroup55.AddControl(path37, minRegularity37, modifierMask37, mask37);
            PRIRORA.AssignerGroups.ControlGroup controlGroup56 = controlGroup51;
            string path38 = "AllpassFBar";
            AssignerRegularity? minRegularity38 = null;
            int? modifierMask38 = null;
            int? mask38 = null;
            controlGroup56.AddControl(path38, minRegularity38, modifierMask38, mask38);
            PRIRORA.AssignerGroups.ControlGroup controlGroup57 = controlGroup51;
            string path39 = "AllpassQDisplay";
            AssignerRegularity? minRegularity39 = null;
            int? modifierMask39 = null;
            int? mask39 = null;
            controlGroup57.AddControl(path39, minRegularity39, modifierMask39, mask39);
            PRIRORA.AssignerGroups.ControlGroup controlGroup58 = controlGroup51;
            string path40 = "AllpassQBar";
            AssignerRegularity? minRegularity40 = null;
            int? modifierMask40 = null;
            int? mask40 = null;
            controlGroup58.AddControl(path40, minRegularity40, modifierMask40, mask40);
            PRIRORA.AssignerGroups.ControlGroup controlGroup59 = controlGroup51;
            string path41 = "AllPassOrder";
            AssignerRegularity? minRegularity41 = null;
            int? modifierMask41 = null;
            int? mask41 = null;
            controlGroup59.AddControl(path41, minRegularity41, modifierMask41, mask41);
            PRIRORA.AssignerGroups.ControlGroup controlGroup60 = controlGroup51;
            string path42 = "AllPassPhi";
            AssignerRegularity? minRegularity42 = null;
            int? modifierMask42 = null;
            int? mask42 = null;
            controlGroup60.AddControl(path42, minRegularity42, modifierMask42, mask42);
            PRIRORA.AssignerGroups.ControlGroup controlGroup61 = controlGroup51;
            // The two selection flags close this group. The "AllPassSelected" path here has no
            // prefix, while a differently prefixed "AllPass.AllPassSelected" is registered in the
            // AllPass group below.
            string path43 = "DelaySelected";
            AssignerRegularity? minRegularity43 = null;
            int? modifierMask43 = null;
            int? mask43 = null;
            controlGroup61.AddControl(path43, minRegularity43, modifierMask43, mask43);
            PRIRORA.AssignerGroups.ControlGroup controlGroup62 = controlGroup51;
            string path44 = "AllPassSelected";
            AssignerRegularity? minRegularity44 = null;
            int? modifierMask44 = null;
            int? mask44 = null;
            controlGroup62.AddControl(path44, minRegularity44, modifierMask44, mask44);
            // The interpolation inserts the constant 1, so dynamicsId is "Dynamics1". Every
            // dynamics path below is built from it, for example "Dynamics1.Gate.Ratio". Changing
            // the 1 renames all of those paths and both nested domain strings at once. It does not
            // affect the CompGraph and GateGraph paths, which use the fixed "DynamicsSection."
            // prefix.
            string lFormattedControlId3 = $"Dynamics{1}";
            string dynamicsId = lFormattedControlId3;
            // Unlike most subgroups, this group's domain string carries the root's name as a
            // prefix: "SmallScreen." + "Dynamics1" gives "SmallScreen.Dynamics1". The group is
            // attached to the root right away, and every dynamics control that follows goes into
            // it or into its SwitchingFilters child.
            PRIRORA.AssignerGroups.ControlGroup nestedGroup = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SmallScreen." + dynamicsId, 0));
            rootGroup.AddControlGroup(nestedGroup);

            // Each outer prefix ends in a dot and each inner suffix starts with one, with the
            // parameter name placed between them. For example, "Dynamics1.Comp." + "Threshold" +
            // ".Real" gives "Dynamics1.Comp.Threshold.Real". The same loop body covers the
            // compressor and the limiter, so both always get an identical set of parameters.
            foreach (string path45 in new string[2]
            {
          dynamicsId + ".Comp.",
          dynamicsId + ".Limiter."
            })
            {
                // For each prefix, all eight parameters are registered first with ".Real" and then
                // with ".Label". That gives 2 prefixes × 2 suffixes × 8 parameters = 32 controls.
                // Registration order for one prefix is Threshold.Real through MakeUp.Real, then
                // Threshold.Label through MakeUp.Label.
                foreach (string str in new string[2]
                {
              ".Real",
              ".Label"
                })
                {
                    // Each chain starts from nestedGroup on every pass of the inner loop, so the
                    // first control of every chain is added to the dynamics group itself.
                    PRIRORA.AssignerGroups.ControlGroup controlGroup63 = nestedGroup;
                    string path46 = path45 + $"Threshold{str}";
                    AssignerRegularity? minRegularity45 = null;
                    int? modifierMask45 = null;
                    int? mask45 = null;
                    // From here on, each AddControl call is made on the ControlGroup returned by
                    // the call before it. Ratio is added through Threshold's result, Knee through
                    // Ratio's, and so on down to MakeUp, whose result is dropped. To insert a
                    // parameter, take the previous result and hand your own result on, or the
                    // later controls move to a different receiver.
                    PRIRORA.AssignerGroups.ControlGroup controlGroup64 = controlGroup63.AddControl(path46, minRegularity45, modifierMask45, mask45);
                    string path47 = path45 + $"Ratio{str}";
                    AssignerRegularity? minRegularity46 = null;
                    int? modifierMask46 = null;
                    int? mask46 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup65 = controlGroup64.AddControl(path47, minRegularity46, modifierMask46, mask46);
                    string path48 = path45 + $"Knee{str}";
                    AssignerRegularity? minRegularity47 = null;
                    int? modifierMask47 = null;
                    int? mask47 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup66 = controlGroup65.AddControl(path48, minRegularity47, modifierMask47, mask47);
                    string path49 = path45 + $"Attack{str}";
                    AssignerRegularity? minRegularity48 = null;
                    int? modifierMask48 = null;
                    int? mask48 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup67 = controlGroup66.AddControl(path49, minRegularity48, modifierMask48, mask48);
                    string path50 = path45 + $"Hold{str}";
                    AssignerRegularity? minRegularity49 = null;
                    int? modifierMask49 = null;
                    int? mask49 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup68 = controlGroup67.AddControl(path50, minRegularity49, modifierMask49, mask49);
                    string path51 = path45 + $"Release{str}";
                    AssignerRegularity? minRegularity50 = null;
                    int? modifierMask50 = null;
                    int? mask50 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup69 = controlGroup68.AddControl(path51, minRegularity50, modifierMask50, mask50);
                    // Filter bandwidth is registered here, but filter frequency for the compressor
                    // and limiter is not. Those FiltFreq controls are registered further down into
                    // the SwitchingFilters subgroup.
                    string path52 = path45 + $"FiltBandwidth{str}";
                    AssignerRegularity? minRegularity51 = null;
                    int? modifierMask51 = null;
                    int? mask51 = null;
                    PRIRORA.AssignerGroups.ControlGroup controlGroup70 = controlGroup69.AddControl(path52, minRegularity51, modifierMask51, mask51);
                    string path53 = path45 + $"MakeUp{str}";
                    AssignerRegularity? minRegularity52 = null;
                    int? modifierMask52 = null;
                    int? mask52 = null;
                    controlGroup70.AddControl(path53, minRegularity52, modifierMask52, mask52);
                }
                // After both suffix passes, five more controls are added per prefix with no
                // ".Real" or ".Label" suffix. The prefix already ends in a dot, so the names are
                // appended directly, giving paths like "Dynamics1.Limiter.AutoMakeUp". Across both
                // prefixes this adds 10 controls, also chained from nestedGroup.
                PRIRORA.AssignerGroups.ControlGroup controlGroup71 = nestedGroup;
                string path54 = path45 + "FiltTypeHp";
                AssignerRegularity? minRegularity53 = null;
                int? modifierMask53 = null;
                int? mask53 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup72 = controlGroup71.AddControl(path54, minRegularity53, modifierMask53, mask53);
                string path55 = path45 + "FiltTypeLp";
                AssignerRegularity? minRegularity54 = null;
                int? modifierMask54 = null;
                int? mask54 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup73 = controlGroup72.AddControl(path55, minRegularity54, modifierMask54, mask54);
                string path56 = path45 + "FiltTypeBp";
                AssignerRegularity? minRegularity55 = null;
                int? modifierMask55 = null;
                int? mask55 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup74 = controlGroup73.AddControl(path56, minRegularity55, modifierMask55, mask55);
                string path57 = path45 + "UseExtKey";
                AssignerRegularity? minRegularity56 = null;
                int? modifierMask56 = null;
                int? mask56 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup75 = controlGroup74.AddControl(path57, minRegularity56, modifierMask56, mask56);
                string path58 = path45 + "AutoMakeUp";
                AssignerRegularity? minRegularity57 = null;
                int? modifierMask57 = null;
                int? mask57 = null;
                controlGroup75.AddControl(path58, minRegularity57, modifierMask57, mask57);

            }
            // The de-esser is not in the outer prefix array, so its paths are written inline as
            // dynamicsId + ".DeEsser." + parameter + suffix. Five parameters × 2 suffixes = 10
            // controls. Unlike the compressor and limiter, it registers FiltFreq here in
            // nestedGroup and has no Attack, Hold, Release or MakeUp.
            foreach (string str4 in new string[2]
            {
          ".Real",
          ".Label"
            })
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup = nestedGroup;
                // With str4 = ".Label", this path is "Dynamics1.DeEsser.Threshold.Label". The
                // chain again starts from nestedGroup and passes each returned group on to the
                // next call.
                string path = dynamicsId + $".DeEsser.Threshold{str4}";
                AssignerRegularity? minRegularity = null;
                int? modifierMask = null;
                int? mask = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup76 = controlGroup.AddControl(path, minRegularity, modifierMask, mask);
                string path3 = dynamicsId + $".DeEsser.Ratio{str4}";
                AssignerRegularity? minRegularity3 = null;
                int? modifierMask3 = null;
                int? mask3 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup77 = controlGroup76.AddControl(path3, minRegularity3, modifierMask3, mask3);
                string path4 = dynamicsId + $".DeEsser.Knee{str4}";
                AssignerRegularity? minRegularity4 = null;
                int? modifierMask4 = null;
                int? mask4 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup78 = controlGroup77.AddControl(path4, minRegularity4, modifierMask4, mask4);
                string path5 = dynamicsId + $".DeEsser.FiltFreq{str4}";
                AssignerRegularity? minRegularity5 = null;
                int? modifierMask5 = null;
                int? mask5 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup79 = controlGroup78.AddControl(path5, minRegularity5, modifierMask5, mask5);
                string path6 = dynamicsId + $".DeEsser.FiltBandwidth{str4}";
                AssignerRegularity? minRegularity6 = null;
                int? modifierMask6 = null;
                int? mask6 = null;
                controlGroup79.AddControl(path6, minRegularity6, modifierMask6, mask6);
            }
            // Three unsuffixed de-esser controls follow, chained from nestedGroup: two filter-type
            // choices and SplitMode. The de-esser has FiltTypeHp and FiltTypeBp but no FiltTypeLp,
            // unlike the compressor, limiter and gate blocks.
            PRIRORA.AssignerGroups.ControlGroup controlGroup80 = nestedGroup;
            string path59 = dynamicsId + ".DeEsser.FiltTypeHp";
            AssignerRegularity? minRegularity58 = null;
            int? modifierMask58 = null;
            int? mask58 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup81 = controlGroup80.AddControl(path59, minRegularity58, modifierMask58, mask58);
            string path60 = dynamicsId + ".DeEsser.FiltTypeBp";
            AssignerRegularity? minRegularity59 = null;
            int? modifierMask59 = null;
            int? mask59 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup82 = controlGroup81.AddControl(path60, minRegularity59, modifierMask59, mask59);
            string path61 = dynamicsId + ".DeEsser.SplitMode";
            AssignerRegularity? minRegularity60 = null;
            int? modifierMask60 = null;
            int? mask60 = null;
            controlGroup82.AddControl(path61, minRegularity60, modifierMask60, mask60);
            // The gate gets seven suffixed parameters, giving 14 controls across ".Real" and
            // ".Label". Depth takes the place that Ratio has in the compressor list. The gate's
            // Ratio is registered once further down, without a suffix.
            foreach (string str2 in new string[2]
            {
          ".Real",
          ".Label"
            })
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup83 = nestedGroup;
                string path62 = dynamicsId + $".Gate.Threshold{str2}";
                AssignerRegularity? minRegularity61 = null;
                int? modifierMask61 = null;
                int? mask61 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup84 = controlGroup83.AddControl(path62, minRegularity61, modifierMask61, mask61);
                string path63 = dynamicsId + $".Gate.Depth{str2}";
                AssignerRegularity? minRegularity62 = null;
                int? modifierMask62 = null;
                int? mask62 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup85 = controlGroup84.AddControl(path63, minRegularity62, modifierMask62, mask62);
                string path64 = dynamicsId + $".Gate.Knee{str2}";
                AssignerRegularity? minRegularity63 = null;
                int? modifierMask63 = null;
                int? mask63 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup86 = controlGroup85.AddControl(path64, minRegularity63, modifierMask63, mask63);
                string path65 = dynamicsId + $".Gate.Attack{str2}";
                AssignerRegularity? minRegularity64 = null;
                int? modifierMask64 = null;
                int? mask64 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup87 = controlGroup86.AddControl(path65, minRegularity64, modifierMask64, mask64);
                string path66 = dynamicsId + $".Gate.Hold{str2}";
                AssignerRegularity? minRegularity65 = null;
                int? modifierMask65 = null;
                int? mask65 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup88 = controlGroup87.AddControl(path66, minRegularity65, modifierMask65, mask65);
                string path67 = dynamicsId + $".Gate.Release{str2}";
                AssignerRegularity? minRegularity66 = null;
                int? modifierMask66 = null;
                int? mask66 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup89 = controlGroup88.AddControl(path67, minRegularity66, modifierMask66, mask66);
                string path68 = dynamicsId + $".Gate.FiltBandwidth{str2}";
                AssignerRegularity? minRegularity67 = null;
                int? modifierMask67 = null;
                int? mask67 = null;
                controlGroup89.AddControl(path68, minRegularity67, modifierMask67, mask67);
            }
            // Eight unsuffixed gate controls follow in one chain from nestedGroup: the in switch,
            // ratio, three filter types, invert mode, external key and gain meter. For example,
            // the last path is "Dynamics1.Gate.GainMeter".
            PRIRORA.AssignerGroups.ControlGroup controlGroup90 = nestedGroup;
            string path69 = dynamicsId + ".Gate.In";
            AssignerRegularity? minRegularity68 = null;
            int? modifierMask68 = null;
            int? mask68 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup91 = controlGroup90.AddControl(path69, minRegularity68, modifierMask68, mask68);
            string path70 = dynamicsId + ".Gate.Ratio";
            AssignerRegularity? minRegularity69 = null;
            int? modifierMask69 = null;
            int? mask69 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup92 = controlGroup91.AddControl(path70, minRegularity69, modifierMask69, mask69);
            string path71 = dynamicsId + ".Gate.FiltTypeHp";
            AssignerRegularity? minRegularity70 = null;
            int? modifierMask70 = null;
            int? mask70 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup93 = controlGroup92.AddControl(path71, minRegularity70, modifierMask70, mask70);
            string path72 = dynamicsId + ".Gate.FiltTypeLp";
            AssignerRegularity? minRegularity71 = null;
            int? modifierMask71 = null;
            int? mask71 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup94 = controlGroup93.AddControl(path72, minRegularity71, modifierMask71, mask71);
            string path73 = dynamicsId + ".Gate.FiltTypeBp";
            AssignerRegularity? minRegularity72 = null;
            int? modifierMask72 = null;
            int? mask72 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup95 = controlGroup94.AddControl(path73, minRegularity72, modifierMask72, mask72);
            string path74 = dynamicsId + ".Gate.InvertMode";
            AssignerRegularity? minRegularity73 = null;
            int? modifierMask73 = null;
            int? mask73 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup96 = controlGroup95.AddControl(path74, minRegularity73, modifierMask73, mask73);
            string path75 = dynamicsId + ".Gate.UseExtKey";
            AssignerRegularity? minRegularity74 = null;
            int? modifierMask74 = null;
            int? mask74 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup97 = controlGroup96.AddControl(path75, minRegularity74, modifierMask74, mask74);
            string path76 = dynamicsId + ".Gate.GainMeter";
            AssignerRegularity? minRegularity75 = null;
            int? modifierMask75 = null;
            int? mask75 = null;
            controlGroup97.AddControl(path76, minRegularity75, modifierMask75, mask75);
            // These five controls belong to the dynamics section as a whole rather than to one
            // processor. Their paths therefore have no ".Comp.", ".Gate." or ".DeEsser." segment,
            // for example "Dynamics1.LimiterMode".
            PRIRORA.AssignerGroups.ControlGroup controlGroup98 = nestedGroup;
            string path77 = dynamicsId + ".CompLimIn";
            AssignerRegularity? minRegularity76 = null;
            int? modifierMask76 = null;
            int? mask76 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup99 = controlGroup98.AddControl(path77, minRegularity76, modifierMask76, mask76);
            string path78 = dynamicsId + ".DeEsserIn";
            AssignerRegularity? minRegularity77 = null;
            int? modifierMask77 = null;
            int? mask77 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup100 = controlGroup99.AddControl(path78, minRegularity77, modifierMask77, mask77);
            string path79 = dynamicsId + ".CompLimDeEssGainMeter";
            AssignerRegularity? minRegularity78 = null;
            int? modifierMask78 = null;
            int? mask78 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup101 = controlGroup100.AddControl(path79, minRegularity78, modifierMask78, mask78);
            string path80 = dynamicsId + ".LimiterMode";
            AssignerRegularity? minRegularity79 = null;
            int? modifierMask79 = null;
            int? mask79 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup102 = controlGroup101.AddControl(path80, minRegularity79, modifierMask79, mask79);
            string path81 = dynamicsId + ".DeEsserMode";
            AssignerRegularity? minRegularity80 = null;
            int? modifierMask80 = null;
            int? mask80 = null;
            controlGroup102.AddControl(path81, minRegularity80, modifierMask80, mask80);
            // A last chain of five section-wide controls covers the peak and expander flags and
            // the two filter-view controls, for example "Dynamics1.GateExp" and
            // "Dynamics1.CompFilters".
            PRIRORA.AssignerGroups.ControlGroup controlGroup103 = nestedGroup;
            string path82 = dynamicsId + ".CompPeak";
            AssignerRegularity? minRegularity81 = null;
            int? modifierMask81 = null;
            int? mask81 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup104 = controlGroup103.AddControl(path82, minRegularity81, modifierMask81, mask81);
            string path83 = dynamicsId + ".GatePeak";
            AssignerRegularity? minRegularity82 = null;
            int? modifierMask82 = null;
            int? mask82 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup105 = controlGroup104.AddControl(path83, minRegularity82, modifierMask82, mask82);
            string path84 = dynamicsId + ".GateExp";
            AssignerRegularity? minRegularity83 = null;
            int? modifierMask83 = null;
            int? mask83 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup106 = controlGroup105.AddControl(path84, minRegularity83, modifierMask83, mask83);
            string path85 = dynamicsId + ".CompFilters";
            AssignerRegularity? minRegularity84 = null;
            int? modifierMask84 = null;
            int? mask84 = null;
            PRIRORA.AssignerGroups.ControlGroup controlGroup107 = controlGroup106.AddControl(path85, minRegularity84, modifierMask84, mask84);
            string path86 = dynamicsId + ".GateFilters";
            AssignerRegularity? minRegularity85 = null;
            int? modifierMask85 = null;
            int? mask85 = null;
            controlGroup107.AddControl(path86, minRegularity85, modifierMask85, mask85);
            // The domain is "SmallScreen.Dynamics1.SwitchingFilters". The group is attached to
            // nestedGroup rather than to the root, so it sits two levels below the root. It holds
            // only the filter-frequency controls for the compressor, limiter and gate.
            PRIRORA.AssignerGroups.ControlGroup switchingFilters = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SmallScreen." + dynamicsId + ".SwitchingFilters", 0));
            nestedGroup.AddControlGroup(switchingFilters);

            // Repeats the compressor and limiter prefixes from the first dynamics loop, this time
            // adding only FiltFreq. 2 prefixes × 2 suffixes gives 4 controls, for example
            // "Dynamics1.Limiter.FiltFreq.Label".
            foreach (string str3 in new string[2]
            {
          dynamicsId + ".Comp.",
          dynamicsId + ".Limiter."
            })
            {
                foreach (string str4 in new string[2]
                {
              ".Real",
              ".Label"
                })
                {
                    // Here every call goes directly to switchingFilters and the return value is
                    // ignored. This differs from the chained style in nestedGroup above. The loop
                    // variable name str4 is reused across several loops, which is allowed because
                    // each foreach declares its own variable.
                    PRIRORA.AssignerGroups.ControlGroup controlGroup = switchingFilters;
                    string path = str3 + $"FiltFreq{str4}";
                    AssignerRegularity? minRegularity = null;
                    int? modifierMask = null;
                    int? mask = null;
                    controlGroup.AddControl(path, minRegularity, modifierMask, mask);
                }
            }
            // Adds the gate's FiltFreq in both suffixes, bringing SwitchingFilters to six
            // controls. The de-esser's FiltFreq is not here; it was registered into nestedGroup in
            // the de-esser loop.
            foreach (string str4 in new string[2]
            {
          ".Real",
          ".Label"
            })
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup = switchingFilters;
                string path = dynamicsId + $".Gate.FiltFreq{str4}";
                AssignerRegularity? minRegularity = null;
                int? modifierMask = null;
                int? mask = null;
                controlGroup.AddControl(path, minRegularity, modifierMask, mask);
            }
            // CompGraph is a direct child of the root, not of the dynamics group. Its paths come
            // from the fixed prefix "DynamicsSection.Comp.", so the first is
            // "DynamicsSection.Comp.TransferFunction.SelectThreshold" whatever dynamicsId holds.
            PRIRORA.AssignerGroups.ControlGroup compGraph = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("CompGraph", 0));
            rootGroup.AddControlGroup(compGraph);
            string str5 = "DynamicsSection.Comp.";
            PRIRORA.AssignerGroups.ControlGroup controlGroup108 = compGraph;
            string path87 = str5 + "TransferFunction.SelectThreshold";
            AssignerRegularity? minRegularity86 = null;
            int? modifierMask86 = null;
            int? mask86 = null;
            // The six transfer-function controls pair a Select entry with a value for threshold
            // and ratio, and add single Knee and MakeUpGain entries. Each goes straight onto
            // compGraph and the return value is dropped.
            controlGroup108.AddControl(path87, minRegularity86, modifierMask86, mask86);
            PRIRORA.AssignerGroups.ControlGroup controlGroup109 = compGraph;
            string path88 = str5 + "TransferFunction.Threshold";
            AssignerRegularity? minRegularity87 = null;
            int? modifierMask87 = null;
            int? mask87 = null;
            controlGroup109.AddControl(path88, minRegularity87, modifierMask87, mask87);
            PRIRORA.AssignerGroups.ControlGroup controlGroup110 = compGraph;
            string path89 = str5 + "TransferFunction.Knee";
            AssignerRegularity? minRegularity88 = null;
            int? modifierMask88 = null;
            int? mask88 = null;
            controlGroup110.AddControl(path89, minRegularity88, modifierMask88, mask88);
            PRIRORA.AssignerGroups.ControlGroup controlGroup111 = compGraph;
            string path90 = str5 + "TransferFunction.SelectRatio";
            AssignerRegularity? minRegularity89 = null;
            int? modifierMask89 = null;
            int? mask89 = null;
            controlGroup111.AddControl(path90, minRegularity89, modifierMask89, mask89);
            PRIRORA.AssignerGroups.ControlGroup controlGroup112 = compGraph;
            string path91 = str5 + "TransferFunction.Ratio";
            AssignerRegularity? minRegularity90 = null;
            int? modifierMask90 = null;
            int? mask90 = null;
            controlGroup112.AddControl(path91, minRegularity90, modifierMask90, mask90);
            PRIRORA.AssignerGroups.ControlGroup controlGroup113 = compGraph;
            string path92 = str5 + "TransferFunction.MakeUpGain";
            AssignerRegularity? minRegularity91 = null;
            int? modifierMask91 = null;
            int? mask91 = null;
            controlGroup113.AddControl(path92, minRegularity91, modifierMask91, mask91);
            // GateGraph mirrors CompGraph with the prefix "DynamicsSection.Gate.". Its seven
            // controls pair Select entries with threshold and depth, then add Knee, Ratio and
            // InvertMode. Ratio has no Select entry here.
            PRIRORA.AssignerGroups.ControlGroup gateGraph = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("GateGraph", 0));
            rootGroup.AddControlGroup(gateGraph);
            string str6 = "DynamicsSection.Gate.";
            PRIRORA.AssignerGroups.ControlGroup controlGroup114 = gateGraph;
            string path93 = str6 + "TransferFunction.SelectThreshold";
            AssignerRegularity? minRegularity92 = null;
            int? modifierMask92 = null;
            int? mask92 = null;
            controlGroup114.AddControl(path93, minRegularity92, modifierMask92, mask92);
            PRIRORA.AssignerGroups.ControlGroup controlGroup115 = gateGraph;
            string path94 = str6 + "TransferFunction.Threshold";
            AssignerRegularity? minRegularity93 = null;
            int? modifierMask93 = null;
            int? mask93 = null;
            controlGroup115.AddControl(path94, minRegularity93, modifierMask93, mask93);
            PRIRORA.AssignerGroups.ControlGroup controlGroup116 = gateGraph;
            string path95 = str6 + "TransferFunction.Knee";
            AssignerRegularity? minRegularity94 = null;
            int? modifierMask94 = null;
            int? mask94 = null;
            controlGroup116.AddControl(path95, minRegularity94, modifierMask94, mask94);
            PRIRORA.AssignerGroups.ControlGroup controlGroup117 = gateGraph;
            string path96 = str6 + "TransferFunction.SelectDepth";
            AssignerRegularity? minRegularity95 = null;
            int? modifierMask95 = null;
            int? mask95 = null;
            controlGroup117.AddControl(path96, minRegularity95, modifierMask95, mask95);
            PRIRORA.AssignerGroups.ControlGroup controlGroup118 = gateGraph;
            string path97 = str6 + "TransferFunction.Depth";
            AssignerRegularity? minRegularity96 = null;
            int? modifierMask96 = null;
            int? mask96 = null;
            controlGroup118.AddControl(path97, minRegularity96, modifierMask96, mask96);
            PRIRORA.AssignerGroups.ControlGroup controlGroup119 = gateGraph;
            string path98 = str6 + "TransferFunction.Ratio";
            AssignerRegularity? minRegularity97 = null;
            int? modifierMask97 = null;
            int? mask97 = null;
            controlGroup119.AddControl(path98, minRegularity97, modifierMask97, mask97);
            PRIRORA.AssignerGroups.ControlGroup controlGroup120 = gateGraph;
            string path99 = str6 + "TransferFunction.InvertMode";
            AssignerRegularity? minRegularity98 = null;
            int? modifierMask98 = null;
            int? mask98 = null;
            controlGroup120.AddControl(path99, minRegularity98, modifierMask98, mask98);
            // The AllPass group holds eight controls, all prefixed "AllPass.". These cover the in
            // LED, graph, selection, frequency and Q thumbs and values, and the second-order LED,
            // and they are separate from the unprefixed all-pass controls in DelayAllPass.
            PRIRORA.AssignerGroups.ControlGroup controlGroup121 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("AllPass", 0));
            rootGroup.AddControlGroup(controlGroup121);
            PRIRORA.AssignerGroups.ControlGroup controlGroup122 = controlGroup121;
            string path100 = "AllPass.AllPassInLed";
            AssignerRegularity? minRegularity99 = null;
            int? modifierMask99 = null;
            int? mask99 = null;
            controlGroup122.AddControl(path100, minRegularity99, modifierMask99, mask99);
            PRIRORA.AssignerGroups.ControlGroup controlGroup123 = controlGroup121;
            string path101 = "AllPass.AllPassGraphDisplay";
            AssignerRegularity? minRegularity100 = null;
            int? modifierMask100 = null;
            int? mask100 = null;
            controlGroup123.AddControl(path101, minRegularity100, modifierMask100, mask100);
            PRIRORA.AssignerGroups.ControlGroup controlGroup124 = controlGroup121;
            string path102 = "AllPass.AllPassSelected";
            AssignerRegularity? minRegularity101 = null;
            int? modifierMask101 = null;
            int? mask101 = null;
            controlGroup124.AddControl(path102, minRegularity101, modifierMask101, mask101);
            PRIRORA.AssignerGroups.ControlGroup controlGroup125 = controlGroup121;
            string path103 = "AllPass.AllPassFreqThumb";
            AssignerRegularity? minRegularity102 = null;
            int? modifierMask102 = null;
            int? mask102 = null;
            controlGroup125.AddControl(path103, minRegularity102, modifierMask102, mask102);
            PRIRORA.AssignerGroups.ControlGroup controlGroup126 = controlGroup121;
            string path104 = "AllPass.AllPassQThumb";
            AssignerRegularity? minRegularity103 = null;
            int? modifierMask103 = null;
            int? mask103 = null;
            controlGroup126.AddControl(path104, minRegularity103, modifierMask103, mask103);
            PRIRORA.AssignerGroups.ControlGroup controlGroup127 = controlGroup121;
            string path105 = "AllPass.AllPassFreq";
            AssignerRegularity? minRegularity104 = null;
            int? modifierMask104 = null;
            int? mask104 = null;
            controlGroup127.AddControl(path105, minRegularity104, modifierMask104, mask104);
            PRIRORA.AssignerGroups.ControlGroup controlGroup128 = controlGroup121;
            string path106 = "AllPass.AllPassQ";
            AssignerRegularity? minRegularity105 = null;
            int? modifierMask105 = null;
            int? mask105 = null;
            controlGroup128.AddControl(path106, minRegularity105, modifierMask105, mask105);
            PRIRORA.AssignerGroups.ControlGroup controlGroup129 = controlGroup121;
            string path107 = "AllPass.SecondOrderLed";
            AssignerRegularity? minRegularity106 = null;
            int? modifierMask106 = null;
            int? mask106 = null;
            controlGroup129.AddControl(path107, minRegularity106, modifierMask106, mask106);
            // The Delay group holds four "Delay."-prefixed controls: an LED, a select thumb, the
            // thumb itself and a label.
            PRIRORA.AssignerGroups.ControlGroup controlGroup130 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("Delay", 0));
            rootGroup.AddControlGroup(controlGroup130);
            PRIRORA.AssignerGroups.ControlGroup controlGroup131 = controlGroup130;
            string path108 = "Delay.DelayInLed";
            AssignerRegularity? minRegularity107 = null;
            int? modifierMask107 = null;
            int? mask107 = null;
            controlGroup131.AddControl(path108, minRegularity107, modifierMask107, mask107);
            PRIRORA.AssignerGroups.ControlGroup controlGroup132 = controlGroup130;
            string path109 = "Delay.SelectDelayThumb";
            AssignerRegularity? minRegularity108 = null;
            int? modifierMask108 = null;
            int? mask108 = null;
            controlGroup132.AddControl(path109, minRegularity108, modifierMask108, mask108);
            PRIRORA.AssignerGroups.ControlGroup controlGroup133 = controlGroup130;
            string path110 = "Delay.DelayThumb";
            AssignerRegularity? minRegularity109 = null;
            int? modifierMask109 = null;
            int? mask109 = null;
            controlGroup133.AddControl(path110, minRegularity109, modifierMask109, mask109);
            PRIRORA.AssignerGroups.ControlGroup controlGroup134 = controlGroup130;
            string path111 = "Delay.DelayLabel";
            AssignerRegularity? minRegularity110 = null;
            int? modifierMask110 = null;
            int? mask110 = null;
            controlGroup134.AddControl(path111, minRegularity110, modifierMask110, mask110);
            // DelayTimeCtrl and DelayDistanceCtrl are built the same way, each with a Delay
            // control and a TimeDistanceUnits control. The only difference is the prefix, which is
            // also the group's domain name.
            PRIRORA.AssignerGroups.ControlGroup controlGroup135 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("DelayTimeCtrl", 0));
            rootGroup.AddControlGroup(controlGroup135);
            PRIRORA.AssignerGroups.ControlGroup controlGroup136 = controlGroup135;
            string path112 = "DelayTimeCtrl.Delay";
            AssignerRegularity? minRegularity111 = null;
            int? modifierMask111 = null;
            int? mask111 = null;
            controlGroup136.AddControl(path112, minRegularity111, modifierMask111, mask111);
            PRIRORA.AssignerGroups.ControlGroup controlGroup137 = controlGroup135;
            string path113 = "DelayTimeCtrl.TimeDistanceUnits";
            AssignerRegularity? minRegularity112 = null;
            int? modifierMask112 = null;
            int? mask112 = null;
            controlGroup137.AddControl(path113, minRegularity112, modifierMask112, mask112);
            PRIRORA.AssignerGroups.ControlGroup controlGroup138 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("DelayDistanceCtrl", 0));
            rootGroup.AddControlGroup(controlGroup138);
            PRIRORA.AssignerGroups.ControlGroup controlGroup139 = controlGroup138;
            string path114 = "DelayDistanceCtrl.Delay";
            AssignerRegularity? minRegularity113 = null;
            int? modifierMask113 = null;
            int? mask113 = null;
            controlGroup139.AddControl(path114, minRegularity113, modifierMask113, mask113);
            PRIRORA.AssignerGroups.ControlGroup controlGroup140 = controlGroup138;
            string path115 = "DelayDistanceCtrl.TimeDistanceUnits";
            AssignerRegularity? minRegularity114 = null;
            int? modifierMask114 = null;
            int? mask114 = null;
            controlGroup140.AddControl(path115, minRegularity114, modifierMask114, mask114);
            // The full-EQ group is built in this order: six slope selectors with bare paths, LEDs
            // and graph displays, four bands, the high-pass and low-pass filter controls, and then
            // label subgroups. The domain string is "BayFullEQ", while every prefixed path below
            // is spelled "BayFullEq."; the two are separate strings.
            PRIRORA.AssignerGroups.ControlGroup controlGroup141 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("BayFullEQ", 0));
            rootGroup.AddControlGroup(controlGroup141);
            PRIRORA.AssignerGroups.ControlGroup controlGroup142 = controlGroup141;
            // The six slope selectors, HP and LP at 24, 18 and 12 dB, have no "BayFullEq." prefix.
            // They are registered before any prefixed EQ control.
            string path116 = "HP24db";
            AssignerRegularity? minRegularity115 = null;
            int? modifierMask115 = null;
            int? mask115 = null;
            controlGroup142.AddControl(path116, minRegularity115, modifierMask115, mask115);
            PRIRORA.AssignerGroups.ControlGroup controlGroup143 = controlGroup141;
            string path117 = "HP18db";
            AssignerRegularity? minRegularity116 = null;
            int? modifierMask116 = null;
            int? mask116 = null;
            controlGroup143.AddControl(path117, minRegularity116, modifierMask116, mask116);
            PRIRORA.AssignerGroups.ControlGroup controlGroup144 = controlGroup141;
            string path118 = "HP12db";
            AssignerRegularity? minRegularity117 = null;
            int? modifierMask117 = null;
            int? mask117 = null;
            controlGroup144.AddControl(path118, minRegularity117, modifierMask117, mask117);
            PRIRORA.AssignerGroups.ControlGroup controlGroup145 = controlGroup141;
            string path119 = "LP24db";
            AssignerRegularity? minRegularity118 = null;
            int? modifierMask118 = null;
            int? mask118 = null;
            controlGroup145.AddControl(path119, minRegularity118, modifierMask118, mask118);
            PRIRORA.AssignerGroups.ControlGroup controlGroup146 = controlGroup141;
            string path120 = "LP18db";
            AssignerRegularity? minRegularity119 = null;
            int? modifierMask119 = null;
            int? mask119 = null;
            controlGroup146.AddControl(path120, minRegularity119, modifierMask119, mask119);
            PRIRORA.AssignerGroups.ControlGroup controlGroup147 = controlGroup141;
            string path121 = "LP12db";
            AssignerRegularity? minRegularity120 = null;
            int? modifierMask120 = null;
            int? mask120 = null;
            controlGroup147.AddControl(path121, minRegularity120, modifierMask120, mask120);
            PRIRORA.AssignerGroups.ControlGroup controlGroup148 = controlGroup141;
            // Two in-LEDs and six graph displays come next: HPF, LPF and bands 1 to 4. All are
            // flat registrations on the EQ group with null optional arguments.
            string path122 = "BayFullEq.EQInLed";
            AssignerRegularity? minRegularity121 = null;
            int? modifierMask121 = null;
            int? mask121 = null;
            controlGroup148.AddControl(path122, minRegularity121, modifierMask121, mask121);
            PRIRORA.AssignerGroups.ControlGroup controlGroup149 = controlGroup141;
            string path123 = "BayFullEq.FilterInLed";
            AssignerRegularity? minRegularity122 = null;
            int? modifierMask122 = null;
            int? mask122 = null;
            controlGroup149.AddControl(path123, minRegularity122, modifierMask122, mask122);
            PRIRORA.AssignerGroups.ControlGroup controlGroup150 = controlGroup141;
            string path124 = "BayFullEq.DisplayHPFGraph";
            AssignerRegularity? minRegularity123 = null;
            int? modifierMask123 = null;
            int? mask123 = null;
            controlGroup150.AddControl(path124, minRegularity123, modifierMask123, mask123);
            PRIRORA.AssignerGroups.ControlGroup controlGroup151 = controlGroup141;
            string path125 = "BayFullEq.DisplayLPFGraph";
            AssignerRegularity? minRegularity124 = null;
            int? modifierMask124 = null;
            int? mask124 = null;
            controlGroup151.AddControl(path125, minRegularity124, modifierMask124, mask124);
            PRIRORA.AssignerGroups.ControlGroup controlGroup152 = controlGroup141;
            string path126 = "BayFullEq.DisplayBand1Graph";
            AssignerRegularity? minRegularity125 = null;
            int? modifierMask125 = null;
            int? mask125 = null;
            controlGroup152.AddControl(path126, minRegularity125, modifierMask125, mask125);
            PRIRORA.AssignerGroups.ControlGroup controlGroup153 = controlGroup141;
            string path127 = "BayFullEq.DisplayBand2Graph";
            AssignerRegularity? minRegularity126 = null;
            int? modifierMask126 = null;
            int? mask126 = null;
            controlGroup153.AddControl(path127, minRegularity126, modifierMask126, mask126);
            PRIRORA.AssignerGroups.ControlGroup controlGroup154 = controlGroup141;
            string path128 = "BayFullEq.DisplayBand3Graph";
            AssignerRegularity? minRegularity127 = null;
            int? modifierMask127 = null;
            int? mask127 = null;
            controlGroup154.AddControl(path128, minRegularity127, modifierMask127, mask127);
            PRIRORA.AssignerGroups.ControlGroup controlGroup155 = controlGroup141;
            string path129 = "BayFullEq.DisplayBand4Graph";
            AssignerRegularity? minRegularity128 = null;
            int? modifierMask128 = null;
            int? mask128 = null;
            controlGroup155.AddControl(path129, minRegularity128, modifierMask128, mask128);
            PRIRORA.AssignerGroups.ControlGroup controlGroup156 = controlGroup141;
            // Each band is laid out the same way: a BandSelect n control with null arguments, six
            // controls whose path is shared by all bands but whose mask is n, and then BandIn n
            // with null arguments. For band 1 that is 8 controls, and the four bands together add
            // 32.
            string path130 = "BayFullEq.BandSelect1";
            AssignerRegularity? minRegularity129 = null;
            int? modifierMask129 = null;
            int? mask129 = null;
            controlGroup156.AddControl(path130, minRegularity129, modifierMask129, mask129);
            PRIRORA.AssignerGroups.ControlGroup controlGroup157 = controlGroup141;
            string path131 = "BayFullEq.BandFrequency";
            // This is the only place in the method that passes a non-null argument. new int?(1)
            // carries the value 1, while new AssignerRegularity?() and new int?() are the same
            // nulls passed everywhere else. "BayFullEq.BandFrequency" is registered four times, so
            // the mask value is the only argument that separates band 1's registration from the
            // others.
            int? mask130 = new int?(1);
            controlGroup157.AddControl(path131, new AssignerRegularity?(), new int?(), mask130);
            PRIRORA.AssignerGroups.ControlGroup controlGroup158 = controlGroup141;
            string path132 = "BayFullEq.BandGain";
            int? mask131 = new int?(1);
            // Gain and Q follow the same rule as frequency: one shared path per parameter, with
            // the band number as the mask. If a band block is copied, its mask must match the
            // number in its BandSelect and BandIn paths, because a repeated mask would make two
            // registrations identical.
            controlGroup158.AddControl(path132, new AssignerRegularity?(), new int?(), mask131);
            PRIRORA.AssignerGroups.ControlGroup controlGroup159 = controlGroup141;
            string path133 = "BayFullEq.BandQ";
            int? mask132 = new int?(1);
            controlGroup159.AddControl(path133, new AssignerRegularity?(), new int?(), mask132);
            PRIRORA.AssignerGroups.ControlGroup controlGroup160 = controlGroup141;
            string path134 = "BayFullEq.BandFreqDisplay";
            int? mask133 = new int?(1);
            // The three display controls use the same shared-path, per-band-mask pattern as the
            // editable ones. Each band therefore registers six masked controls: frequency, gain, Q
            // and their three displays.
            controlGroup160.AddControl(path134, new AssignerRegularity?(), new int?(), mask133);
            PRIRORA.AssignerGroups.ControlGroup controlGroup161 = controlGroup141;
            string path135 = "BayFullEq.BandGainDisplay";
            int? mask134 = new int?(1);
            controlGroup161.AddControl(path135, new AssignerRegularity?(), new int?(), mask134);
            PRIRORA.AssignerGroups.ControlGroup controlGroup162 = controlGroup141;
            string path136 = "BayFullEq.BandQDisplay";
            int? mask135 = new int?(1);
            controlGroup162.AddControl(path136, new AssignerRegularity?(), new int?(), mask135);
            PRIRORA.AssignerGroups.ControlGroup controlGroup163 = controlGroup141;
            string path137 = "BayFullEq.BandIn1";
            AssignerRegularity? minRegularity130 = null;
            int? modifierMask130 = null;
            int? mask136 = null;
            controlGroup163.AddControl(path137, minRegularity130, modifierMask130, mask136);
            PRIRORA.AssignerGroups.ControlGroup controlGroup164 = controlGroup141;
            string path138 = "BayFullEq.BandSelect2";
            AssignerRegularity? minRegularity131 = null;
            int? modifierMask131 = null;
            int? mask137 = null;
            controlGroup164.AddControl(path138, minRegularity131, modifierMask131, mask137);
            // Band 2 repeats band 1 with mask 2. The select and in paths carry the digit in the
            // name, "BayFullEq.BandSelect2" and "BayFullEq.BandIn2", while the six shared paths
            // stay identical to band 1's.
            PRIRORA.AssignerGroups.ControlGroup controlGroup165 = controlGroup141;
            string path139 = "BayFullEq.BandFrequency";
            int? mask138 = new int?(2);
            controlGroup165.AddControl(path139, new AssignerRegularity?(), new int?(), mask138);
            PRIRORA.AssignerGroups.ControlGroup controlGroup166 = controlGroup141;
            string path140 = "BayFullEq.BandGain";
            int? mask139 = new int?(2);
            controlGroup166.AddControl(path140, new AssignerRegularity?(), new int?(), mask139);
            PRIRORA.AssignerGroups.ControlGroup controlGroup167 = controlGroup141;
            string path141 = "BayFullEq.BandQ";
            int? mask140 = new int?(2);
            controlGroup167.AddControl(path141, new AssignerRegularity?(), new int?(), mask140);
            PRIRORA.AssignerGroups.ControlGroup controlGroup168 = controlGroup141;
            string path142 = "BayFullEq.BandFreqDisplay";
            int? mask141 = new int?(2);
            controlGroup168.AddControl(path142, new AssignerRegularity?(), new int?(), mask141);
            PRIRORA.AssignerGroups.ControlGroup controlGroup169 = controlGroup141;
            string path143 = "BayFullEq.BandGainDisplay";
            int? mask142 = new int?(2);
            controlGroup169.AddControl(path143, new AssignerRegularity?(), new int?(), mask142);
            PRIRORA.AssignerGroups.ControlGroup controlGroup170 = controlGroup141;
            string path144 = "BayFullEq.BandQDisplay";
            int? mask143 = new int?(2);
            controlGroup170.AddControl(path144, new AssignerRegularity?(), new int?(), mask143);
            PRIRORA.AssignerGroups.ControlGroup controlGroup171 = controlGroup141;
            string path145 = "BayFullEq.BandIn2";
            AssignerRegularity? minRegularity132 = null;
            int? modifierMask132 = null;
            int? mask144 = null;
            controlGroup171.AddControl(path145, minRegularity132, modifierMask132, mask144);
            PRIRORA.AssignerGroups.ControlGroup controlGroup172 = controlGroup141;
            string path146 = "BayFullEq.BandSelect3";
            AssignerRegularity? minRegularity133 = null;
            int? modifierMask133 = null;
            int? mask145 = null;
            controlGroup172.AddControl(path146, minRegularity133, modifierMask133, mask145);
            // Band 3 repeats the layout with mask 3 on the six shared paths. Its select and in
            // controls are "BayFullEq.BandSelect3" and "BayFullEq.BandIn3".
            PRIRORA.AssignerGroups.ControlGroup controlGroup173 = controlGroup141;
            string path147 = "BayFullEq.BandFrequency";
            int? mask146 = new int?(3);
            controlGroup173.AddControl(path147, new AssignerRegularity?(), new int?(), mask146);
            PRIRORA.AssignerGroups.ControlGroup controlGroup174 = controlGroup141;
            string path148 = "BayFullEq.BandGain";
            int? mask147 = new int?(3);
            controlGroup174.AddControl(path148, new AssignerRegularity?(), new int?(), mask147);
            PRIRORA.AssignerGroups.ControlGroup controlGroup175 = controlGroup141;
            string path149 = "BayFullEq.BandQ";
            int? mask148 = new int?(3);
            controlGroup175.AddControl(path149, new AssignerRegularity?(), new int?(), mask148);
            PRIRORA.AssignerGroups.ControlGroup controlGroup176 = controlGroup141;
            string path150 = "BayFullEq.BandFreqDisplay";
            int? mask149 = new int?(3);
            controlGroup176.AddControl(path150, new AssignerRegularity?(), new int?(), mask149);
            PRIRORA.AssignerGroups.ControlGroup controlGroup177 = controlGroup141;
            string path151 = "BayFullEq.BandGainDisplay";
            int? mask150 = new int?(3);
            controlGroup177.AddControl(path151, new AssignerRegularity?(), new int?(), mask150);
            PRIRORA.AssignerGroups.ControlGroup controlGroup178 = controlGroup141;
            string path152 = "BayFullEq.BandQDisplay";
            int? mask151 = new int?(3);
            controlGroup178.AddControl(path152, new AssignerRegularity?(), new int?(), mask151);
            PRIRORA.AssignerGroups.ControlGroup controlGroup179 = controlGroup141;
            string path153 = "BayFullEq.BandIn3";
            AssignerRegularity? minRegularity134 = null;
            int? modifierMask134 = null;
            int? mask152 = null;
            controlGroup179.AddControl(path153, minRegularity134, modifierMask134, mask152);
            PRIRORA.AssignerGroups.ControlGroup controlGroup180 = controlGroup141;
            string path154 = "BayFullEq.BandSelect4";
            AssignerRegularity? minRegularity135 = null;
            int? modifierMask135 = null;
            int? mask153 = null;
            controlGroup180.AddControl(path154, minRegularity135, modifierMask135, mask153);
            // Band 4 completes the set. Tracing it gives BandSelect4, then BandFrequency,
            // BandGain, BandQ, BandFreqDisplay, BandGainDisplay and BandQDisplay each with mask 4,
            // then BandIn4, which is 8 registrations.
            PRIRORA.AssignerGroups.ControlGroup controlGroup181 = controlGroup141;
            string path155 = "BayFullEq.BandFrequency";
            int? mask154 = new int?(4);
            controlGroup181.AddControl(path155, new AssignerRegularity?(), new int?(), mask154);
            PRIRORA.AssignerGroups.ControlGroup controlGroup182 = controlGroup141;
            string path156 = "BayFullEq.BandGain";
            int? mask155 = new int?(4);
            controlGroup182.AddControl(path156, new AssignerRegularity?(), new int?(), mask155);
            PRIRORA.AssignerGroups.ControlGroup controlGroup183 = controlGroup141;
            string path157 = "BayFullEq.BandQ";
            int? mask156 = new int?(4);
            controlGroup183.AddControl(path157, new AssignerRegularity?(), new int?(), mask156);
            PRIRORA.AssignerGroups.ControlGroup controlGroup184 = controlGroup141;
            string path158 = "BayFullEq.BandFreqDisplay";
            int? mask157 = new int?(4);
            controlGroup184.AddControl(path158, new AssignerRegularity?(), new int?(), mask157);
            PRIRORA.AssignerGroups.ControlGroup controlGroup185 = controlGroup141;
            string path159 = "BayFullEq.BandGainDisplay";
            int? mask158 = new int?(4);
            controlGroup185.AddControl(path159, new AssignerRegularity?(), new int?(), mask158);
            PRIRORA.AssignerGroups.ControlGroup controlGroup186 = controlGroup141;
            string path160 = "BayFullEq.BandQDisplay";
            int? mask159 = new int?(4);
            controlGroup186.AddControl(path160, new AssignerRegularity?(), new int?(), mask159);
            PRIRORA.AssignerGroups.ControlGroup controlGroup187 = controlGroup141;
            string path161 = "BayFullEq.BandIn4";
            AssignerRegularity? minRegularity136 = null;
            int? modifierMask136 = null;
            int? mask160 = null;
            controlGroup187.AddControl(path161, minRegularity136, modifierMask136, mask160);
            // The high-pass and low-pass filters each get four controls in the same order: Select,
            // Frequency, Display and In. These are added after the four bands with null optional
            // arguments.
            PRIRORA.AssignerGroups.ControlGroup controlGroup188 = controlGroup141;
            string path162 = "BayFullEq.HPFSelect";
            AssignerRegularity? minRegularity137 = null;
            int? modifierMask137 = null;
            int? mask161 = null;
            controlGroup188.AddControl(path162, minRegularity137, modifierMask137, mask161);
            PRIRORA.AssignerGroups.ControlGroup controlGroup189 = controlGroup141;
            string path163 = "BayFullEq.HPFFrequency";
            AssignerRegularity? minRegularity138 = null;
            int? modifierMask138 = null;
            int? mask162 = null;
            controlGroup189.AddControl(path163, minRegularity138, modifierMask138, mask162);
            PRIRORA.AssignerGroups.ControlGroup controlGroup190 = controlGroup141;
            string path164 = "BayFullEq.HPFDisplay";
            AssignerRegularity? minRegularity139 = null;
            int? modifierMask139 = null;
            int? mask163 = null;
            controlGroup190.AddControl(path164, minRegularity139, modifierMask139, mask163);
            PRIRORA.AssignerGroups.ControlGroup controlGroup191 = controlGroup141;
            string path165 = "BayFullEq.HPFIn";
            AssignerRegularity? minRegularity140 = null;
            int? modifierMask140 = null;
            int? mask164 = null;
            controlGroup191.AddControl(path165, minRegularity140, modifierMask140, mask164);
            PRIRORA.AssignerGroups.ControlGroup controlGroup192 = controlGroup141;
            string path166 = "BayFullEq.LPFSelect";
            AssignerRegularity? minRegularity141 = null;
            int? modifierMask141 = null;
            int? mask165 = null;
            controlGroup192.AddControl(path166, minRegularity141, modifierMask141, mask165);
            PRIRORA.AssignerGroups.ControlGroup controlGroup193 = controlGroup141;
            string path167 = "BayFullEq.LPFFrequency";
            AssignerRegularity? minRegularity142 = null;
            int? modifierMask142 = null;
            int? mask166 = null;
            controlGroup193.AddControl(path167, minRegularity142, modifierMask142, mask166);
            PRIRORA.AssignerGroups.ControlGroup controlGroup194 = controlGroup141;
            string path168 = "BayFullEq.LPFDisplay";
            AssignerRegularity? minRegularity143 = null;
            int? modifierMask143 = null;
            int? mask167 = null;
            controlGroup194.AddControl(path168, minRegularity143, modifierMask143, mask167);
            PRIRORA.AssignerGroups.ControlGroup controlGroup195 = controlGroup141;
            string path169 = "BayFullEq.LPFIn";
            AssignerRegularity? minRegularity144 = null;
            int? modifierMask144 = null;
            int? mask168 = null;
            controlGroup195.AddControl(path169, minRegularity144, modifierMask144, mask168);
            // This label group is attached to the EQ group, not to the root, and holds the three
            // shared column labels for frequency, gain and Q.
            PRIRORA.AssignerGroups.ControlGroup controlGroup196 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SSBayFullEQLabels", 0));
            controlGroup141.AddControlGroup(controlGroup196);
            PRIRORA.AssignerGroups.ControlGroup controlGroup197 = controlGroup196;
            string path170 = "BayFullEq.EQFreqLabel";
            AssignerRegularity? minRegularity145 = null;
            int? modifierMask145 = null;
            int? mask169 = null;
            controlGroup197.AddControl(path170, minRegularity145, modifierMask145, mask169);
            PRIRORA.AssignerGroups.ControlGroup controlGroup198 = controlGroup196;
            string path171 = "BayFullEq.EQGainLabel";
            AssignerRegularity? minRegularity146 = null;
            int? modifierMask146 = null;
            int? mask170 = null;
            controlGroup198.AddControl(path171, minRegularity146, modifierMask146, mask170);
            PRIRORA.AssignerGroups.ControlGroup controlGroup199 = controlGroup196;
            string path172 = "BayFullEq.EQQLabel";
            AssignerRegularity? minRegularity147 = null;
            int? modifierMask147 = null;
            int? mask171 = null;
            controlGroup199.AddControl(path172, minRegularity147, modifierMask147, mask171);
            // The loop runs from 1 to 4 inclusive and adds four more label subgroups to the EQ
            // group. The band number is concatenated into the domain name, giving
            // "SSBayFullEQLabels1" to "SSBayFullEQLabels4", while the GenerateDomain index stays
            // 0. The MG, VCA and bus loops do the opposite and pass their loop index as the second
            // argument.
            for (int index1 = 1; index1 <= 4; ++index1)
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup200 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SSBayFullEQLabels" + index1.ToString(), 0));
                controlGroup141.AddControlGroup(controlGroup200);
                PRIRORA.AssignerGroups.ControlGroup controlGroup201 = controlGroup200;
                // With index1 = 2 this path is "BayFullEq.BandB2FilterType". The three Type paths
                // follow in one chain, each added through the group returned by the previous
                // AddControl.
                string path173 = "BayFullEq.BandB" + index1.ToString() + "FilterType";
                AssignerRegularity? minRegularity148 = null;
                int? modifierMask148 = null;
                int? mask172 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup202 = controlGroup201.AddControl(path173, minRegularity148, modifierMask148, mask172);
                string path174 = "BayFullEq.BandB" + index1.ToString() + "Type1";
                AssignerRegularity? minRegularity149 = null;
                int? modifierMask149 = null;
                int? mask173 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup203 = controlGroup202.AddControl(path174, minRegularity149, modifierMask149, mask173);
                string path175 = "BayFullEq.BandB" + index1.ToString() + "Type2";
                AssignerRegularity? minRegularity150 = null;
                int? modifierMask150 = null;
                int? mask174 = null;
                PRIRORA.AssignerGroups.ControlGroup controlGroup204 = controlGroup203.AddControl(path175, minRegularity150, modifierMask150, mask174);
                string path176 = "BayFullEq.BandB" + index1.ToString() + "Type3";
                AssignerRegularity? minRegularity151 = null;
                int? modifierMask151 = null;
                int? mask175 = null;
                controlGroup204.AddControl(path176, minRegularity151, modifierMask151, mask175);
            }
            // PanNameDetails is a group of its own that holds only the channel-format control. It
            // is kept apart from the PanDetails group created next.
            PRIRORA.AssignerGroups.ControlGroup controlGroup205 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("PanNameDetails", 0));
            rootGroup.AddControlGroup(controlGroup205);
            PRIRORA.AssignerGroups.ControlGroup controlGroup206 = controlGroup205;
            string path177 = "Pan.ChannelFormat";
            AssignerRegularity? minRegularity152 = null;
            int? modifierMask152 = null;
            int? mask176 = null;
            controlGroup206.AddControl(path177, minRegularity152, modifierMask152, mask176);
            // PanDetails holds 21 controls in parallel runs. There are six value controls
            // (LeftRight, Width, Divergence, FrontRear, Depth, LfeGain), their six labels in the
            // same order, reset and LFE-only switches, four graphs, and three pan-to buttons.
            // LfeGain has a label but no graph.
            PRIRORA.AssignerGroups.ControlGroup controlGroup207 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("PanDetails", 0));
            rootGroup.AddControlGroup(controlGroup207);
            PRIRORA.AssignerGroups.ControlGroup controlGroup208 = controlGroup207;
            string path178 = "Pan.LeftRight";
            AssignerRegularity? minRegularity153 = null;
            int? modifierMask153 = null;
            int? mask177 = null;
            controlGroup208.AddControl(path178, minRegularity153, modifierMask153, mask177);
            PRIRORA.AssignerGroups.ControlGroup controlGroup209 = controlGroup207;
            string path179 = "Pan.Width";
            AssignerRegularity? minRegularity154 = null;
            int? modifierMask154 = null;
            int? mask178 = null;
            controlGroup209.AddControl(path179, minRegularity154, modifierMask154, mask178);
            PRIRORA.AssignerGroups.ControlGroup controlGroup210 = controlGroup207;
            string path180 = "Pan.Divergence";
            AssignerRegularity? minRegularity155 = null;
            int? modifierMask155 = null;
            int? mask179 = null;
            controlGroup210.AddControl(path180, minRegularity155, modifierMask155, mask179);
            PRIRORA.AssignerGroups.ControlGroup controlGroup211 = controlGroup207;
            string path181 = "Pan.FrontRear";
            AssignerRegularity? minRegularity156 = null;
            int? modifierMask156 = null;
            int? mask180 = null;
            controlGroup211.AddControl(path181, minRegularity156, modifierMask156, mask180);
            PRIRORA.AssignerGroups.ControlGroup controlGroup212 = controlGroup207;
            string path182 = "Pan.Depth";
            AssignerRegularity? minRegularity157 = null;
            int? modifierMask157 = null;
            int? mask181 = null;
            controlGroup212.AddControl(path182, minRegularity157, modifierMask157, mask181);
            PRIRORA.AssignerGroups.ControlGroup controlGroup213 = controlGroup207;
            string path183 = "Pan.LfeGain";
            AssignerRegularity? minRegularity158 = null;
            int? modifierMask158 = null;
            int? mask182 = null;
            controlGroup213.AddControl(path183, minRegularity158, modifierMask158, mask182);
            PRIRORA.AssignerGroups.ControlGroup controlGroup214 = controlGroup207;
            string path184 = "Pan.LeftRightLabel";
            AssignerRegularity? minRegularity159 = null;
            int? modifierMask159 = null;
            int? mask183 = null;
            controlGroup214.AddControl(path184, minRegularity159, modifierMask159, mask183);
            PRIRORA.AssignerGroups.ControlGroup controlGroup215 = controlGroup207;
            string path185 = "Pan.WidthLabel";
            AssignerRegularity? minRegularity160 = null;
            int? modifierMask160 = null;
            int? mask184 = null;
            controlGroup215.AddControl(path185, minRegularity160, modifierMask160, mask184);
            PRIRORA.AssignerGroups.ControlGroup controlGroup216 = controlGroup207;
            string path186 = "Pan.DivergenceLabel";
            AssignerRegularity? minRegularity161 = null;
            int? modifierMask161 = null;
            int? mask185 = null;
            controlGroup216.AddControl(path186, minRegularity161, modifierMask161, mask185);
            PRIRORA.AssignerGroups.ControlGroup controlGroup217 = controlGroup207;
            string path187 = "Pan.FrontRearLabel";
            AssignerRegularity? minRegularity162 = null;
            int? modifierMask162 = null;
            int? mask186 = null;
            controlGroup217.AddControl(path187, minRegularity162, modifierMask162, mask186);
            PRIRORA.AssignerGroups.ControlGroup controlGroup218 = controlGroup207;
            string path188 = "Pan.DepthLabel";
            AssignerRegularity? minRegularity163 = null;
            int? modifierMask163 = null;
            int? mask187 = null;
            controlGroup218.AddControl(path188, minRegularity163, modifierMask163, mask187);
            PRIRORA.AssignerGroups.ControlGroup controlGroup219 = controlGroup207;
            string path189 = "Pan.LfeGainLabel";
            AssignerRegularity? minRegularity164 = null;
            int? modifierMask164 = null;
            int? mask188 = null;
            controlGroup219.AddControl(path189, minRegularity164, modifierMask164, mask188);
            PRIRORA.AssignerGroups.ControlGroup controlGroup220 = controlGroup207;
            string path190 = "Pan.PanReset";
            AssignerRegularity? minRegularity165 = null;
            int? modifierMask165 = null;
            int? mask189 = null;
            controlGroup220.AddControl(path190, minRegularity165, modifierMask165, mask189);
            PRIRORA.AssignerGroups.ControlGroup controlGroup221 = controlGroup207;
            string path191 = "Pan.PanFeedLfeOnly";
            AssignerRegularity? minRegularity166 = null;
            int? modifierMask166 = null;
            int? mask190 = null;
            controlGroup221.AddControl(path191, minRegularity166, modifierMask166, mask190);
            PRIRORA.AssignerGroups.ControlGroup controlGroup222 = controlGroup207;
            // The four graph controls cover LeftRight, Width, FrontRear and Depth only; Divergence
            // and LfeGain have no graph. The three pan-to buttons follow and close the group.
            string path192 = "Pan.GraphLeftRight";
            AssignerRegularity? minRegularity167 = null;
            int? modifierMask167 = null;
            int? mask191 = null;
            controlGroup222.AddControl(path192, minRegularity167, modifierMask167, mask191);
            PRIRORA.AssignerGroups.ControlGroup controlGroup223 = controlGroup207;
            string path193 = "Pan.GraphWidth";
            AssignerRegularity? minRegularity168 = null;
            int? modifierMask168 = null;
            int? mask192 = null;
            controlGroup223.AddControl(path193, minRegularity168, modifierMask168, mask192);
            PRIRORA.AssignerGroups.ControlGroup controlGroup224 = controlGroup207;
            string path194 = "Pan.GraphFrontRear";
            AssignerRegularity? minRegularity169 = null;
            int? modifierMask169 = null;
            int? mask193 = null;
            controlGroup224.AddControl(path194, minRegularity169, modifierMask169, mask193);
            PRIRORA.AssignerGroups.ControlGroup controlGroup225 = controlGroup207;
            string path195 = "Pan.GraphDepth";
            AssignerRegularity? minRegularity170 = null;
            int? modifierMask170 = null;
            int? mask194 = null;
            controlGroup225.AddControl(path195, minRegularity170, modifierMask170, mask194);
            PRIRORA.AssignerGroups.ControlGroup controlGroup226 = controlGroup207;
            string path196 = "Pan.PanToLeft";
            AssignerRegularity? minRegularity171 = null;
            int? modifierMask171 = null;
            int? mask195 = null;
            controlGroup226.AddControl(path196, minRegularity171, modifierMask171, mask195);
            PRIRORA.AssignerGroups.ControlGroup controlGroup227 = controlGroup207;
            string path197 = "Pan.PanToCentre";
            AssignerRegularity? minRegularity172 = null;
            int? modifierMask172 = null;
            int? mask196 = null;
            controlGroup227.AddControl(path197, minRegularity172, modifierMask172, mask196);
            PRIRORA.AssignerGroups.ControlGroup controlGroup228 = controlGroup207;
            string path198 = "Pan.PanToRight";
            AssignerRegularity? minRegularity173 = null;
            int? modifierMask173 = null;
            int? mask197 = null;
            controlGroup228.AddControl(path198, minRegularity173, modifierMask173, mask197);
            // ChannelInputDetails.AB gets no controls directly. It holds two child groups,
            // SourceAIn and SourceBIn, each attached before its two controls are added. The domain
            // strings contain dots even though the group hangs directly off the root.
            PRIRORA.AssignerGroups.ControlGroup sourceGroup = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("ChannelInputDetails.AB", 0));
            rootGroup.AddControlGroup(sourceGroup);
            PRIRORA.AssignerGroups.ControlGroup sourceAGroup = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("ChannelInputDetails.SourceAIn", 0));
            sourceGroup.AddControlGroup(sourceAGroup);
            PRIRORA.AssignerGroups.ControlGroup controlGroup229 = sourceAGroup;
            string path199 = "ChannelInput.SourceAIn";
            AssignerRegularity? minRegularity174 = null;
            int? modifierMask174 = null;
            int? mask198 = null;
            controlGroup229.AddControl(path199, minRegularity174, modifierMask174, mask198);
            PRIRORA.AssignerGroups.ControlGroup controlGroup230 = sourceAGroup;
            string path200 = "ChannelInput.PreTrimSoloA";
            AssignerRegularity? minRegularity175 = null;
            int? modifierMask175 = null;
            int? mask199 = null;
            controlGroup230.AddControl(path200, minRegularity175, modifierMask175, mask199);
            // The B source mirrors the A source: an in control plus a pre-trim solo, with the
            // letter in both the domain and the path.
            PRIRORA.AssignerGroups.ControlGroup sourceBGroup = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("ChannelInputDetails.SourceBIn", 0));
            sourceGroup.AddControlGroup(sourceBGroup);
            PRIRORA.AssignerGroups.ControlGroup controlGroup231 = sourceBGroup;
            string path201 = "ChannelInput.SourceBIn";
            AssignerRegularity? minRegularity176 = null;
            int? modifierMask176 = null;
            int? mask200 = null;
            controlGroup231.AddControl(path201, minRegularity176, modifierMask176, mask200);
            PRIRORA.AssignerGroups.ControlGroup controlGroup232 = sourceBGroup;
            string path202 = "ChannelInput.PreTrimSoloB";
            AssignerRegularity? minRegularity177 = null;
            int? modifierMask177 = null;
            int? mask201 = null;
            controlGroup232.AddControl(path202, minRegularity177, modifierMask177, mask201);
            // The Digital group holds ten "ChannelInput."-prefixed controls. They are trim with
            // its label and solo, polarity, three mono modes, left-right reverse, and balance with
            // its display.
            PRIRORA.AssignerGroups.ControlGroup controlGroup233 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("ChannelInputDetails.Digital", 0));
            rootGroup.AddControlGroup(controlGroup233);
            PRIRORA.AssignerGroups.ControlGroup controlGroup234 = controlGroup233;
            string path203 = "ChannelInput.Trim";
            AssignerRegularity? minRegularity178 = null;
            int? modifierMask178 = null;
            int? mask202 = null;
            controlGroup234.AddControl(path203, minRegularity178, modifierMask178, mask202);
            PRIRORA.AssignerGroups.ControlGroup controlGroup235 = controlGroup233;
            string path204 = "ChannelInput.TrimLabel";
            AssignerRegularity? minRegularity179 = null;
            int? modifierMask179 = null;
            int? mask203 = null;
            controlGroup235.AddControl(path204, minRegularity179, modifierMask179, mask203);
            PRIRORA.AssignerGroups.ControlGroup controlGroup236 = controlGroup233;
            string path205 = "ChannelInput.TrimSolo";
            AssignerRegularity? minRegularity180 = null;
            int? modifierMask180 = null;
            int? mask204 = null;
            controlGroup236.AddControl(path205, minRegularity180, modifierMask180, mask204);
            PRIRORA.AssignerGroups.ControlGroup controlGroup237 = controlGroup233;
            string path206 = "ChannelInput.Polarity";
            AssignerRegularity? minRegularity181 = null;
            int? modifierMask181 = null;
            int? mask205 = null;
            controlGroup237.AddControl(path206, minRegularity181, modifierMask181, mask205);
            PRIRORA.AssignerGroups.ControlGroup controlGroup238 = controlGroup233;
            string path207 = "ChannelInput.MonoLeft";
            AssignerRegularity? minRegularity182 = null;
            int? modifierMask182 = null;
            int? mask206 = null;
            controlGroup238.AddControl(path207, minRegularity182, modifierMask182, mask206);
            PRIRORA.AssignerGroups.ControlGroup controlGroup239 = controlGroup233;
            string path208 = "ChannelInput.MonoRight";
            AssignerRegularity? minRegularity183 = null;
            int? modifierMask183 = null;
            int? mask207 = null;
            controlGroup239.AddControl(path208, minRegularity183, modifierMask183, mask207);
            PRIRORA.AssignerGroups.ControlGroup controlGroup240 = controlGroup233;
            string path209 = "ChannelInput.MonoLeftAndRight";
            AssignerRegularity? minRegularity184 = null;
            int? modifierMask184 = null;
            int? mask208 = null;
            controlGroup240.AddControl(path209, minRegularity184, modifierMask184, mask208);
            PRIRORA.AssignerGroups.ControlGroup controlGroup241 = controlGroup233;
            string path210 = "ChannelInput.LeftRightReverse";
            AssignerRegularity? minRegularity185 = null;
            int? modifierMask185 = null;
            int? mask209 = null;
            controlGroup241.AddControl(path210, minRegularity185, modifierMask185, mask209);
            PRIRORA.AssignerGroups.ControlGroup controlGroup242 = controlGroup233;
            string path211 = "ChannelInput.Balance";
            AssignerRegularity? minRegularity186 = null;
            int? modifierMask186 = null;
            int? mask210 = null;
            controlGroup242.AddControl(path211, minRegularity186, modifierMask186, mask210);
            PRIRORA.AssignerGroups.ControlGroup controlGroup243 = controlGroup233;
            string path212 = "ChannelInput.BalanceDisplay";
            AssignerRegularity? minRegularity187 = null;
            int? modifierMask187 = null;
            int? mask211 = null;
            controlGroup243.AddControl(path212, minRegularity187, modifierMask187, mask211);
            // The PerSource group holds eleven more "ChannelInput."-prefixed controls covering
            // gain, pad, phantom power, gain sharing, attention, family, audition, mic and
            // HpfLimiter. It shares the path prefix with the Digital group but is a separate
            // sibling under the root.
            PRIRORA.AssignerGroups.ControlGroup controlGroup244 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("ChannelInputDetails.PerSource", 0));
            rootGroup.AddControlGroup(controlGroup244);
            PRIRORA.AssignerGroups.ControlGroup controlGroup245 = controlGroup244;
            string path213 = "ChannelInput.Gain";
            AssignerRegularity? minRegularity188 = null;
            int? modifierMask188 = null;
            int? mask212 = null;
            controlGroup245.AddControl(path213, minRegularity188, modifierMask188, mask212);
            PRIRORA.AssignerGroups.ControlGroup controlGroup246 = controlGroup244;
            string path214 = "ChannelInput.GainLabel";
            AssignerRegularity? minRegularity189 = null;
            int? modifierMask189 = null;
            int? mask213 = null;
            controlGroup246.AddControl(path214, minRegularity189, modifierMask189, mask213);
            PRIRORA.AssignerGroups.ControlGroup controlGroup247 = controlGroup244;
            string path215 = "ChannelInput.Pad";
            AssignerRegularity? minRegularity190 = null;
            int? modifierMask190 = null;
            int? mask214 = null;
            controlGroup247.AddControl(path215, minRegularity190, modifierMask190, mask214);
            PRIRORA.AssignerGroups.ControlGroup controlGroup248 = controlGroup244;
            string path216 = "ChannelInput.PhantomPower";
            AssignerRegularity? minRegularity191 = null;
            int? modifierMask191 = null;
            int? mask215 = null;
            controlGroup248.AddControl(path216, minRegularity191, modifierMask191, mask215);
            PRIRORA.AssignerGroups.ControlGroup controlGroup249 = controlGroup244;
            string path217 = "ChannelInput.GainShare";
            AssignerRegularity? minRegularity192 = null;
            int? modifierMask192 = null;
            int? mask216 = null;
            controlGroup249.AddControl(path217, minRegularity192, modifierMask192, mask216);
            PRIRORA.AssignerGroups.ControlGroup controlGroup250 = controlGroup244;
            string path218 = "ChannelInput.Attention";
            AssignerRegularity? minRegularity193 = null;
            int? modifierMask193 = null;
            int? mask217 = null;
            controlGroup250.AddControl(path218, minRegularity193, modifierMask193, mask217);
            PRIRORA.AssignerGroups.ControlGroup controlGroup251 = controlGroup244;
            string path219 = "ChannelInput.AttentionClearAll";
            AssignerRegularity? minRegularity194 = null;
            int? modifierMask194 = null;
            int? mask218 = null;
            controlGroup251.AddControl(path219, minRegularity194, modifierMask194, mask218);
            PRIRORA.AssignerGroups.ControlGroup controlGroup252 = controlGroup244;
            string path220 = "ChannelInput.Family";
            AssignerRegularity? minRegularity195 = null;
            int? modifierMask195 = null;
            int? mask219 = null;
            controlGroup252.AddControl(path220, minRegularity195, modifierMask195, mask219);
            PRIRORA.AssignerGroups.ControlGroup controlGroup253 = controlGroup244;
            string path221 = "ChannelInput.Audition";
            AssignerRegularity? minRegularity196 = null;
            int? modifierMask196 = null;
            int? mask220 = null;
            controlGroup253.AddControl(path221, minRegularity196, modifierMask196, mask220);
            PRIRORA.AssignerGroups.ControlGroup controlGroup254 = controlGroup244;
            string path222 = "ChannelInput.Mic";
            AssignerRegularity? minRegularity197 = null;
            int? modifierMask197 = null;
            int? mask221 = null;
            controlGroup254.AddControl(path222, minRegularity197, modifierMask197, mask221);
            PRIRORA.AssignerGroups.ControlGroup controlGroup255 = controlGroup244;
            string path223 = "ChannelInput.HpfLimiter";
            AssignerRegularity? minRegularity198 = null;
            int? modifierMask198 = null;
            int? mask222 = null;
            controlGroup255.AddControl(path223, minRegularity198, modifierMask198, mask222);

            // The loop below uses a hard-coded bound of 2 rather than strArray1.Length. Adding a
            // third letter here would be ignored unless the bound changes too, and removing one
            // would make strArray1[index2] throw IndexOutOfRangeException.
            string[] strArray1 = new string[2]
          {
          "A",
          "B"
          };
            for (int index2 = 0; index2 < 2; ++index2)
            {
                // Each talkback letter gets its own root-level group. The domain joins the name
                // and letter with no separator, giving "TalkbackInputDetailsA", while the paths
                // put dots around the letter, as in "TalkbackInput.A.InOut".
                PRIRORA.AssignerGroups.ControlGroup controlGroup256 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("TalkbackInputDetails" + strArray1[index2], 0));
                rootGroup.AddControlGroup(controlGroup256);
                PRIRORA.AssignerGroups.ControlGroup controlGroup257 = controlGroup256;
                // Each letter registers 18 controls, so the loop adds 36 in all. The list
                // resembles the channel input's but has HighSensitivity, HpfIn and Limiter where
                // the channel input has the single HpfLimiter.
                string path224 = "TalkbackInput." + strArray1[index2] + ".InOut";
                AssignerRegularity? minRegularity199 = null;
                int? modifierMask199 = null;
                int? mask223 = null;
                controlGroup257.AddControl(path224, minRegularity199, modifierMask199, mask223);
                PRIRORA.AssignerGroups.ControlGroup controlGroup258 = controlGroup256;
                string path225 = "TalkbackInput." + strArray1[index2] + ".Trim";
                AssignerRegularity? minRegularity200 = null;
                int? modifierMask200 = null;
                int? mask224 = null;
                controlGroup258.AddControl(path225, minRegularity200, modifierMask200, mask224);
                PRIRORA.AssignerGroups.ControlGroup controlGroup259 = controlGroup256;
                string path226 = "TalkbackInput." + strArray1[index2] + ".TrimDisplay";
                AssignerRegularity? minRegularity201 = null;
                int? modifierMask201 = null;
                int? mask225 = null;
                controlGroup259.AddControl(path226, minRegularity201, modifierMask201, mask225);
                PRIRORA.AssignerGroups.ControlGroup controlGroup260 = controlGroup256;
                string path227 = "TalkbackInput." + strArray1[index2] + ".TrimSolo";
                AssignerRegularity? minRegularity202 = null;
                int? modifierMask202 = null;
                int? mask226 = null;
                controlGroup260.AddControl(path227, minRegularity202, modifierMask202, mask226);
                PRIRORA.AssignerGroups.ControlGroup controlGroup261 = controlGroup256;
                string path228 = "TalkbackInput." + strArray1[index2] + ".Polarity";
                AssignerRegularity? minRegularity203 = null;
                int? modifierMask203 = null;
                int? mask227 = null;
                controlGroup261.AddControl(path228, minRegularity203, modifierMask203, mask227);
                PRIRORA.AssignerGroups.ControlGroup controlGroup262 = controlGroup256;
                string path229 = "TalkbackInput." + strArray1[index2] + ".Gain";
                AssignerRegularity? minRegularity204 = null;
                int? modifierMask204 = null;
                int? mask228 = null;
                controlGroup262.AddControl(path229, minRegularity204, modifierMask204, mask228);
                PRIRORA.AssignerGroups.ControlGroup controlGroup263 = controlGroup256;
                string path230 = "TalkbackInput." + strArray1[index2] + ".GainDisplay";
                AssignerRegularity? minRegularity205 = null;
                int? modifierMask205 = null;
                int? mask229 = null;
                controlGroup263.AddControl(path230, minRegularity205, modifierMask205, mask229);
                PRIRORA.AssignerGroups.ControlGroup controlGroup264 = controlGroup256;
                string path231 = "TalkbackInput." + strArray1[index2] + ".GainShare";
                AssignerRegularity? minRegularity206 = null;
                int? modifierMask206 = null;
                int? mask230 = null;
                controlGroup264.AddControl(path231, minRegularity206, modifierMask206, mask230);
                PRIRORA.AssignerGroups.ControlGroup controlGroup265 = controlGroup256;
                string path232 = "TalkbackInput." + strArray1[index2] + ".HighSensitivity";
                AssignerRegularity? minRegularity207 = null;
                int? modifierMask207 = null;
                int? mask231 = null;
                controlGroup265.AddControl(path232, minRegularity207, modifierMask207, mask231);
                PRIRORA.AssignerGroups.ControlGroup controlGroup266 = controlGroup256;
                string path233 = "TalkbackInput." + strArray1[index2] + ".Pad";
                AssignerRegularity? minRegularity208 = null;
                int? modifierMask208 = null;
                int? mask232 = null;
                controlGroup266.AddControl(path233, minRegularity208, modifierMask208, mask232);
                PRIRORA.AssignerGroups.ControlGroup controlGroup267 = controlGroup256;
                string path234 = "TalkbackInput." + strArray1[index2] + ".HpfIn";
                AssignerRegularity? minRegularity209 = null;
                int? modifierMask209 = null;
                int? mask233 = null;
                controlGroup267.AddControl(path234, minRegularity209, modifierMask209, mask233);
                PRIRORA.AssignerGroups.ControlGroup controlGroup268 = controlGroup256;
                string path235 = "TalkbackInput." + strArray1[index2] + ".PhantomPower";
                AssignerRegularity? minRegularity210 = null;
                int? modifierMask210 = null;
                int? mask234 = null;
                controlGroup268.AddControl(path235, minRegularity210, modifierMask210, mask234);
                PRIRORA.AssignerGroups.ControlGroup controlGroup269 = controlGroup256;
                string path236 = "TalkbackInput." + strArray1[index2] + ".Attention";
                AssignerRegularity? minRegularity211 = null;
                int? modifierMask211 = null;
                int? mask235 = null;
                controlGroup269.AddControl(path236, minRegularity211, modifierMask211, mask235);
                PRIRORA.AssignerGroups.ControlGroup controlGroup270 = controlGroup256;
                string path237 = "TalkbackInput." + strArray1[index2] + ".AttentionClearAll";
                AssignerRegularity? minRegularity212 = null;
                int? modifierMask212 = null;
                int? mask236 = null;
                controlGroup270.AddControl(path237, minRegularity212, modifierMask212, mask236);
                PRIRORA.AssignerGroups.ControlGroup controlGroup271 = controlGroup256;
                string path238 = "TalkbackInput." + strArray1[index2] + ".Family";
                AssignerRegularity? minRegularity213 = null;
                int? modifierMask213 = null;
                int? mask237 = null;
                controlGroup271.AddControl(path238, minRegularity213, modifierMask213, mask237);
                PRIRORA.AssignerGroups.ControlGroup controlGroup272 = controlGroup256;
                string path239 = "TalkbackInput." + strArray1[index2] + ".Audition";
                AssignerRegularity? minRegularity214 = null;
                int? modifierMask214 = null;
                int? mask238 = null;
                controlGroup272.AddControl(path239, minRegularity214, modifierMask214, mask238);
                PRIRORA.AssignerGroups.ControlGroup controlGroup273 = controlGroup256;
                string path240 = "TalkbackInput." + strArray1[index2] + ".Limiter";
                AssignerRegularity? minRegularity215 = null;
                int? modifierMask215 = null;
                int? mask239 = null;
                controlGroup273.AddControl(path240, minRegularity215, modifierMask215, mask239);
                PRIRORA.AssignerGroups.ControlGroup controlGroup274 = controlGroup256;
                string path241 = "TalkbackInput." + strArray1[index2] + ".Mic";
                AssignerRegularity? minRegularity216 = null;
                int? modifierMask216 = null;
                int? mask240 = null;
                controlGroup274.AddControl(path241, minRegularity216, modifierMask216, mask240);
            }
            // The solo channel input group ends up with 13 controls: four trim and polarity
            // controls, six external selects from the loop, and three input-selection controls
            // after it.
            PRIRORA.AssignerGroups.ControlGroup controlGroup275 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SoloChanInputDetails", 0));
            rootGroup.AddControlGroup(controlGroup275);
            PRIRORA.AssignerGroups.ControlGroup controlGroup276 = controlGroup275;
            string path242 = "SoloChanInput.Trim";
            AssignerRegularity? minRegularity217 = null;
            int? modifierMask217 = null;
            int? mask241 = null;
            controlGroup276.AddControl(path242, minRegularity217, modifierMask217, mask241);
            PRIRORA.AssignerGroups.ControlGroup controlGroup277 = controlGroup275;
            string path243 = "SoloChanInput.TrimDisplay";
            AssignerRegularity? minRegularity218 = null;
            int? modifierMask218 = null;
            int? mask242 = null;
            controlGroup277.AddControl(path243, minRegularity218, modifierMask218, mask242);
            PRIRORA.AssignerGroups.ControlGroup controlGroup278 = controlGroup275;
            string path244 = "SoloChanInput.TrimSolo";
            AssignerRegularity? minRegularity219 = null;
            int? modifierMask219 = null;
            int? mask243 = null;
            controlGroup278.AddControl(path244, minRegularity219, modifierMask219, mask243);
            PRIRORA.AssignerGroups.ControlGroup controlGroup279 = controlGroup275;
            string path245 = "SoloChanInput.Polarity";
            AssignerRegularity? minRegularity220 = null;
            int? modifierMask220 = null;
            int? mask244 = null;
            controlGroup279.AddControl(path245, minRegularity220, modifierMask220, mask244);
            // The loop runs from 1 to 6 inclusive, so index3.ToString() yields the digits "1" to
            // "6" and the paths run from "SoloChanInput.SelExt1" to "SoloChanInput.SelExt6". Every
            // one is added directly to the solo input group.
            for (int index3 = 1; index3 <= 6; ++index3)
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup281 = controlGroup275;
                string path246 = "SoloChanInput.SelExt" + index3.ToString();
                AssignerRegularity? minRegularity221 = null;
                int? modifierMask221 = null;
                int? mask245 = null;
                controlGroup281.AddControl(path246, minRegularity221, modifierMask221, mask245);
            }
            // These three controls are added after the loop, so they follow the six external
            // selects in registration order.
            PRIRORA.AssignerGroups.ControlGroup controlGroup283 = controlGroup275;
            string path247 = "SoloChanInput.ExtInputSelect";
            AssignerRegularity? minRegularity222 = null;
            int? modifierMask222 = null;
            int? mask246 = null;
            controlGroup283.AddControl(path247, minRegularity222, modifierMask222, mask246);
            PRIRORA.AssignerGroups.ControlGroup controlGroup285 = controlGroup275;
            string path248 = "SoloChanInput.DirectInputSum";
            AssignerRegularity? minRegularity223 = null;
            int? modifierMask223 = null;
            int? mask247 = null;
            controlGroup285.AddControl(path248, minRegularity223, modifierMask223, mask247);
            PRIRORA.AssignerGroups.ControlGroup controlGroup287 = controlGroup275;
            string path249 = "SoloChanInput.DefaultInputSelect";
            AssignerRegularity? minRegularity224 = null;
            int? modifierMask224 = null;
            int? mask248 = null;
            controlGroup287.AddControl(path249, minRegularity224, modifierMask224, mask248);
            // MGDetails receives one indexed subgroup per loop pass and then a single Safe
            // subgroup. It gets no controls of its own.
            PRIRORA.AssignerGroups.ControlGroup controlGroup288 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("MGDetails", 0));
            rootGroup.AddControlGroup(controlGroup288);

            // The bound is the member outputCollection, inclusive and starting at 1. For example,
            // a value of 3 makes subgroups with GenerateDomain("MGDetailGroup", 1), 2 and 3, which
            // is 12 controls. Every subgroup registers the same four paths, so only the domain
            // index separates them.
            for (int index4 = 1; index4 <= outputCollection; ++index4)
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup289 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("MGDetailGroup", index4));
                controlGroup288.AddControlGroup(controlGroup289);
                PRIRORA.AssignerGroups.ControlGroup controlGroup290 = controlGroup289;
                string path250 = "MGDetails.SelectButton";
                AssignerRegularity? minRegularity225 = null;
                int? modifierMask225 = null;
                int? mask249 = null;
                controlGroup290.AddControl(path250, minRegularity225, modifierMask225, mask249);
                PRIRORA.AssignerGroups.ControlGroup controlGroup291 = controlGroup289;
                string path251 = "MGDetails.Name";
                AssignerRegularity? minRegularity226 = null;
                int? modifierMask226 = null;
                int? mask250 = null;
                controlGroup291.AddControl(path251, minRegularity226, modifierMask226, mask250);
                PRIRORA.AssignerGroups.ControlGroup controlGroup292 = controlGroup289;
                string path252 = "MGDetails.InOutButton";
                AssignerRegularity? minRegularity227 = null;
                int? modifierMask227 = null;
                int? mask251 = null;
                controlGroup292.AddControl(path252, minRegularity227, modifierMask227, mask251);
                PRIRORA.AssignerGroups.ControlGroup controlGroup293 = controlGroup289;
                string path253 = "MGDetails.ButtonLabel";
                AssignerRegularity? minRegularity228 = null;
                int? modifierMask228 = null;
                int? mask252 = null;
                controlGroup293.AddControl(path253, minRegularity228, modifierMask228, mask252);
            }
            // The Safe subgroup is attached after the loop, so it follows every indexed subgroup
            // among MGDetails' children. Its four paths add a "Safe." prefix to the same four
            // names used in each indexed subgroup.
            PRIRORA.AssignerGroups.ControlGroup controlGroup294 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("MGDetails.Safe", 0));
            controlGroup288.AddControlGroup(controlGroup294);
            PRIRORA.AssignerGroups.ControlGroup controlGroup295 = controlGroup294;
            string path254 = "Safe.MGDetails.SelectButton";
            AssignerRegularity? minRegularity229 = null;
            int? modifierMask229 = null;
            int? mask253 = null;
            controlGroup295.AddControl(path254, minRegularity229, modifierMask229, mask253);
            PRIRORA.AssignerGroups.ControlGroup controlGroup296 = controlGroup294;
            string path255 = "Safe.MGDetails.Name";
            AssignerRegularity? minRegularity230 = null;
            int? modifierMask230 = null;
            int? mask254 = null;
            controlGroup296.AddControl(path255, minRegularity230, modifierMask230, mask254);
            PRIRORA.AssignerGroups.ControlGroup controlGroup297 = controlGroup294;
            string path256 = "Safe.MGDetails.InOutButton";
            AssignerRegularity? minRegularity231 = null;
            int? modifierMask231 = null;
            int? mask255 = null;
            controlGroup297.AddControl(path256, minRegularity231, modifierMask231, mask255);
            PRIRORA.AssignerGroups.ControlGroup controlGroup298 = controlGroup294;
            string path257 = "Safe.MGDetails.ButtonLabel";
            AssignerRegularity? minRegularity232 = null;
            int? modifierMask232 = null;
            int? mask256 = null;
            controlGroup298.AddControl(path257, minRegularity232, modifierMask232, mask256);
            // VCADetails follows the MGDetails pattern: indexed subgroups from a loop, then
            // controls added after the loop.
            PRIRORA.AssignerGroups.ControlGroup controlGroup299 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("VCADetails", 0));
            rootGroup.AddControlGroup(controlGroup299);

            // The bound is the member addressPosition, inclusive from 1. Each pass attaches
            // GenerateDomain("VCADetailGroup", index5) with the same four "VCADetails." paths.
            // With a value of 0 or below, the loop never runs and VCADetails keeps only the three
            // controls added next.
            for (int index5 = 1; index5 <= addressPosition; ++index5)
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup300 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("VCADetailGroup", index5));
                controlGroup299.AddControlGroup(controlGroup300);
                PRIRORA.AssignerGroups.ControlGroup controlGroup301 = controlGroup300;
                string path258 = "VCADetails.SelectButton";
                AssignerRegularity? minRegularity233 = null;
                int? modifierMask233 = null;
                int? mask257 = null;
                controlGroup301.AddControl(path258, minRegularity233, modifierMask233, mask257);
                PRIRORA.AssignerGroups.ControlGroup controlGroup302 = controlGroup300;
                string path259 = "VCADetails.Name";
                AssignerRegularity? minRegularity234 = null;
                int? modifierMask234 = null;
                int? mask258 = null;
                controlGroup302.AddControl(path259, minRegularity234, modifierMask234, mask258);
                PRIRORA.AssignerGroups.ControlGroup controlGroup303 = controlGroup300;
                string path260 = "VCADetails.InOutButton";
                AssignerRegularity? minRegularity235 = null;
                int? modifierMask235 = null;
                int? mask259 = null;
                controlGroup303.AddControl(path260, minRegularity235, modifierMask235, mask259);
                PRIRORA.AssignerGroups.ControlGroup controlGroup304 = controlGroup300;
                string path261 = "VCADetails.ButtonLabel";
                AssignerRegularity? minRegularity236 = null;
                int? modifierMask236 = null;
                int? mask260 = null;
                controlGroup304.AddControl(path261, minRegularity236, modifierMask236, mask260);
            }
            // These three paging controls are added to VCADetails itself, not to an indexed
            // subgroup. They therefore sit beside the subgroups whatever addressPosition holds.
            PRIRORA.AssignerGroups.ControlGroup controlGroup305 = controlGroup299;
            string path262 = "VcaBayPagesInput";
            AssignerRegularity? minRegularity237 = null;
            int? modifierMask237 = null;
            int? mask261 = null;
            controlGroup305.AddControl(path262, minRegularity237, modifierMask237, mask261);
            PRIRORA.AssignerGroups.ControlGroup controlGroup306 = controlGroup299;
            string path263 = "VcaBayPaging";
            AssignerRegularity? minRegularity238 = null;
            int? modifierMask238 = null;
            int? mask262 = null;
            controlGroup306.AddControl(path263, minRegularity238, modifierMask238, mask262);
            PRIRORA.AssignerGroups.ControlGroup controlGroup307 = controlGroup299;
            string path264 = "VcaMaxPaths";
            AssignerRegularity? minRegularity239 = null;
            int? modifierMask239 = null;
            int? mask263 = null;
            controlGroup307.AddControl(path264, minRegularity239, modifierMask239, mask263);
            // FaderControl is a flat group of 17 controls added in this order: gain, reset, dim,
            // SIP, solo and mute, solo values, feed-point cycling, and auto solo dim.
            PRIRORA.AssignerGroups.ControlGroup faderControl = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("FaderControl", 0));
            rootGroup.AddControlGroup(faderControl);
            PRIRORA.AssignerGroups.ControlGroup controlGroup308 = faderControl;
            string path265 = "FaderControl.GainValue";
            AssignerRegularity? minRegularity240 = null;
            int? modifierMask240 = null;
            int? mask264 = null;
            controlGroup308.AddControl(path265, minRegularity240, modifierMask240, mask264);
            PRIRORA.AssignerGroups.ControlGroup controlGroup309 = faderControl;
            string path266 = "FaderControl.Gain";
            AssignerRegularity? minRegularity241 = null;
            int? modifierMask241 = null;
            int? mask265 = null;
            controlGroup309.AddControl(path266, minRegularity241, modifierMask241, mask265);
            PRIRORA.AssignerGroups.ControlGroup controlGroup310 = faderControl;
            string path267 = "FaderControl.SelectGain";
            AssignerRegularity? minRegularity242 = null;
            int? modifierMask242 = null;
            int? mask266 = null;
            controlGroup310.AddControl(path267, minRegularity242, modifierMask242, mask266);
            PRIRORA.AssignerGroups.ControlGroup controlGroup311 = faderControl;
            string path268 = "FaderControl.ResetButton";
            AssignerRegularity? minRegularity243 = null;
            int? modifierMask243 = null;
            int? mask267 = null;
            controlGroup311.AddControl(path268, minRegularity243, modifierMask243, mask267);
            PRIRORA.AssignerGroups.ControlGroup controlGroup312 = faderControl;
            string path269 = "FaderControl.DimLevel";
            AssignerRegularity? minRegularity244 = null;
            int? modifierMask244 = null;
            int? mask268 = null;
            controlGroup312.AddControl(path269, minRegularity244, modifierMask244, mask268);
            PRIRORA.AssignerGroups.ControlGroup controlGroup313 = faderControl;
            string path270 = "FaderControl.DimValue";
            AssignerRegularity? minRegularity245 = null;
            int? modifierMask245 = null;
            int? mask269 = null;
            controlGroup313.AddControl(path270, minRegularity245, modifierMask245, mask269);
            PRIRORA.AssignerGroups.ControlGroup controlGroup314 = faderControl;
            string path271 = "FaderControl.DimPanelSwitch";
            AssignerRegularity? minRegularity246 = null;
            int? modifierMask246 = null;
            int? mask270 = null;
            controlGroup314.AddControl(path271, minRegularity246, modifierMask246, mask270);
            PRIRORA.AssignerGroups.ControlGroup controlGroup315 = faderControl;
            string path272 = "FaderControl.SipIso";
            AssignerRegularity? minRegularity247 = null;
            int? modifierMask247 = null;
            int? mask271 = null;
            controlGroup315.AddControl(path272, minRegularity247, modifierMask247, mask271);
            PRIRORA.AssignerGroups.ControlGroup controlGroup316 = faderControl;
            string path273 = "FaderControl.Sip";
            AssignerRegularity? minRegularity248 = null;
            int? modifierMask248 = null;
            int? mask272 = null;
            controlGroup316.AddControl(path273, minRegularity248, modifierMask248, mask272);
            PRIRORA.AssignerGroups.ControlGroup controlGroup317 = faderControl;
            // The solo and mute block registers Solo, Mute and MuteSafe. It is followed by
            // separate value and feed-point-cycling controls for solo 1 and solo 2.
            string path274 = "FaderControl.Solo";
            AssignerRegularity? minRegularity249 = null;
            int? modifierMask249 = null;
            int? mask273 = null;
            controlGroup317.AddControl(path274, minRegularity249, modifierMask249, mask273);
            PRIRORA.AssignerGroups.ControlGroup controlGroup318 = faderControl;
            string path275 = "FaderControl.Mute";
            AssignerRegularity? minRegularity250 = null;
            int? modifierMask250 = null;
            int? mask274 = null;
            controlGroup318.AddControl(path275, minRegularity250, modifierMask250, mask274);
            PRIRORA.AssignerGroups.ControlGroup controlGroup319 = faderControl;
            string path276 = "FaderControl.MuteSafe";
            AssignerRegularity? minRegularity251 = null;
            int? modifierMask251 = null;
            int? mask275 = null;
            controlGroup319.AddControl(path276, minRegularity251, modifierMask251, mask275);
            PRIRORA.AssignerGroups.ControlGroup controlGroup320 = faderControl;
            string path277 = "FaderControl.Solo1Value";
            AssignerRegularity? minRegularity252 = null;
            int? modifierMask252 = null;
            int? mask276 = null;
            controlGroup320.AddControl(path277, minRegularity252, modifierMask252, mask276);
            PRIRORA.AssignerGroups.ControlGroup controlGroup321 = faderControl;
            string path278 = "FaderControl.Solo2Value";
            AssignerRegularity? minRegularity253 = null;
            int? modifierMask253 = null;
            int? mask277 = null;
            controlGroup321.AddControl(path278, minRegularity253, modifierMask253, mask277);
            PRIRORA.AssignerGroups.ControlGroup controlGroup322 = faderControl;
            string path279 = "FaderControl.CycleSolo1FeedPoint";
            AssignerRegularity? minRegularity254 = null;
            int? modifierMask254 = null;
            int? mask278 = null;
            controlGroup322.AddControl(path279, minRegularity254, modifierMask254, mask278);
            PRIRORA.AssignerGroups.ControlGroup controlGroup323 = faderControl;
            string path280 = "FaderControl.CycleSolo2FeedPoint";
            AssignerRegularity? minRegularity255 = null;
            int? modifierMask255 = null;
            int? mask279 = null;
            controlGroup323.AddControl(path280, minRegularity255, modifierMask255, mask279);
            PRIRORA.AssignerGroups.ControlGroup controlGroup324 = faderControl;
            string path281 = "FaderControl.FaderAutoSoloDim";
            AssignerRegularity? minRegularity256 = null;
            int? modifierMask256 = null;
            int? mask280 = null;
            controlGroup324.AddControl(path281, minRegularity256, modifierMask256, mask280);
            // SsRalvodorControl holds two controls, "SsRalvodorControl.PathRalvodor" and
            // "SsRalvodorControl.PathColour", both prefixed with the group's own domain name.
            PRIRORA.AssignerGroups.ControlGroup controlGroup325 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain("SsRalvodorControl", 0));
            rootGroup.AddControlGroup(controlGroup325);
            PRIRORA.AssignerGroups.ControlGroup controlGroup326 = controlGroup325;
            string path282 = "SsRalvodorControl.PathRalvodor";
            AssignerRegularity? minRegularity257 = null;
            int? modifierMask257 = null;
            int? mask281 = null;
            controlGroup326.AddControl(path282, minRegularity257, modifierMask257, mask281);
            PRIRORA.AssignerGroups.ControlGroup controlGroup327 = controlGroup325;
            string path283 = "SsRalvodorControl.PathColour";
            AssignerRegularity? minRegularity258 = null;
            int? modifierMask258 = null;
            int? mask282 = null;
            controlGroup327.AddControl(path283, minRegularity258, modifierMask258, mask282);

            // Each of the three bus kinds adds two groups directly under the root: "<kind>Details"
            // and then "<kind>Selects". That makes six groups in the order AuxDetails, AuxSelects,
            // StemDetails, StemSelects, MasterDetails, MasterSelects.
            foreach (string str7 in new string[3]
            {
          "Aux",
          "Stem",
          "Master"
            })
            {
                PRIRORA.AssignerGroups.ControlGroup controlGroup328 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain(str7 + "Details", 0));
                rootGroup.AddControlGroup(controlGroup328);
                // The member urlEnabled is the inclusive bound for every kind, so Aux, Stem and
                // Master always get the same number of detail subgroups. For example, a value of 2
                // gives AuxDetailGroup 1 and 2, each with six controls, which is 12 per kind and
                // 36 in all.
                for (int index = 1; index <= urlEnabled; ++index)
                {
                    PRIRORA.AssignerGroups.ControlGroup controlGroup329 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain(str7 + "DetailGroup", index));
                    controlGroup328.AddControlGroup(controlGroup329);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup330 = controlGroup329;
                    // The paths use the singular "Detail" while the group domains use "Details".
                    // With str7 = "Stem" this path is "StemDetail.Format". Every indexed subgroup
                    // of a kind registers the same six paths.
                    string path284 = str7 + "Detail.Format";
                    AssignerRegularity? minRegularity259 = null;
                    int? modifierMask259 = null;
                    int? mask283 = null;
                    controlGroup330.AddControl(path284, minRegularity259, modifierMask259, mask283);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup331 = controlGroup329;
                    string path285 = str7 + "Detail.InButton";
                    AssignerRegularity? minRegularity260 = null;
                    int? modifierMask260 = null;
                    int? mask284 = null;
                    controlGroup331.AddControl(path285, minRegularity260, modifierMask260, mask284);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup332 = controlGroup329;
                    string path286 = str7 + "Detail.Value";
                    AssignerRegularity? minRegularity261 = null;
                    int? modifierMask261 = null;
                    int? mask285 = null;
                    controlGroup332.AddControl(path286, minRegularity261, modifierMask261, mask285);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup333 = controlGroup329;
                    string path287 = str7 + "Detail.ValueDisplay";
                    AssignerRegularity? minRegularity262 = null;
                    int? modifierMask262 = null;
                    int? mask286 = null;
                    controlGroup333.AddControl(path287, minRegularity262, modifierMask262, mask286);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup334 = controlGroup329;
                    string path288 = str7 + "Detail.Title";
                    AssignerRegularity? minRegularity263 = null;
                    int? modifierMask263 = null;
                    int? mask287 = null;
                    controlGroup334.AddControl(path288, minRegularity263, modifierMask263, mask287);
                    PRIRORA.AssignerGroups.ControlGroup controlGroup335 = controlGroup329;
                    string path289 = str7 + "Detail.FuncType";
                    AssignerRegularity? minRegularity264 = null;
                    int? modifierMask264 = null;
                    int? mask288 = null;
                    controlGroup335.AddControl(path289, minRegularity264, modifierMask264, mask288);
                }
                // The Selects group is attached to rootGroup rather than to the Details group of
                // the same kind. It holds seven "Detail.Select" controls and six navigation
                // controls, 13 in all, whatever urlEnabled holds.
                PRIRORA.AssignerGroups.ControlGroup controlGroup336 = new PRIRORA.AssignerGroups.ControlGroup(GenerateDomain(str7 + "Selects", 0));
                rootGroup.AddControlGroup(controlGroup336);
                PRIRORA.AssignerGroups.ControlGroup controlGroup337 = controlGroup336;
                string path290 = str7 + "Detail.SelectGain";
                AssignerRegularity? minRegularity265 = null;
                int? modifierMask265 = null;
                int? mask289 = null;
                controlGroup337.AddControl(path290, minRegularity265, modifierMask265, mask289);
                PRIRORA.AssignerGroups.ControlGroup controlGroup338 = controlGroup336;
                string path291 = str7 + "Detail.SelectPan";
                AssignerRegularity? minRegularity266 = null;
                int? modifierMask266 = null;
                int? mask290 = null;
                controlGroup338.AddControl(path291, minRegularity266, modifierMask266, mask290);
                PRIRORA.AssignerGroups.ControlGroup controlGroup339 = controlGroup336;
                string path292 = str7 + "Detail.SelectDivergence";
                AssignerRegularity? minRegularity267 = null;
                int? modifierMask267 = null;
                int? mask291 = null;
                controlGroup339.AddControl(path292, minRegularity267, modifierMask267, mask291);
                PRIRORA.AssignerGroups.ControlGroup controlGroup340 = controlGroup336;
                string path293 = str7 + "Detail.SelectWidth";
                AssignerRegularity? minRegularity268 = null;
                int? modifierMask268 = null;
                int? mask292 = null;
                controlGroup340.AddControl(path293, minRegularity268, modifierMask268, mask292);
                PRIRORA.AssignerGroups.ControlGroup controlGroup341 = controlGroup336;
                string path294 = str7 + "Detail.SelectFrontRear";
                AssignerRegularity? minRegularity269 = null;
                int? modifierMask269 = null;
                int? mask293 = null;
                controlGroup341.AddControl(path294, minRegularity269, modifierMask269, mask293);
                PRIRORA.AssignerGroups.ControlGroup controlGroup342 = controlGroup336;
                string path295 = str7 + "Detail.SelectDepth";
                AssignerRegularity? minRegularity270 = null;
                int? modifierMask270 = null;
                int? mask294 = null;
                controlGroup342.AddControl(path295, minRegularity270, modifierMask270, mask294);
                PRIRORA.AssignerGroups.ControlGroup controlGroup343 = controlGroup336;
                string path296 = str7 + "Detail.SelectLfeGain";
                AssignerRegularity? minRegularity271 = null;
                int? modifierMask271 = null;
                int? mask295 = null;
                controlGroup343.AddControl(path296, minRegularity271, modifierMask271, mask295);
                PRIRORA.AssignerGroups.ControlGroup controlGroup344 = controlGroup336;
                // The navigation paths use the kind plus "Navigation" instead of "Detail". With
                // str7 = "Master" this path is
                // "MasterNavigation.BusNavigationPanel.FullAndDryPaging". The six navigation
                // entries are the last registrations in the method.
                string path297 = str7 + "Navigation.BusNavigationPanel.FullAndDryPaging";
                AssignerRegularity? minRegularity272 = null;
                int? modifierMask272 = null;
                int? mask296 = null;
                controlGroup344.AddControl(path297, minRegularity272, modifierMask272, mask296);
                PRIRORA.AssignerGroups.ControlGroup controlGroup345 = controlGroup336;
                string path298 = str7 + "Navigation.BusNavigationPanel.FullPagesSelectable";
                AssignerRegularity? minRegularity273 = null;
                int? modifierMask273 = null;
                int? mask297 = null;
                controlGroup345.AddControl(path298, minRegularity273, modifierMask273, mask297);
                PRIRORA.AssignerGroups.ControlGroup controlGroup346 = controlGroup336;
                string path299 = str7 + "Navigation.BusNavigationPanel.DryPagesSelectable";
                AssignerRegularity? minRegularity274 = null;
                int? modifierMask274 = null;
                int? mask298 = null;
                controlGroup346.AddControl(path299, minRegularity274, modifierMask274, mask298);
                PRIRORA.AssignerGroups.ControlGroup controlGroup347 = controlGroup336;
                string path300 = str7 + "Navigation.BusNavigationPanel.FullNumRegulars";
                AssignerRegularity? minRegularity275 = null;
                int? modifierMask275 = null;
                int? mask299 = null;
                controlGroup347.AddControl(path300, minRegularity275, modifierMask275, mask299);
                PRIRORA.AssignerGroups.ControlGroup controlGroup348 = controlGroup336;
                string path301 = str7 + "Navigation.BusNavigationPanel.DryNumRegulars";
                AssignerRegularity? minRegularity276 = null;
                int? modifierMask276 = null;
                int? mask300 = null;
                controlGroup348.AddControl(path301, minRegularity276, modifierMask276, mask300);
                PRIRORA.AssignerGroups.ControlGroup controlGroup349 = controlGroup336;
                string path302 = str7 + "Navigation.BusNavigationPanel.NavigationLabels";
                AssignerRegularity? minRegularity277 = null;
                int? modifierMask277 = null;
                int? mask301 = null;
                controlGroup349.AddControl(path302, minRegularity277, modifierMask277, mask301);
            }
        }


        #endregion


		#endregion
    }
}
