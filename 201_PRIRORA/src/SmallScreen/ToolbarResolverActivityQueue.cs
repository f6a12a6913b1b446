/*
 * Declares the small-screen control tile layout for the assigner. It builds control groups that
 * name each physical control, and function groups that give each control slot its function, its
 * blank form and its test form for every path regularity. It also builds the radio-group and
 * and-switch functions that choose between pages and inserts. The control trees and function trees
 * are built to matching shapes, with the same number and order of entries. Groups built in
 * different methods are tied together only by shared strings, such as "ScreenEncoders",
 * "TrimEncoder" and "InsertAB", and by the static ids. No builder stores what it creates in a
 * field of this class.
 */
namespace SmallScreen
{
    using GUIFramework.Assigner;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Only the three Build overrides are entry points. Each private void builder is called exactly
    /// once, from one of them, while the small id helpers are called many times.
    /// </summary>
    internal class ToolbarResolverActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Id of the on-demand function named for the small-screen Insert A selection. The same
        /// name is the first choice of the InsertAB radio group in BatchBuildImage. The id itself
        /// is placed in the first InsertSelect slot of every two-insert path and inside the
        /// SelectControlTileInsertA and-switch.
        /// </summary>
        internal static readonly NetworkFunctionId firstOutput = new NetworkFunctionId("SelectSmallScreenInsertA", AssignerRegularity.OnDemand, 0, 0, AssignerFunctionLocation.OnDemand);
        /// <summary>
        /// Insert B counterpart of firstOutput. It fills the second InsertSelect slot and the
        /// SelectControlTileInsertB and-switch, and its name is the second InsertAB radio choice.
        /// </summary>
        internal static readonly NetworkFunctionId dataCollection = new NetworkFunctionId("SelectSmallScreenInsertB", AssignerRegularity.OnDemand, 0, 0, AssignerFunctionLocation.OnDemand);

        /// <summary>
        /// Id of the innermost blank encoder function group. DisconnectMemory gives it fifteen
        /// blank child groups, one for each encoder control group built in InsertAddin (six left,
        /// six right, three bottom).
        /// </summary>
        public static readonly FunctionGroupId childVariable = new FunctionGroupId("ControlTileBlankPathEncodersFunctions", AssignerRegularity.Path, 0, 0);
        /// <summary>
        /// Id of the blank sub-page level that wraps childVariable, standing where the
        /// ControlTilePathEncodersSubPage control group stands in the control tree.
        /// </summary>
        public static readonly FunctionGroupId colorID = new FunctionGroupId("ControlTileBlankPathEncodersFunctionsSubPage", AssignerRegularity.Path, 0, 0);

        /// <summary>
        /// Maps each small-screen select function name to the control tile select function it is
        /// paired with. BatchBuildImage turns every entry into an and-switch named
        /// "DetailAndSmallScreen" plus the key. For example "SelectEQ" → "SelectControlTileEQ"
        /// yields "DetailAndSmallScreenSelectEQ", which FormatCondition lists straight after
        /// SelectControlTileEQ. Home has no entry, so its page-selection partner is
        /// GotoSSFavouriteView instead.
        /// </summary>
        private static readonly Dictionary<string, string> lineHandle = new Dictionary<string, string>
        {
            { "SelectInput", "SelectControlTileInput" },
            { "SelectAllPassDelay", "SelectControlTileTime" },
            { "SelectConfig", "SelectControlTileConfig" },
            { "SelectAux", "SelectControlTileAux" },
            { "SelectStem", "SelectControlTileStem" },
            { "SelectMaster", "SelectControlTileMaster" },
            { "SelectFader", "SelectControlTileFaderTB" },
            { "SelectVCA", "SelectControlTileVCA_MG" },
            { "SelectEQ", "SelectControlTileEQ" },
            { "SelectInsertA", "SelectControlTileInsert" },
            { "SelectDynamics", "SelectControlTileDynamics" },
            { "SelectPanner", "SelectControlTilePan" }
        };

        /// <summary>
        /// Regularity given to every control group id in this class, both through EnableBitmap and
        /// in the three indexed encoder loops.
        /// </summary>
        private static readonly AssignerRegularity rootLog = AssignerRegularity.RootBitmap;

