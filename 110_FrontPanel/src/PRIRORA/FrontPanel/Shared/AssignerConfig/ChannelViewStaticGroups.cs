/*
 * Declares the fixed assigner layout of the channel view as two parallel trees: one of controls,
 * all placed at the channels screen location, and one of functions, each with its own regularity
 * and location. Each GroupBuilder override hands off to one private builder, and the two public
 * root ids let other code refer to the tree roots. Entries are identified only by name string, and
 * the function "SpillEnabled" here has the same name as the selection function SpillManager
 * creates.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.AssignerConfig
{
    public class ChannelViewStaticGroups : GroupBuilder
    {
        /// <summary>
        /// Root id of the control tree, with display-local regularity; static readonly, so the id
        /// is set before any builder uses it.
        /// </summary>
        public static readonly ControlGroupId RootControlGroupId = new ControlGroupId("ChannelViewStaticControls",
                                                                                       AssignerRegularity.TheDisplayLocal, 0, 0);

        /// <summary>
        /// Root id of the function tree, built with the same regularity and numbers as the control
        /// root.
        /// </summary>
        public static readonly FunctionGroupId RootFunctionGroupId = new FunctionGroupId("ChannelViewStaticFunctions",
                                                                                         AssignerRegularity.TheDisplayLocal, 0, 0);
        /// <summary>
        /// Called through the GroupBuilder base and builds only the one static control tree.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildStaticControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildStaticFunctionGroup();
        }

        /// <summary>
        /// Builds a root group of four buttons and two nested groups: one holds six path link
        /// controls and the other two preset browsers. The nested groups repeat the root's
        /// display-local regularity and screen location. Control names are separate strings from
        /// function names; for example, the control PathLink.LinkMode sits beside the function
        /// PathLink.Mode.
        /// </summary>
        private void BuildStaticControlGroup()
        {
            new ControlGroup(RootControlGroupId, AssignerControlLocation.TheChannelsScreenLocation)
                .AddControl("SpillButton")
                .AddControl("ViewButton")
                .AddControl("SoloClearButton")
                .AddControl("FollowDetailButton")
                .AddControlGroup(
                    new ControlGroup("PathLinkControls", AssignerRegularity.TheDisplayLocal, 0, 0, AssignerControlLocation.TheChannelsScreenLocation)
                        .AddControl("PathLink.LinkMode")
                        .AddControl("PathLink.SelectMode")
                        .AddControl("PathLink.ChannelCopy")
                        .AddControl("PathLink.BusFeedCopy")
                        .AddControl("PathLink.SourcePath")
                        .AddControl("PathLink.LinkSuspend")
                )
                .AddControlGroup(
                    new ControlGroup("ChannelViewBrowserControls", AssignerRegularity.TheDisplayLocal, 0, 0, AssignerControlLocation.TheChannelsScreenLocation)
                        .AddControl("PathPresetsBrowser")
                        .AddControl("DetailsWindow.FxPresetsBrowser")
                );
        }

        /// <summary>
        /// Matches the control tree with four top-level functions, six path link functions and two
        /// browser functions. Unlike the controls, each function sets its own regularity and
        /// location. The path link, browser and SoloClear entries use TheBankRegularity, and
        /// CombinedFollowDetail uses TheBankMemberRegularity. SoloClear and the two navigators sit
        /// at the surface location, and the others at the WYSIWYG location.
        /// </summary>
        private void BuildStaticFunctionGroup()
        {
            new FunctionGroup(RootFunctionGroupId)
                .AddFunction("SpillEnabled", AssignerRegularity.TheDisplayLocal, 0, 1, AssignerFunctionLocation.TheWysiwygLocation)
                .AddFunction("SelectRoutingView", AssignerRegularity.TheDisplayLocal, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                .AddFunction("SoloClear", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheSurfaceLocation)
                .AddFunction("CombinedFollowDetail", AssignerRegularity.TheBankMemberRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                .AddFunctionGroup(new FunctionGroup("PathLinkFunctions", AssignerRegularity.TheDisplayLocal, 0, 0)
                    .AddFunction("PathLink.Mode", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                    .AddFunction("PathLink.Select", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                    .AddFunction("PathLink.ChannelCopy", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                    .AddFunction("PathLink.BusFeedCopy", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                    .AddFunction("PathLink.SourcePath", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                    .AddFunction("PathLink.SuspendLink", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheWysiwygLocation)
                )
                .AddFunctionGroup(new FunctionGroup("ChannelViewBrowserFunctions", AssignerRegularity.TheDisplayLocal, 0, 0)
                    .AddFunction("Chan Details Presets Navigator", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheSurfaceLocation)
                    .AddFunction("Chan Insert Effects Presets Navigator", AssignerRegularity.TheBankRegularity, 0, 0, AssignerFunctionLocation.TheSurfaceLocation)
                );
        }
    }
}
