/*
 * Builds a visibility function group for a strip specifier, and binds the twelve screen-strip
 * function panel label adaptors to their per-strip controls. A small helper builds a display
 * function from a specifier's regularity, regular and index and keeps only its Id. The visibility
 * group pairs the constant LED-on function with the master selected path's is-selected function
 * for the same regularity and regular. The static assignment method needs the console helper
 * controls to exist and exactly twelve label adaptors to be registered.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Creates a <see cref="RegularityRegularDisplayFunction"/> RegularDisplayFunction for Functions that requires
        /// Path Regularity/Regular to find its Value, i.e. Button Function.
        /// </summary>
        private FunctionId CreatePathRegularRegularityFunctionId(string name, FunctionGroupSpecifier specifier)
        {
            // The function object is built only to obtain its Id; the specifier's Index is passed
            // straight through.
            return new RegularityRegularDisplayFunction(name, specifier.Regularity, specifier.Regular, specifier.Index).Id;
        }

        /// <summary>
        /// Builds VisibilityFunctionGroup for each <see cref="FunctionGroupSpecifier"/> Specifier, which consists of
        /// Led Function using Constant Id, and IsSelected Function.
        /// </summary>
        private void BuildStripVisibilityFunctionGroup(FunctionGroupSpecifier specifier)
        {
            // Adding the "StripVisibilityFunctions" suffix to the specifier's own id gives each
            // specifier a separate group id.
            FunctionGroup visibilityFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("StripVisibilityFunctions"));
            visibilityFunctionGroup.AddFunction(LedOnId);
            var path = MasterSelectedPathBlock.GetBlock();
            // Selection state is looked up on the master selected path block by the specifier's
            // regularity and regular.
            visibilityFunctionGroup.AddFunction(path.GetIsSelectedFunction(specifier.Regularity, specifier.Regular).Id);
        }

        /// <summary>
        /// Performs initial Assignments for the Screen Strip Function Panel once the Console Helper Controls are
        /// Created
        /// </summary>
        public static void MakeInitialAssignmentsOnceControlsCreated()
        {
            // The loop below is fixed at indices 1 to 12, so this check makes sure every index it
            // asks for has an adaptor.
            PriroraAssert.Assert(ScreenStripFunctionPanelLabelAdaptors.AdaptorsCount == 12);
            for (int index = 1; index <= 12; index++)
            {
                FunctionPanelLabelAdaptor strip = ScreenStripFunctionPanelLabelAdaptors.GetLabelAdapter(index);
                // The last ControlId argument tells apart controls with the same name on one
                // strip. Buttons 1 to 3 are top-left, bottom-left and bottom-right. Labels 1 to 4
                // are top-left, encoder, bottom-left and bottom-right. For example, strip 5's
                // bottom-right label is ("StripFP.FunctionLabel", PerStrip, 5, 4).
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionName", AssignerRegularity.PerStrip, index, 0), strip.TitleFunctionId);

                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionButton", AssignerRegularity.PerStrip, index, 1), strip.TopLeftSwitchFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionLabel", AssignerRegularity.PerStrip, index, 1), strip.TopLeftLabelFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionKnob", AssignerRegularity.PerStrip, index, 0), strip.EncoderFunctionId);

                // The FunctionSwitch control takes the encoder press function, and FunctionPress
                // takes the encoder touch function.
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionSwitch", AssignerRegularity.PerStrip, index, 0), strip.EncoderPressFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionPress", AssignerRegularity.PerStrip, index, 0), strip.EncoderTouchFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionLabel", AssignerRegularity.PerStrip, index, 2), strip.EncoderLabelFunctionId);

                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionButton", AssignerRegularity.PerStrip, index, 2), strip.BottomLeftSwitchFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionLabel", AssignerRegularity.PerStrip, index, 3), strip.BottomLeftLabelFunctionId);

                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionButton", AssignerRegularity.PerStrip, index, 3), strip.BottomRightSwitchFunctionId);
                Assigner.TheAssigner.AssignById(new ControlId("StripFP.FunctionLabel", AssignerRegularity.PerStrip, index, 4), strip.BottomRightLabelFunctionId);
            }
        }
    }
}
