using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Builds the control and function groups for the matrix screen. Each strip's control group is
    /// paired with a function group by matching regularity, regular and row, so the counts and
    /// orders below must agree between the two sides.
    /// </summary>
    internal class MatrixGroups : GroupBuilder
    {
        // Change this value to update maximum number of crosspoints configurable via the Matrix GUI.
        private const int MaxMatrixGUICrosspointRows = 8;
        /// <summary>
        /// Strip counts run from 1 to this value in every strip loop here, so the screen shows at
        /// most 12 output columns.
        /// </summary>
        private const int MaxMatrixGUICrosspointCols = 12;
        /// <summary>
        /// Function groups cover 32 input rows per output, while the screen shows only 8 rows at a
        /// time, so rows beyond the visible 8 still have functions to bind to.
        /// </summary>
        private const int MaxMatrixCrosspointInputRows = 32;

        #region Constructors
        public MatrixGroups()
        {
        }
        #endregion

        /// <summary>
        /// This is static, so any entries are shared by every MatrixGroups instance, and nothing in
        /// this file adds to it.
        /// </summary>
        private static readonly Dictionary<int, FunctionPanelLabelAdaptor> s_functionPanelLabelAdaptors
            = new Dictionary<int, FunctionPanelLabelAdaptor>();

        /// <summary>
        /// Control groups are built here, before the function groups that are paired with them.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildEncoderLabelsControlGroups();
            BuildOutputPathLabelsControlGroups();
            BuildCrosspointControlGroups();
            BuildCrosspointInputRouteNamesControlGroups();
            BuildGUICrosspointSelectorsControlGroups();
            BuildGUIRowSelectorsControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildOutputPathLabelsFunctionGroups();
            BuildCrosspointFunctionGroups();
            BuildCrosspointInputRouteNamesFunctionGroups();
            BuildGUICrosspointSelectorsFunctionGroups();
            BuildGUIRowSelectorsFunctionGroups();
        }

        protected override void BuildHelperFunctions()
        {
            BuildRegularDisplayFunctions();
        }

        /// <summary>
        /// Creates a ControlGroup labelled 'MatrixEncoderLabelControls' which contains a ControlGroup labelled
        /// 'MatrixEncoderLabelControls.Strip' for every regularity up to the crosspoint strip count
        /// that hold the ExtendedLabelBorder, ExtendedLabelName, ExtendedLabelValue1, and ExtendedLabelValue2 ControlGroups,
        /// which are the controls used to populate the regulars and encoders visible in the Matrix GUI.
        /// </summary>
        private void BuildEncoderLabelsControlGroups()
        {
            var matrixEncoderLabelControlGroup = new ControlGroup(new ControlGroupId("MatrixEncoderLabelControls", AssignerRegularity.PerConsole, 0, 0));

            // Strip numbers start at 1, so the twelfth strip uses number 12 and there is no strip
            // 0.
            for (int stripNumber = 1; stripNumber <= MaxMatrixGUICrosspointCols; stripNumber++)
            {
                ControlGroup matrixEncoderLabelControlGroupForRegular
                    = new ControlGroup(new ControlGroupId("MatrixEncoderLabelControls.Strip", AssignerRegularity.PerStrip, stripNumber, 0));
                matrixEncoderLabelControlGroup.AddControlGroup(matrixEncoderLabelControlGroupForRegular);

                matrixEncoderLabelControlGroupForRegular.AddControl("MatrixLabel.ExtendedLabelBorder");
                matrixEncoderLabelControlGroupForRegular.AddControl("MatrixLabel.ExtendedLabelName");
                matrixEncoderLabelControlGroupForRegular.AddControl("MatrixLabel.ExtendedLabelValue1");
                matrixEncoderLabelControlGroupForRegular.AddControl("MatrixLabel.ExtendedLabelValue2");
            }
        }

        /// <summary>
        /// Creates a ControlGroup labelled 'MatrixOutputControls' for every regularity up to the crosspoint strip count
        /// that holds the Path Label ControlGroup and Ralvodor ControlGroup, which are the controls used to populate
        /// the 'Route-to' buttons and color their ralvodor's when in the Matrix GUI.
        /// </summary>
        private void BuildOutputPathLabelsControlGroups()
        {
            // The specifiers cover strips 1 to 12. Each group's six controls are matched in order
            // with the six functions of a MatrixOutputFunctions group.
            foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                AssignerRegularity.PerStrip, minRegular: 1, maxRegular: MaxMatrixGUICrosspointCols))
            {
                var matrixOutputControlGroup = new ControlGroup(
                    new ControlGroupId("MatrixOutputControls", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, controlGroupSpecifier.Index));
                matrixOutputControlGroup.AddControl("MatrixOutLabel.Title");
                matrixOutputControlGroup.AddControl("MatrixOutRalvodor.PathName");
                matrixOutputControlGroup.AddControl("MatrixOutRalvodor.PathRalvodor");
                matrixOutputControlGroup.AddControl("MatrixOutRalvodor.PathColour");
                matrixOutputControlGroup.AddControl("MatrixOutRalvodor.IsVisible");
                matrixOutputControlGroup.AddControl("MatrixOutRalvodor.DspDeallocated");
            }
        }

        /// <summary>
        /// Creates a ControlGroup labelled 'CrosspointControls' which contains a ControlGroup labelled
        /// 'CrosspointControls.Row' for every regularity up to the crosspoint row count
        /// that hold the inbutton, inled, gain knob, gain text, gain level, row visibility, row editability, 
        /// and row delay time strip ControlGroups, which are the controls used to populate the regulars and encoders 
        /// visible in each crosspoints row in the Matrix GUI.
        /// </summary>
        private void BuildCrosspointControlGroups()
        {
            // This makes 12 strips times 8 rows, 96 groups in all. Each group is keyed by its row
            // number, and its eight controls line up with the eight functions added in
            // BuildCrosspointFunctionGroups.
            foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                AssignerRegularity.PerStrip, minRegular: 1, maxRegular: MaxMatrixGUICrosspointCols))
            {
                for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
                {
                    // The four-part id puts the row number in the index slot, so a control row can
                    // be paired with any function row from 1 to 32.
                    ControlGroup crosspointControlGroup = new ControlGroup(
                        new ControlGroupId("CrosspointControls", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, rowNumber));
                    crosspointControlGroup.AddControl("CrosspointControls.InButton");
                    crosspointControlGroup.AddControl("CrosspointControls.InLed");
                    crosspointControlGroup.AddControl("CrosspointControls.InputNum");
                    crosspointControlGroup.AddControl("CrosspointControls.GainKnob");
                    crosspointControlGroup.AddControl("CrosspointControls.GainText");
                    crosspointControlGroup.AddControl("CrosspointControls.GainLevel");
                    crosspointControlGroup.AddControl("CrosspointControls.Visible");
                    crosspointControlGroup.AddControl("CrosspointControls.Editable");
                }
            }
        }

        /// <summary>
        /// Creates a ControlGroup labelled 'InputRouteNameControls' which contains a ControlGroup labelled
        /// 'InputRouteNameControls.Strip' for every regularity up to the crosspoint strip count
        /// that holds the CrosspointControls.Name ControlGroup, which is the control used to populate the led text of 
        /// each inputs buttons when in the Matrix GUI.
        /// </summary>
        private void BuildCrosspointInputRouteNamesControlGroups()
        {
            foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                AssignerRegularity.PerStrip, minRegular: 1, maxRegular: MaxMatrixGUICrosspointCols))
            {
                for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
                {
                    ControlGroup crosspointControlGroup = new ControlGroup(
                        new ControlGroupId("InputRouteNameControls", controlGroupSpecifier.Regularity, controlGroupSpecifier.Regular, rowNumber));
                    crosspointControlGroup.AddControl("CrosspointControls.Name");
                }
            }
        }

        // This controls which crosspoint a Strip FP is selected to edit/ do stuff with, aka FE only.
        /// <summary>
        /// Creates a ControlGroup labelled 'CrosspointSelectControls' for every regularity up to the 
        /// crosspoint strip count that holds a ControlGroup labelled 'CrosspointControls.Selected' for
        /// every row of the crosspoint, which the FrontEndcontrols to allow the panel to select which 
        /// crosspoints strips are affected by the operating bank.
        /// </summary>
        private void BuildGUICrosspointSelectorsControlGroups()
        {
            foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(
                AssignerRegularity.PerStrip, minRegular: 1, maxRegular: MaxMatrixGUICrosspointCols))
            {
                // One group per strip holds eight Selected controls, one per row, in the same row
                // order as the MatrixCrosspointSelector functions.
                var controlGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId("CrosspointSelectControls"));
                for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
                {
                    controlGroup.AddControl("CrosspointControls.Selected", index: rowNumber);
                }
            }
        }

        // This controls which crosspoint row a strip FP is selected to edit/ do stuff with, aka FE only.
        /// <summary>
        /// Creates a ControlGroup labelled 'CrosspointRowSelectControls' that holds a ControlGroup
        /// 'CrosspointControls.RowSelected' for every row of the crosspoint, which the FrontEndcontrols to
        /// allow the panel to select which row is affected by the operating bank of a strip.
        /// </summary>
        private void BuildGUIRowSelectorsControlGroups()
        {
            // A single group that is not tied to a strip. Its eight RowSelected controls pair with
            // the eight MatrixInputRowSelector functions.
            var controlGroup = new ControlGroup("CrosspointRowSelectControls", AssignerRegularity.PerConsole, 0, 0);
            for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
            {
                controlGroup.AddControl("CrosspointControls.RowSelected", index: rowNumber);
            }
        }

        /// <summary>
        /// Creates a FunctionGroup labelled 'MatrixOutputFunctions' for every regularity up to the crosspoint
        /// strip count that holds the Out Path Label formatting aswell as path label and ralvodor FunctionGroups, 
        /// which are the functions used to populate the 'Route-to' buttons and color their ralvodor's when in the 
        /// Matrix GUI.
        /// 
        /// Also creates an 'MatrixOutputFunctions.Empty' for every control available, as a single logical display has
        /// no functions to send aswell as the hidden strip which has no output path capabilites.
        /// </summary>
        private void BuildOutputPathLabelsFunctionGroups()
        {
            var crosspointOutNamesFunctionGroupSpecifiers
                = GetFunctionGroupSpecifiers(
                    AssignerRegularity.PerMatrixChan,
                    minRegular: AssignerRegularityHelper.Min(AssignerRegularity.PerMatrixChan),
                    maxRegular: AssignerRegularityHelper.Max(AssignerRegularity.PerMatrixChan));

            foreach (var functionGroupSpecifier in crosspointOutNamesFunctionGroupSpecifiers)
            {
                // The functions below are added in order to match the controls in
                // MatrixOutputControls: title, name, ralvodor, colour, visibility and DSP
                // deallocation.
                var matrixOutputFunctionGroup = new FunctionGroup(
                    new FunctionGroupId("MatrixOutputFunctions", functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, 0));

                // The name format matches the one registered in BuildRegularDisplayFunctions, so
                // the display text reads "OUT 01" for output 1.
                matrixOutputFunctionGroup.AddFunction(
                    "RegularFormatDisplay.OUT {0:00}", functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular);

                // The null regularity, regular and index leave the network path unbound here.
                matrixOutputFunctionGroup.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);
                matrixOutputFunctionGroup.AddFunction("PathRalvodor", null, null, null, AssignerFunctionLocation.AudioServer);
                matrixOutputFunctionGroup.AddFunction("PathColour", null, null, null, AssignerFunctionLocation.AudioServer);
                matrixOutputFunctionGroup.AddFunction("PathInUse", null, null, null, AssignerFunctionLocation.AudioServer);
                matrixOutputFunctionGroup.AddFunction("DSPDeallocated", null, null, null, AssignerFunctionLocation.AudioServer);
            }

            foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerConsole,
                AssignerRegularityHelper.Min(AssignerRegularity.PerConsole),
                AssignerRegularityHelper.Max(AssignerRegularity.PerConsole)))
            {
                // Has the same six slots as MatrixOutputControls. Four carry no function, the
                // visibility slot holds LED off, and the last carries no function, which blanks
                // the column when no output is shown.
                var matrixOutputFunctionGroup = new FunctionGroup(
                    new FunctionGroupId("MatrixOutputFunctions.Empty",
                    functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, 0));

                for (int i = 0; i < 4; i++)
                {
                    matrixOutputFunctionGroup.AddFunction(NoFunctionId);
                }
                matrixOutputFunctionGroup.AddFunction(LedOffId);
                matrixOutputFunctionGroup.AddFunction(NoFunctionId);

            }
        }

        /// <summary>
        /// Creates a FunctionGroup labelled 'CrosspointFunctions' for every regularity up to the number of strips
        /// that also holds a FunctionGroup of the label formatting, volume knobs, and dash.
        /// 
        /// Also creates an 'InactiveCrosspointFunctions' for every visible function.
        /// </summary>
        private void BuildCrosspointFunctionGroups()
        {
            foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(
                AssignerRegularity.PerMatrixChan,
                minRegular: AssignerRegularityHelper.Min(AssignerRegularity.PerMatrixChan),
                maxRegular: AssignerRegularityHelper.Max(AssignerRegularity.PerMatrixChan)))
            {
                for (int rowNumber = 1; rowNumber <= MaxMatrixCrosspointInputRows; rowNumber++)
                {
                    var matrixCrosspointFunctionGroup = new FunctionGroup(
                        new FunctionGroupId("CrosspointFunctions", functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, rowNumber));

                    // The same CrosspointIn function is added twice so that both the InButton and
                    // InLed controls bind to it.
                    var crosspointInFunction = new NetworkFunctionId("CrosspointIn", functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, rowNumber, AssignerFunctionLocation.AudioServer);
                    matrixCrosspointFunctionGroup.AddFunction(crosspointInFunction);
                    matrixCrosspointFunctionGroup.AddFunction(crosspointInFunction);
                    // The InputNum control shows the row number as plain text in the default LED
                    // colour.
                    matrixCrosspointFunctionGroup.AddFunction(
                            CommonFunctionStore.GetDisplayFunctionId(
                                rowNumber.ToString(),
                                default(LedColourType)));

                    // Added three times to fill the GainKnob, GainText and GainLevel slots in that
                    // order.
                    var crosspointGainFunction = new NetworkFunctionId("CrosspointGain", functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, rowNumber, AssignerFunctionLocation.AudioServer);
                    matrixCrosspointFunctionGroup.AddFunction(crosspointGainFunction);
                    matrixCrosspointFunctionGroup.AddFunction(crosspointGainFunction);
                    matrixCrosspointFunctionGroup.AddFunction(crosspointGainFunction);
                    // LED on fills the Visible slot, and the matrix lock toggle fills the Editable
                    // slot.
                    matrixCrosspointFunctionGroup.AddFunction(LedOnId);

                    matrixCrosspointFunctionGroup.AddFunction("ToggleSwitch.MatrixLock", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface);
                }
            }

            // A one-off group for rows that have nothing to show. It has eight slots, the same as
            // CrosspointControls.
            var inactiveFunctionGroup
                = new FunctionGroup(new FunctionGroupId("InactiveCrosspointFunctions", AssignerRegularity.PerConsole, 0, 0));

            for (int i = 0; i < 6; i++) //6 is the amount of visible functions in a strip that need to be turned off
            {
                inactiveFunctionGroup.AddFunction(NoFunctionId);
            }
            // This seventh slot lines up with Visible and turns it off. The eighth slot covers
            // Editable.
            inactiveFunctionGroup.AddFunction(LedOffId);
            inactiveFunctionGroup.AddFunction(NoFunctionId);
        }

        /// <summary>
        /// Creates a FunctionGroups labelled 'InputRouteNameFunctions' for every regularity up to the crosspoint strip count
        /// that holds the InputRouteName FunctionGroups, which are the functions used to populate the text of the input
        /// buttons when in the Matrix GUI.
        /// </summary>
        private void BuildCrosspointInputRouteNamesFunctionGroups()
        {
            // Builds names for each path in the MATRIX, however routing into output 13+ is not allowed.
            // This doesn't impact FP functionality, but does send some unnecessary packets.
            // No value should be sent from FP to FE for output 13 to 16 path names
            // value sourced from FE for output 13 to 16 path names set to 0.
            foreach (var crosspointFunctionGroupSpecifier in GetFunctionGroupSpecifiers(
                AssignerRegularity.PerMatrix,
                AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix),
                AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix)))
            {
                // Runs 32 rows for every matrix regular, so the count grows with the number of
                // matrices. Each group has a single function to match the single Name control.
                for (int rowNumber = 1; rowNumber <= MaxMatrixCrosspointInputRows; rowNumber++)
                {
                    var crosspointLabelFunctionGroup = new FunctionGroup(
                        new FunctionGroupId("InputRouteNameFunctions", crosspointFunctionGroupSpecifier.Regularity, crosspointFunctionGroupSpecifier.Regular, rowNumber));

                    // This is bound later through the null regularity, regular and index, as with
                    // the path label functions.
                    crosspointLabelFunctionGroup.AddFunction("InputRouteName", null, null, null, AssignerFunctionLocation.AudioServer);
                }
            }
        }

        /// <summary>
        /// Creates a FunctionGroups labelled 'CrosspointSelectFunctions' that holds a FunctionGroup for
        /// every regularity up to the crosspoint strip count that also holds a FunctionGroup for the crosspoints
        /// rows that are indicating which lights are lit when the strip is being operated by the chosen control bank.
        /// </summary>
        private void BuildGUICrosspointSelectorsFunctionGroups()
        {
            foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(
                AssignerRegularity.PerStrip, minRegular: 1, maxRegular: MaxMatrixGUICrosspointCols))
            {
                var functionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("CrosspointSelectFunctions"));
                for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
                {
                    // Adds one selector per visible row, in row order. Rows beyond 8 get no
                    // selector.
                    functionGroup.AddFunction("MatrixCrosspointSelector", index: rowNumber);
                }
            }
        }

        /// <summary>
        /// Creates a FunctionGroup labelled 'CrosspointRowSelectFunctions' that holds a FunctionGroup for
        /// the crosspoints rows that are indicating which lights are lit when the strip FP is being edited.
        /// </summary>
        private void BuildGUIRowSelectorsFunctionGroups()
        {
            var functionGroup = new FunctionGroup("CrosspointRowSelectFunctions", AssignerRegularity.PerConsole, 0, 0);
            for (int rowNumber = 1; rowNumber <= MaxMatrixGUICrosspointRows; rowNumber++)
            {
                functionGroup.AddFunction("MatrixInputRowSelector", index: rowNumber);
            }
        }

        /// <summary>
        /// Creates a RegularFormatDisplayFunction for every regularity in Matrix.
        /// </summary>
        private void BuildRegularDisplayFunctions()
        {
            // Registers the display functions by name. BuildOutputPathLabelsFunctionGroups refers
            // to these names as strings, so the names must stay the same in both places.
            foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(
                AssignerRegularity.PerMatrixChan,
                minRegular: AssignerRegularityHelper.Min(AssignerRegularity.PerMatrixChan), maxRegular: AssignerRegularityHelper.Max(AssignerRegularity.PerMatrixChan)))
            {
                //Regular display
                new RegularFormatDisplayFunction("RegularFormatDisplay.OUT {0:00}", functionGroupSpecifier.Regularity,
                    functionGroupSpecifier.Regular, 0, "OUT {0:00}", true);
            }
        }
    }
}