        /// <summary>
        /// Builds the three control trees: per-path buttons, screen encoders and page-select
        /// buttons. Each has a function tree of the same shape built in BuildFunctionGroups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            JoinRegistry();
            InsertAddin();
            ClearAssembly();
        }

        /// <summary>
        /// The pairing with the control builders is DisconnectMemory with InsertAddin,
        /// FormatCondition with ClearAssembly, and NavigateMenu with JoinRegistry. The call order
        /// differs from the one in BuildControlGroups, so match trees by name, not by call
        /// position.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            DisconnectMemory();
            FormatCondition();
            NavigateMenu();
        }

        /// <summary>
        /// Everything built here refers by name to slots and groups set up in BuildFunctionGroups,
        /// such as ScreenEncoders, TrimEncoder, InsertAB and the page and insert group names.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            BatchBuildImage();
        }

        /// <summary>
        /// Wraps a name in a control group id at rootLog with both numeric arguments zero. This is
        /// the form used for every control group here that is not indexed.
        /// </summary>
        private ControlGroupId EnableBitmap(string queryHeader)
        {
            return new ControlGroupId(queryHeader, rootLog, 0, 0);
        }

        /// <summary>
        /// Builds the screen encoder control tree four levels deep (Encoders, Page, SubPage,
        /// Encoders) and hangs fifteen indexed encoder groups off the last level. Each encoder
        /// group holds the same four controls in order: Switch, Switch.PH, Touch, Position.
        /// DisconnectMemory builds its blank and test trees with the same four levels, fifteen
        /// children and four entries per child.
        /// </summary>
        private void InsertAddin()
        {
            ControlGroup AssignerConfiguringControlGroup_1 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.Encoders"));
            ControlGroup AssignerConfiguringControlGroup_2 = new ControlGroup(this.EnableBitmap("ControlTilePathEncodersPage"));
            AssignerConfiguringControlGroup_1.AddControlGroup(AssignerConfiguringControlGroup_2);
            ControlGroup AssignerConfiguringControlGroup_3 = new ControlGroup(this.EnableBitmap("ControlTilePathEncodersSubPage"));
            AssignerConfiguringControlGroup_2.AddControlGroup(AssignerConfiguringControlGroup_3);
            ControlGroup AssignerConfiguringControlGroup_4 = new ControlGroup(this.EnableBitmap("ControlTilePathEncoders"));
            AssignerConfiguringControlGroup_3.AddControlGroup(AssignerConfiguringControlGroup_4);

            // Left encoders take indices 1 to 6 in the last id argument. The right and bottom
            // loops restart at 1, so an index is unique only together with the group name. The
            // encoder test functions in DisconnectMemory instead run 1 to 15 across all three
            // sides.
            for (int AssignerConfiguringInteger_1 = 1; AssignerConfiguringInteger_1 <= 6; ++AssignerConfiguringInteger_1)
            {
                ControlGroup AssignerConfiguringControlGroup_5 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderLeft", ToolbarResolverActivityQueue.rootLog, 0, AssignerConfiguringInteger_1));
                AssignerConfiguringControlGroup_4.AddControlGroup(AssignerConfiguringControlGroup_5);
                // These four controls line up with the four test functions added per encoder in
                // DisconnectMemory: an encoder-switch id for Switch, the same id again for
                // Switch.PH, then touch, then the encoder itself.
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_5, "ControlTile.Encoder.ScreenLeft.Switch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_5, "ControlTile.Encoder.ScreenLeft.Switch.PH", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_5, "ControlTile.Encoder.ScreenLeft.Touch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_5, "ControlTile.Encoder.ScreenLeft.Position", null, null, null, AssignerControlLocation.SmallScreen);
            }

            for (int AssignerConfiguringInteger_2 = 1; AssignerConfiguringInteger_2 <= 6; ++AssignerConfiguringInteger_2)
            {
                ControlGroup AssignerConfiguringControlGroup_6 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderRight", ToolbarResolverActivityQueue.rootLog, 0, AssignerConfiguringInteger_2));
                AssignerConfiguringControlGroup_4.AddControlGroup(AssignerConfiguringControlGroup_6);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_6, "ControlTile.Encoder.ScreenRight.Switch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_6, "ControlTile.Encoder.ScreenRight.Switch.PH", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_6, "ControlTile.Encoder.ScreenRight.Touch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_6, "ControlTile.Encoder.ScreenRight.Position", null, null, null, AssignerControlLocation.SmallScreen);
            }

            // Only three bottom encoders, giving 6 + 6 + 3 = 15 groups in all. This is the count
            // used by both fifteen-step loops in DisconnectMemory, so changing a loop bound here
            // means changing those two as well.
            for (int AssignerConfiguringInteger_3 = 1; AssignerConfiguringInteger_3 <= 3; ++AssignerConfiguringInteger_3)
            {
                ControlGroup AssignerConfiguringControlGroup_7 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderBottom", ToolbarResolverActivityQueue.rootLog, 0, AssignerConfiguringInteger_3));
                AssignerConfiguringControlGroup_4.AddControlGroup(AssignerConfiguringControlGroup_7);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_7, "ControlTile.Encoder.ScreenBottom.Switch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_7, "ControlTile.Encoder.ScreenBottom.Switch.PH", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_7, "ControlTile.Encoder.ScreenBottom.Touch", null, null, null, AssignerControlLocation.SmallScreen);
                GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_7, "ControlTile.Encoder.ScreenBottom.Position", null, null, null, AssignerControlLocation.SmallScreen);
            }
        }

        /// <summary>
        /// Builds the page-selection control group as thirteen pairs of a Select control and its
        /// .PH companion, 26 controls in all. FormatCondition adds 26 functions and 26 test
        /// functions in pairs, in the same page order: Input, Time, Setup, Aux, Stem, Master,
        /// FaderTB, VCA_MG, Home, EQ, Insert, Dynamics, Pan. A new page therefore needs a pair at
        /// the same place in all three lists. This group is not given a parent here.
        /// </summary>
        private void ClearAssembly()
        {
            ControlGroup AssignerConfiguringControlGroup_8 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.PageSelection"));
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Input.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Input.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Time.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Time.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Setup.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Setup.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Aux.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Aux.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Stem.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Stem.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Master.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Master.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.FaderTB.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.FaderTB.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.VCA_MG.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.VCA_MG.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            // Home sits ninth. Its function partners in FormatCondition are SelectControlTileHome
            // and GotoSSFavouriteView rather than a DetailAndSmallScreen and-switch.
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Home.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Home.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.EQ.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.EQ.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Insert.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Insert.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Dynamics.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Dynamics.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Pan.Select", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_8, "ControlTile.Pan.Select.PH", null, null, null, AssignerControlLocation.SmallScreen);
        }

        /// <summary>
        /// Builds the per-path button tree under ControlTile.PathControls with five children in
        /// order: DspVsDry, Input, ChanInput, InsertIn, InsertSelect. NavigateMenu mirrors these
        /// five slots in its blank tree, in each regularity's tree and in its test tree. Changing a
        /// control count here means changing the matching function entries and padding there.
        /// </summary>
        private void JoinRegistry()
        {
            ControlGroup AssignerConfiguringControlGroup_9 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls"));
            // Sixteen DSP in/out controls. A control with a .PH companion shares one test index
            // with it in NavigateMenu; for example DelayIn and DelayIn.PH both map to push-switch
            // 16. CompSolo, CompTube, GateSolo and GateExpander each get an index of their own.
            ControlGroup AssignerConfiguringControlGroup_10 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.DspVsDry"));
            AssignerConfiguringControlGroup_9.AddControlGroup(AssignerConfiguringControlGroup_10);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Time.DelayIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Time.DelayIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Time.AllPassIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Time.AllPassIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.EQ.FiltersIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.EQ.FiltersIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.EQ.EqIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.EQ.EqIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.CompIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.CompIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.CompSolo", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.CompTube", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.GateIn", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.GateIn.PH", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.GateSolo", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_10, "ControlTile.Dynamics.GateExpander", null, null, null, AssignerControlLocation.SmallScreen);
            // Input group shape: Trim switch and touch, then the Trim subgroup holding the encoder
            // position, then Solo, Polarity and Polarity.PH. The function side keeps this
            // two-entries, group, three-entries shape, with the Trim subgroup third.
            ControlGroup AssignerConfiguringControlGroup_11 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.Input"));
            AssignerConfiguringControlGroup_9.AddControlGroup(AssignerConfiguringControlGroup_11);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_11, "ControlTile.Input.Trim.Switch", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_11, "ControlTile.Input.Trim.Touch", null, null, null, AssignerControlLocation.SmallScreen);
            // The trim encoder's position control sits in its own subgroup. On the function side
            // this is the group added under the slot name "TrimEncoder", the slot named by the
            // Trim/Gain radio group in BatchBuildImage.
            ControlGroup AssignerConfiguringControlGroup_12 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.Input.Trim"));
            AssignerConfiguringControlGroup_11.AddControlGroup(AssignerConfiguringControlGroup_12);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_12, "ControlTile.Input.Trim.Position", null, null, null, AssignerControlLocation.SmallScreen);
            // Added to the Input group, not to the Trim subgroup created just above.
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_11, "ControlTile.Input.Solo", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_11, "ControlTile.Input.Polarity", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_11, "ControlTile.Input.Polarity.PH", null, null, null, AssignerControlLocation.SmallScreen);
            ControlGroup AssignerConfiguringControlGroup_13 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.ChanInput"));
            AssignerConfiguringControlGroup_9.AddControlGroup(AssignerConfiguringControlGroup_13);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_13, "ControlTile.Input.Attention", null, null, null, AssignerControlLocation.SmallScreen);
            ControlGroup AssignerConfiguringControlGroup_14 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.InsertIn"));
            AssignerConfiguringControlGroup_9.AddControlGroup(AssignerConfiguringControlGroup_14);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_14, "ControlTile.Insert.In", null, null, null, AssignerControlLocation.SmallScreen);
            // Insert A and Insert B buttons. For two-insert paths their function slots hold
            // firstOutput and dataCollection, in that order.
            ControlGroup AssignerConfiguringControlGroup_15 = new ControlGroup(this.EnableBitmap("ControlTile.PathControls.InsertSelect"));
            AssignerConfiguringControlGroup_9.AddControlGroup(AssignerConfiguringControlGroup_15);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_15, "ControlTile.Insert.A", null, null, null, AssignerControlLocation.SmallScreen);
            GroupBuilderNetworkLocationHelpers.AddControl(AssignerConfiguringControlGroup_15, "ControlTile.Insert.B", null, null, null, AssignerControlLocation.SmallScreen);
        }

        /// <summary>
        /// Builds a front-panel push-switch test function id. The int goes into the index position
        /// and is the only part that varies between calls. Indices 1 to 13 go to page selection, 14
        /// and 15 to Input, 16 to 25 to DspVsDry, and 26 to 29 to ChanInput, InsertIn and
        /// InsertSelect, with no overlap.
        /// </summary>
        private NetworkFunctionId ChangeComponent(int queryHeader)
        {
            return new NetworkFunctionId("ControlTile.TestPushSwitchFunction", AssignerRegularity.RootBitmap, 0, queryHeader, AssignerFunctionLocation.FrontPanel);
        }

        /// <summary>
        /// Encoder test function id for the given index. Indices 1 to 15 are the screen encoders
        /// and 16 is the trim encoder.
        /// </summary>
        private NetworkFunctionId ProcessAspect(int queryHeader)
        {
            return new NetworkFunctionId("ControlTile.TestEncoderFunction", AssignerRegularity.RootBitmap, 0, queryHeader, AssignerFunctionLocation.FrontPanel);
        }

        /// <summary>
        /// Encoder-switch test id. It is used twice per screen encoder, for Switch and Switch.PH,
        /// but once for the trim encoder, whose Input group has a single Trim.Switch control.
        /// </summary>
        private NetworkFunctionId ReduceMenu(int queryHeader)
        {
            return new NetworkFunctionId("ControlTile.TestEncoderFunction.Switch", AssignerRegularity.RootBitmap, 0, queryHeader, AssignerFunctionLocation.FrontPanel);
        }

        /// <summary>
        /// Encoder-touch test id, one per encoder, over the same indices 1 to 16 as the encoder id.
        /// </summary>
        private NetworkFunctionId InsertStream(int queryHeader)
        {
            return new NetworkFunctionId("ControlTile.TestEncoderFunction.Touch", AssignerRegularity.RootBitmap, 0, queryHeader, AssignerFunctionLocation.FrontPanel);
        }

        /// <summary>
        /// Builds three function trees for the screen encoders. The first is a blank
        /// Path-regularity tree. The second is a per-regularity group that holds that blank page
        /// under a "ScreenEncoders" slot. The third is a RootBitmap test tree. The blank and test
        /// trees copy the four-level, fifteen-child shape of InsertAddin's control tree.
        /// </summary>
        private void DisconnectMemory()
        {
            FunctionGroup AssignerConfiguringFunctionGroup_16 = new FunctionGroup("ControlTile.BlankPathFunctions.Encoders", AssignerRegularity.Path, 0, 0);
            FunctionGroup AssignerConfiguringFunctionGroup_17 = new FunctionGroup("ControlTileBlankPathEncodersFunctionsPage", AssignerRegularity.Path, 0, 0);
            AssignerConfiguringFunctionGroup_16.AddFunctionGroup(AssignerConfiguringFunctionGroup_17);
            FunctionGroup AssignerConfiguringFunctionGroup_18 = new FunctionGroup(ToolbarResolverActivityQueue.colorID);
            AssignerConfiguringFunctionGroup_17.AddFunctionGroup(AssignerConfiguringFunctionGroup_18);
            FunctionGroup AssignerConfiguringFunctionGroup_19 = new FunctionGroup(ToolbarResolverActivityQueue.childVariable);
            AssignerConfiguringFunctionGroup_18.AddFunctionGroup(AssignerConfiguringFunctionGroup_19);

            // Fifteen blanks, one for each encoder control group (6 + 6 + 3).
            for (int AssignerConfiguringInteger_4 = 1; AssignerConfiguringInteger_4 <= 15; ++AssignerConfiguringInteger_4)
            {
                AssignerConfiguringFunctionGroup_19.AddBlankFunctionGroup();
            }

            // Specifiers come from every regularity in
            // StubOptionsActivityQueue.previousSyncObject, not from
            // PathRegularityConfig.AllPathRegularities. BatchBuildImage uses the same expression
            // for the ScreenEncoders radio group.
            foreach (FunctionGroupSpecifier AssignerConfiguringFunctionGroupSpecifier_1 in StubOptionsActivityQueue.previousSyncObject.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity, null, null, 0, null)))
            {
                FunctionGroup AssignerConfiguringFunctionGroup_20 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_1.ToFunctionGroupId("ControlTile.PathFunctions.Encoders"));
                // The single blank page tree built above is added under each per-specifier group;
                // no fresh copy is made per group. "ScreenEncoders" is also the slot name given to
                // the encoder page radio group in BatchBuildImage, so keep both strings identical
                // when renaming.
                AssignerConfiguringFunctionGroup_20.AddFunctionGroup(AssignerConfiguringFunctionGroup_17, "ScreenEncoders");
            }

            // The braces below are plain blocks for layout. Parentage comes only from the
            // AddFunctionGroup calls.
            FunctionGroup AssignerConfiguringFunctionGroup_21 = new FunctionGroup("ControlTile.PathTestFunctions.Encoders", AssignerRegularity.RootBitmap, 0, 0);
            {
                FunctionGroup AssignerConfiguringFunctionGroup_22 = new FunctionGroup("ControlTilePathEncodersTestFunctionsPage", AssignerRegularity.RootBitmap, 0, 0);
                AssignerConfiguringFunctionGroup_21.AddFunctionGroup(AssignerConfiguringFunctionGroup_22);
                {
                    FunctionGroup AssignerConfiguringFunctionGroup_23 = new FunctionGroup("ControlTilePathEncodersTestFunctionsSubPage", AssignerRegularity.RootBitmap, 0, 0);
                    AssignerConfiguringFunctionGroup_22.AddFunctionGroup(AssignerConfiguringFunctionGroup_23);
                    {
                        FunctionGroup AssignerConfiguringFunctionGroup_24 = new FunctionGroup("ControlTilePathEncodersTestFunctions", AssignerRegularity.RootBitmap, 0, 0);
                        AssignerConfiguringFunctionGroup_23.AddFunctionGroup(AssignerConfiguringFunctionGroup_24);

                        for (int AssignerConfiguringInteger_5 = 1; AssignerConfiguringInteger_5 <= 15; ++AssignerConfiguringInteger_5)
                        {
                            // Every test encoder group shares one name and differs only by its
                            // index 1 to 15. The same index feeds the four function ids, so group
                            // i holds the test functions for encoder i.
                            FunctionGroup AssignerConfiguringFunctionGroup_25 = new FunctionGroup("ControlTilePathEncodersFunctionsEncoder.Test", AssignerRegularity.RootBitmap, 0, AssignerConfiguringInteger_5);
                            AssignerConfiguringFunctionGroup_24.AddFunctionGroup(AssignerConfiguringFunctionGroup_25);
                            // Switch and Switch.PH both get the same encoder-switch id, followed
                            // by the touch id and the encoder id. This matches the four controls
                            // per encoder group in InsertAddin.
                            AssignerConfiguringFunctionGroup_25.AddFunction(this.ReduceMenu(AssignerConfiguringInteger_5));
                            AssignerConfiguringFunctionGroup_25.AddFunction(this.ReduceMenu(AssignerConfiguringInteger_5));
                            AssignerConfiguringFunctionGroup_25.AddFunction(this.InsertStream(AssignerConfiguringInteger_5));
                            AssignerConfiguringFunctionGroup_25.AddFunction(this.ProcessAspect(AssignerConfiguringInteger_5));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the page-selection function group and its test group, 26 entries each, matching
        /// the 26 controls of ClearAssembly. Entries come in pairs: the control tile select
        /// function, then its DetailAndSmallScreen and-switch from lineHandle. Home is the
        /// exception.
        /// </summary>
        private void FormatCondition()
        {
            FunctionGroup AssignerConfiguringFunctionGroup_26 = new FunctionGroup("ControlTile.PathFunctions.PageSelection", AssignerRegularity.RootBitmap, 0, 0);
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileInput");
            // This name is built in BatchBuildImage from the lineHandle key "SelectInput".
            // Renaming a dictionary key changes the and-switch name, so this list must follow.
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectInput");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileTime");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectAllPassDelay");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileConfig");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectConfig");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileAux");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectAux");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileStem");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectStem");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileMaster");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectMaster");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileFaderTB");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectFader");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileVCA_MG");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectVCA");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileHome");
            // Home's second slot takes this function directly instead of an and-switch, since
            // lineHandle has no Home entry.
            AssignerConfiguringFunctionGroup_26.AddFunction("GotoSSFavouriteView");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileEQ");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectEQ");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileInsert");
            // Insert pairs with the Insert A variant, because lineHandle maps "SelectInsertA" to
            // "SelectControlTileInsert".
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectInsertA");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTileDynamics");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectDynamics");
            AssignerConfiguringFunctionGroup_26.AddFunction("SelectControlTilePan");
            AssignerConfiguringFunctionGroup_26.AddFunction("DetailAndSmallScreenSelectPanner");
            FunctionGroup AssignerConfiguringFunctionGroup_27 = new FunctionGroup("ControlTile.PathTestFunctions.PageSelection", AssignerRegularity.RootBitmap, 0, 0);

            // Thirteen iterations, each adding two identical push-switch ids, give 26 test
            // functions. Indices run 1 to 13, one index per Select/.PH control pair.
            for (int AssignerConfiguringInteger_6 = 1; AssignerConfiguringInteger_6 <= 13; ++AssignerConfiguringInteger_6)
            {
                AssignerConfiguringFunctionGroup_27.AddFunction(this.ChangeComponent(AssignerConfiguringInteger_6));
                AssignerConfiguringFunctionGroup_27.AddFunction(this.ChangeComponent(AssignerConfiguringInteger_6));
            }
        }

        /// <summary>
        /// Builds the per-path function trees that mirror JoinRegistry's five control slots: a
        /// blank Path-regularity tree, one real tree per specifier of every path regularity, and a
        /// RootBitmap test tree. In each real tree every feature check adds either its functions or
        /// the same number of NoFunctionId entries. Every regularity therefore ends up with 16
        /// entries in DspVsDry, an Input group shaped 2 + Trim group + 3, and five top-level
        /// children.
        /// </summary>
        private void NavigateMenu()
        {
            // Blank tree layout: a blank for DspVsDry, an Input group padded to two entries, a
            // blank group and three entries, then blanks for ChanInput, InsertIn and InsertSelect.
            FunctionGroup AssignerConfiguringFunctionGroup_28 = new FunctionGroup("ControlTile.BlankPathFunctions", AssignerRegularity.Path, 0, 0);
            AssignerConfiguringFunctionGroup_28.AddBlankFunctionGroup();
            FunctionGroup AssignerConfiguringFunctionGroup_29 = new FunctionGroup("ControlTile.BlankPathFunctions.Input", AssignerRegularity.Path, 0, 0);
            AssignerConfiguringFunctionGroup_28.AddFunctionGroup(AssignerConfiguringFunctionGroup_29);
            AssignerConfiguringFunctionGroup_29.AddFunction(NoFunctionId);
            AssignerConfiguringFunctionGroup_29.AddFunction(NoFunctionId);
            AssignerConfiguringFunctionGroup_29.AddBlankFunctionGroup();
            AssignerConfiguringFunctionGroup_29.AddFunction(NoFunctionId);
            AssignerConfiguringFunctionGroup_29.AddFunction(NoFunctionId);
            AssignerConfiguringFunctionGroup_29.AddFunction(NoFunctionId);
            AssignerConfiguringFunctionGroup_28.AddBlankFunctionGroup();
            AssignerConfiguringFunctionGroup_28.AddBlankFunctionGroup();
            AssignerConfiguringFunctionGroup_28.AddBlankFunctionGroup();

            // Specifiers come from every regularity in PathRegularityConfig.AllPathRegularities.
            // The Where filters in BatchBuildImage pick subsets of this same list.
            foreach (FunctionGroupSpecifier AssignerConfiguringFunctionGroupSpecifier_2 in PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity, null, null, 0, null)))
            {
                // Every feature check below tests this specifier's regularity, so all specifiers
                // of one regularity get identical layouts.
                AssignerRegularity AssignerConfiguringAssignerRegularity_1 = AssignerConfiguringFunctionGroupSpecifier_2.Regularity;
                FunctionGroup AssignerConfiguringFunctionGroup_30 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions"));
                FunctionGroup AssignerConfiguringFunctionGroup_31 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.DspVsDry"));
                AssignerConfiguringFunctionGroup_30.AddFunctionGroup(AssignerConfiguringFunctionGroup_31);

                // Two entries either way, filling the slots of the DelayIn and DelayIn.PH
                // controls.
                if (PathRegularityConfig.HasDelay(AssignerConfiguringAssignerRegularity_1))
                {
                    // Delay
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "DelayIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "DelayReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                }

                // Two entries either way, for the AllPassIn and AllPassIn.PH slots.
                if (PathRegularityConfig.HasAllPass(AssignerConfiguringAssignerRegularity_1))
                {
                    // All Pass
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "AllPassIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "AllPassReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                }

                // Four entries either way, for the FiltersIn, FiltersIn.PH, EqIn and EqIn.PH
                // slots.
                if (PathRegularityConfig.HasEQ(AssignerConfiguringAssignerRegularity_1))
                {
                    // EQ
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "FilterIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "FilterReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "EQIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "EQReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                }

                // Eight entries either way, for the CompIn through GateExpander slots. This brings
                // DspVsDry to 2 + 2 + 4 + 8 = 16.
                if (PathRegularityConfig.HasDynamics(AssignerConfiguringAssignerRegularity_1))
                {
                    // Dynamics
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "CompIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "CompReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "CompMomentaryKeySolo", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "CompEnableWarmth", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "GateIn", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "GateReset", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "GateMomentaryKeySolo", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_31, "GateExpand", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                    AssignerConfiguringFunctionGroup_31.AddFunction(NoFunctionId);
                }

                FunctionGroup AssignerConfiguringFunctionGroup_32 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.Input"));
                AssignerConfiguringFunctionGroup_30.AddFunctionGroup(AssignerConfiguringFunctionGroup_32);

                // First Input slot, standing with Trim.Switch. Standard-input paths get
                // SelectSmallScreenGain, the Gain choice of the TrimEncoder radio group in
                // BatchBuildImage.
                if (PathRegularityConfig.HasStandardInput(AssignerConfiguringAssignerRegularity_1))
                {
                    // Gain
                    AssignerConfiguringFunctionGroup_32.AddFunction("SelectSmallScreenGain", AssignerRegularity.OnDemand, 0, 0);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_32.AddFunction(NoFunctionId);
                }

                // Second slot, standing with Trim.Touch, is always empty.
                AssignerConfiguringFunctionGroup_32.AddFunction(NoFunctionId);
                FunctionGroup AssignerConfiguringFunctionGroup_33 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.Input.Trim"));
                // The Trim group is added under the name "TrimEncoder", the slot named by the
                // Trim/Gain radio group in BatchBuildImage.
                AssignerConfiguringFunctionGroup_32.AddFunctionGroup(AssignerConfiguringFunctionGroup_33, "TrimEncoder");

                // HasSingleTrim decides the trim group's content. Without it the group still
                // exists, holding one NoFunctionId, so the Input shape is kept.
                if (PathRegularityConfig.HasSingleTrim(AssignerConfiguringAssignerRegularity_1))
                {
                    // Trim encoder
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_33, "Trim", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_33.AddFunction(NoFunctionId);
                }

                // The Gain group is created but not attached to the Input group. Its name is the
                // Gain target of the TrimEncoder radio group, and it is built only for
                // standard-input paths, the same filter that radio group applies.
                if (PathRegularityConfig.HasStandardInput(AssignerConfiguringAssignerRegularity_1))
                {
                    // Active Gain
                    GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.Input.Gain")), "ActiveGain", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }

                // Solo needs both a solo and a single trim; otherwise the Solo slot is padded.
                if (PathRegularityConfig.HasSolo(AssignerConfiguringAssignerRegularity_1) && PathRegularityConfig.HasSingleTrim(AssignerConfiguringAssignerRegularity_1))
                {
                    // Trim Solo
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_32, "MomentaryPreTrimSolo", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_32.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSinglePolarityInvert(AssignerConfiguringAssignerRegularity_1))
                {
                    // Polarity
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_32, "InputPolarity", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_32.AddFunction(NoFunctionId);
                }

                // Sixth slot, standing with Polarity.PH, is always empty.
                AssignerConfiguringFunctionGroup_32.AddFunction(NoFunctionId);

                // ChanInput slot: a group with Attention for standard-input paths, otherwise a
                // blank group, so the top level keeps five children.
                if (PathRegularityConfig.HasStandardInput(AssignerConfiguringAssignerRegularity_1))
                {
                    // Attention
                    FunctionGroup AssignerConfiguringFunctionGroup_34 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.ChanInput"));
                    AssignerConfiguringFunctionGroup_30.AddFunctionGroup(AssignerConfiguringFunctionGroup_34);
                    GroupBuilderNetworkLocationHelpers.AddFunction(AssignerConfiguringFunctionGroup_34, "Attention", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_30.AddBlankFunctionGroup();
                }

                // Fourth slot, standing with InsertIn, is always a blank group named "InsertAB".
                // The radio group on ControlTile.PathFunctions in BatchBuildImage names this slot
                // and lists InsertA and InsertB as its targets.
                AssignerConfiguringFunctionGroup_30.AddBlankFunctionGroup("InsertAB");

                // The InsertA and InsertB groups are created but not attached. Their names are the
                // targets of that InsertAB radio group, which covers only two-insert regularities.
                if (PathRegularityConfig.HasTwoInserts(AssignerConfiguringAssignerRegularity_1))
                {
                    GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.InsertA")), "InsertInA", null, null, null, AssignerFunctionLocation.SmallScreenView);
                    GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.InsertB")), "InsertInB", null, null, null, AssignerFunctionLocation.SmallScreenView);
                }

                // Fifth slot: firstOutput and dataCollection for the two InsertSelect buttons when
                // the path has two inserts, otherwise a blank group.
                if (PathRegularityConfig.HasTwoInserts(AssignerConfiguringAssignerRegularity_1))
                {
                    FunctionGroup AssignerConfiguringFunctionGroup_35 = new FunctionGroup(AssignerConfiguringFunctionGroupSpecifier_2.ToFunctionGroupId("ControlTile.PathFunctions.InsertSelect"));
                    AssignerConfiguringFunctionGroup_30.AddFunctionGroup(AssignerConfiguringFunctionGroup_35);
                    AssignerConfiguringFunctionGroup_35.AddFunction(firstOutput);
                    AssignerConfiguringFunctionGroup_35.AddFunction(dataCollection);
                }
                else
                {
                    AssignerConfiguringFunctionGroup_30.AddBlankFunctionGroup();
                }
            }

            // The test tree is built once, outside the specifier loop. As in DisconnectMemory the
            // nested braces are only blocks: Input, ChanInput, InsertIn and InsertSelect are each
            // added straight to PathTestFunctions beside DspVsDry.
            FunctionGroup AssignerConfiguringFunctionGroup_36 = new FunctionGroup("ControlTile.PathTestFunctions", AssignerRegularity.RootBitmap, 0, 0);
            {
                FunctionGroup AssignerConfiguringFunctionGroup_37 = new FunctionGroup("ControlTile.PathTestFunctions.DspVsDry", AssignerRegularity.RootBitmap, 0, 0);
                AssignerConfiguringFunctionGroup_36.AddFunctionGroup(AssignerConfiguringFunctionGroup_37);
                // Sixteen entries, one per DspVsDry control, with a control and its .PH twin
                // repeating the same index.
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(16));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(16));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(17));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(17));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(18));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(18));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(19));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(19));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(20));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(20));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(21));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(22));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(23));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(23));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(24));
                AssignerConfiguringFunctionGroup_37.AddFunction(this.ChangeComponent(25));
                {
                    FunctionGroup AssignerConfiguringFunctionGroup_38 = new FunctionGroup("ControlTile.PathTestFunctions.Input", AssignerRegularity.RootBitmap, 0, 0);
                    AssignerConfiguringFunctionGroup_36.AddFunctionGroup(AssignerConfiguringFunctionGroup_38);
                    // Input test entries keep the 2 + group + 3 shape: encoder switch and touch at
                    // index 16, the Trim group holding encoder 16, then push switches 14, 15 and
                    // 15 for Solo, Polarity and Polarity.PH.
                    AssignerConfiguringFunctionGroup_38.AddFunction(this.ReduceMenu(16));
                    AssignerConfiguringFunctionGroup_38.AddFunction(this.InsertStream(16));
                    {
                        FunctionGroup AssignerConfiguringFunctionGroup_39 = new FunctionGroup("ControlTile.PathTestFunctions.Input.Trim", AssignerRegularity.RootBitmap, 0, 0);
                        AssignerConfiguringFunctionGroup_38.AddFunctionGroup(AssignerConfiguringFunctionGroup_39);
                        AssignerConfiguringFunctionGroup_39.AddFunction(this.ProcessAspect(16));
                        // Added to the Input test group after the Trim subgroup, not inside it.
                        AssignerConfiguringFunctionGroup_38.AddFunction(this.ChangeComponent(14));
                        AssignerConfiguringFunctionGroup_38.AddFunction(this.ChangeComponent(15));
                        AssignerConfiguringFunctionGroup_38.AddFunction(this.ChangeComponent(15));
                        {
                            FunctionGroup AssignerConfiguringFunctionGroup_40 = new FunctionGroup("ControlTile.PathTestFunctions.ChanInput", AssignerRegularity.RootBitmap, 0, 0);
                            AssignerConfiguringFunctionGroup_36.AddFunctionGroup(AssignerConfiguringFunctionGroup_40);
                            AssignerConfiguringFunctionGroup_40.AddFunction(this.ChangeComponent(26));
                            {
                                FunctionGroup AssignerConfiguringFunctionGroup_41 = new FunctionGroup("ControlTile.PathTestFunctions.InsertIn", AssignerRegularity.RootBitmap, 0, 0);
                                AssignerConfiguringFunctionGroup_36.AddFunctionGroup(AssignerConfiguringFunctionGroup_41);
                                AssignerConfiguringFunctionGroup_41.AddFunction(this.ChangeComponent(27));
                                {
                                    FunctionGroup AssignerConfiguringFunctionGroup_42 = new FunctionGroup("ControlTile.PathTestFunctions.InsertSelect", AssignerRegularity.RootBitmap, 0, 0);
                                    AssignerConfiguringFunctionGroup_36.AddFunctionGroup(AssignerConfiguringFunctionGroup_42);
                                    AssignerConfiguringFunctionGroup_42.AddFunction(this.ChangeComponent(28));
                                    AssignerConfiguringFunctionGroup_42.AddFunction(this.ChangeComponent(29));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates three radio groups and fourteen and-switches, none kept by this class. The radio
        /// groups are Insert A/B on path functions, Trim/Gain on path input, and the encoder page
        /// selector. Then come the two tile insert and-switches and one and-switch per lineHandle
        /// entry.
        /// </summary>
        private void BatchBuildImage()
        {
            // Includes only two-insert regularities, the ones NavigateMenu gives an InsertSelect
            // group holding firstOutput and dataCollection. The two function names here equal
            // those ids' names.
            FunctionGroupSpecifier[] AssignerConfiguringArrayFunctionGroupSpecifier_1 = PathRegularityConfig.AllPathRegularities.Where(regularity => PathRegularityConfig.HasTwoInserts(regularity)).SelectMany(regularity => GetFunctionGroupSpecifiers(regularity, null, null, 0, null)).ToArray();
            new RadioGroupSelectionFunctions(AssignerRegularity.OnDemand, 0, 0, "ControlTile.PathFunctions", "InsertAB", AssignerConfiguringArrayFunctionGroupSpecifier_1, new RadioGroupSelectionFunctions.FunctionDetails[]
            {
                new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenInsertA", new string[] { "InsA" }, "ControlTile.PathFunctions.InsertA"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenInsertB", new string[] { "InsB" }, "ControlTile.PathFunctions.InsertB"),
            }, LedColourType.Yellow);
            // Includes only standard-input regularities, matching those given
            // SelectSmallScreenGain and an Input.Gain group in NavigateMenu. Trim is listed first
            // and is the only choice given swapTo: true.
            FunctionGroupSpecifier[] AssignerConfiguringArrayFunctionGroupSpecifier_2 = PathRegularityConfig.AllPathRegularities.Where(regularity => PathRegularityConfig.HasStandardInput(regularity)).SelectMany(regularity => GetFunctionGroupSpecifiers(regularity, null, null, 0, null)).ToArray();
            new RadioGroupSelectionFunctions(AssignerRegularity.OnDemand, 0, 0, "ControlTile.PathFunctions.Input", "TrimEncoder", AssignerConfiguringArrayFunctionGroupSpecifier_2, new RadioGroupSelectionFunctions.FunctionDetails[]
            {
                new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenTrim", new string[] { "Trim" }, "ControlTile.PathFunctions.Input.Trim", swapTo: true),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenGain", new string[] { "Gain" }, "ControlTile.PathFunctions.Input.Gain"),
            }, LedColourType.Yellow);
            // Same specifier expression as the ScreenEncoders slot in DisconnectMemory, so this
            // radio group is given the same specifiers that got that slot.
            FunctionGroupSpecifier[] AssignerConfiguringArrayFunctionGroupSpecifier_3 = StubOptionsActivityQueue.previousSyncObject.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity, null, null, 0, null)).ToArray();
            // A single on-demand specifier with both numbers zero. It is passed only to the last
            // five page choices, Home through Automation; the first twelve take none.
            FunctionGroupSpecifier AssignerConfiguringFunctionGroupSpecifier_3 = new FunctionGroupSpecifier(AssignerRegularity.OnDemand, 0, 0);
            // Unlike the other two radio groups, this one is at RootBitmap regularity. Each of its
            // seventeen choices maps a page select function to its labels and a page group name;
            // for example, SelectControlTileEQ has the label "EQ" and the page
            // ControlTilePathEncodersFunctions.EQPage.
            new RadioGroupSelectionFunctions(AssignerRegularity.RootBitmap, 0, 0, "ControlTile.PathFunctions.Encoders", "ScreenEncoders", AssignerConfiguringArrayFunctionGroupSpecifier_3, new RadioGroupSelectionFunctions.FunctionDetails[]
            {
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileEQ", new string[] { "EQ" }, "ControlTilePathEncodersFunctions.EQPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileDynamics", new string[] { "Dyn" }, "ControlTilePathEncodersFunctions.DynamicsPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileTime", new string[] { "Time" }, "ControlTilePathEncodersFunctions.DelayPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTilePan", new string[] { "Pan" }, "ControlTilePathEncodersFunctions.PanPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileInput", new string[] { "Inp", "Input" }, "ControlTilePathEncodersFunctions.InputPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileVCA_MG", new string[] { "VCA" }, "ControlTilePathEncodersFunctions.MgVcaPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileFaderTB", new string[] { "Fade", "Fader" }, "ControlTilePathEncodersFunctions.FaderPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileConfig", new string[] { "Chan", "Channel" }, "ControlTilePathEncodersFunctions.ConfigPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileAux", new string[] { "Aux" }, "ControlTilePathEncodersFunctions.AuxPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileStem", new string[] { "Stem" }, "ControlTilePathEncodersFunctions.StemPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMaster", new string[] { "Mast", "Master" }, "ControlTilePathEncodersFunctions.MasterPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileInsert", new string[] { "Ins", "Insert" }, "ControlTilePathEncodersFunctions.InsertPage"),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileHome", new string[] { "Home" }, "ControlTilePathEncodersFunctions.HomePage", AssignerConfiguringFunctionGroupSpecifier_3),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMuteGroupMasters", new string[] { "MG", "Mute Groups", "Mute Group Masters" }, "ControlTilePathEncodersFunctions.MuteGroupMastersPage", AssignerConfiguringFunctionGroupSpecifier_3),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileUserButtons", new string[] { "User", "User Buttons" }, "ControlTilePathEncodersFunctions.UserButtonsPage", AssignerConfiguringFunctionGroupSpecifier_3),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMenuButtons", new string[] { "Menu", "Menu Buttons" }, "ControlTilePathEncodersFunctions.MenuButtonsPage", AssignerConfiguringFunctionGroupSpecifier_3),
                new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileAutomation", new string[] { "Auto", "Automation" }, "ControlTilePathEncodersFunctions.AutomationPage", AssignerConfiguringFunctionGroupSpecifier_3),
            }, LedColourType.Yellow);
            // SelectControlTileInsertA combines the on-demand SelectControlTileInsert id with
            // firstOutput, the small-screen Insert A choice. The B switch below does the same with
            // dataCollection.
            new AndSwitchFunction("SelectControlTileInsertA", AssignerRegularity.RootBitmap, 0, 0, new string[] { "InsA", "Insert A" }, new NetworkFunctionId[]
            {
                new NetworkFunctionId("SelectControlTileInsert", AssignerRegularity.RootBitmap, 0, 0, AssignerFunctionLocation.OnDemand), ToolbarResolverActivityQueue.firstOutput
            });
            new AndSwitchFunction("SelectControlTileInsertB", AssignerRegularity.RootBitmap, 0, 0, new string[] { "InsB", "Insert B" }, new NetworkFunctionId[]
            {
                new NetworkFunctionId("SelectControlTileInsert", AssignerRegularity.RootBitmap, 0, 0, AssignerFunctionLocation.OnDemand), ToolbarResolverActivityQueue.dataCollection
            });

            // One and-switch per dictionary entry, named "DetailAndSmallScreen" plus the key and
            // labelled with the key. For "SelectFader" → "SelectControlTileFaderTB" it creates
            // "DetailAndSmallScreenSelectFader", joining the small-screen SelectFader id with the
            // on-demand SelectControlTileFaderTB id; that pair of names sits together in
            // FormatCondition.
            foreach (KeyValuePair<string, string> AssignerConfiguringKeyValuePairstringstring_1 in ToolbarResolverActivityQueue.lineHandle)
            {
                new AndSwitchFunction("DetailAndSmallScreen" + AssignerConfiguringKeyValuePairstringstring_1.Key, AssignerRegularity.RootBitmap, 0, 0, new string[] { AssignerConfiguringKeyValuePairstringstring_1.Key }, new NetworkFunctionId[]
                {
                    new NetworkFunctionId(AssignerConfiguringKeyValuePairstringstring_1.Key, AssignerRegularity.RootBitmap, 0, 0, AssignerFunctionLocation.SmallScreen), new NetworkFunctionId(AssignerConfiguringKeyValuePairstringstring_1.Value, AssignerRegularity.RootBitmap, 0, 0, AssignerFunctionLocation.OnDemand)
                });
            }
        }
    }
}
