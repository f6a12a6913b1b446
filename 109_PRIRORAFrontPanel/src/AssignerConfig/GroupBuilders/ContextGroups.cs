/*
 * Defines the assigner control and function groups for the context labels and the context legend
 * front panel. Most of the panel's control and function ids come from a label adaptor created with
 * the prefix "Control.Context.". The three overrides each call private builders in this class.
 * Control groups get a two-control label group, a four-level nested legend chain and a separate
 * nine-control legend group. Function groups get label functions plus one group of adaptor
 * function ids. Only BuildHelperFunctions sets the adaptor field, so it must run before the other
 * two overrides or their adaptor lookups find the field null.
 */
using PRIRORA;
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal class ContextGroups : GroupBuilder
    {
        /// <summary>
        /// Supplies the ids for the legend swap controls and for FPFunctions; it stays null until
        /// BuildControlHelperFunctions assigns it.
        /// </summary>
        private FunctionPanelLabelAdaptor m_controlFunctionPanelLabelAdaptor;

        public ContextGroups()
            : base()
        {
        }

        protected override void BuildControlGroups()
        {
            // The label group is built before the front-panel groups, but neither builder reads
            // anything the other creates, and only the second one needs the adaptor.
            BuildLabelControlGroup();
            BuildFPControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildLabelFunctionGroups();
            BuildFPFunctionGroups();
        }

        protected override void BuildHelperFunctions()
        {
            BuildControlHelperFunctions();
        }

        private void BuildLabelControlGroup()
        {
            // Like ContextLegendFP, this group is per surface with arguments 1 and 0, whereas the
            // other groups in this class are per console with 0 and 0; its two controls are given
            // by literal names.
            ControlGroup contextLabelsControlGroup =
                new ControlGroup("ContextLabels", AssignerRegularity.PerSurface, 1, 0);

            contextLabelsControlGroup.AddControl("ChannelType");
            contextLabelsControlGroup.AddControl("ChannelNo");
        }

        private void BuildFPControlGroups()
        {
            // Builds a chain of four per-console groups, each added into the one before it:
            // ContextLegendFP.PerSurface contains ContextLegendFPSection, which contains
            // ContextLegendFPPage, which contains ContextLegendFPSwap; only the innermost group
            // receives controls.
            var contextLegendFPSectionControlGroup = new ControlGroup("ContextLegendFP.PerSurface", AssignerRegularity.PerConsole, 0, 0);
            var contextLegendSectionControlGroup = new ControlGroup("ContextLegendFPSection", AssignerRegularity.PerConsole, 0, 0);
            contextLegendFPSectionControlGroup.AddControlGroup(contextLegendSectionControlGroup);
            var contextLegendFPPageControlGroup = new ControlGroup("ContextLegendFPPage", AssignerRegularity.PerConsole, 0, 0);
            contextLegendSectionControlGroup.AddControlGroup(contextLegendFPPageControlGroup);
            var contextLegendFPSwapControlGroup = new ControlGroup("ContextLegendFPSwap", AssignerRegularity.PerConsole, 0, 0);
            contextLegendFPPageControlGroup.AddControlGroup(contextLegendFPSwapControlGroup);

            // Reads ten control ids from the adaptor, so this throws NullReferenceException if
            // BuildControlHelperFunctions has not yet run.
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.TitleControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.TopLeftSwitchControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.TopLeftLabelControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.EncoderControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.EncoderPressControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.EncoderLabelControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.BottomLeftSwitchControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.BottomLeftLabelControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.BottomRightSwitchControlId);
            contextLegendFPSwapControlGroup.AddControl(m_controlFunctionPanelLabelAdaptor.BottomRightLabelControlId);
            
            // A separate group that is not added to the chain above; its nine controls are literal
            // strings under the ContextLegendFP. prefix rather than adaptor ids.
            var contextLegendFPControlGroup = new ControlGroup("ContextLegendFP", AssignerRegularity.PerSurface, 1, 0);
            contextLegendFPControlGroup.AddControl("ContextLegendFP.FunctionName");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.TopLed");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.TopLabel");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.KnobLed");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.KnobLabel");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.LeftLed");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.LeftLabel");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.RightLed");
            contextLegendFPControlGroup.AddControl("ContextLegendFP.RightLabel");
        }

        private void BuildLabelFunctionGroups()
        {
            // Per-console group holding two functions referred to only by their literal names.
            var selectedPathLabelsFunctions =
                new FunctionGroup("SelectedPathLabelsFunctions", AssignerRegularity.PerConsole, 0, 0);

            selectedPathLabelsFunctions.AddFunction("MasterSelectedPathShortFormatRegularity");
            selectedPathLabelsFunctions.AddFunction("MasterSelectedPathLongFormatRegular");

            var matrixSelectedCrosspointLabelsFunctions = 
                new FunctionGroup("MatrixSelectedCrosspointLabelsFunctions", AssignerRegularity.PerConsole, 0, 0);
            // This overload also passes per-console regularity, 0, 0 and the Here location for
            // this one function; the group's second entry is GroupBuilder.NoFunctionId.
            matrixSelectedCrosspointLabelsFunctions.AddFunction("MatrixSelectedOutputFormat2", AssignerRegularity.PerConsole, 0, 0,
                location: AssignerFunctionLocation.Here);
            matrixSelectedCrosspointLabelsFunctions.AddFunction(GroupBuilder.NoFunctionId);
        }

        private void BuildFPFunctionGroups()
        {
            // Takes nine function ids from the adaptor, one for each swap-group control except the
            // plain encoder control; for the encoder only the press and label ids appear here.
            // Like the control builder, this needs the adaptor field to be set first.
            var fpFunctionsFunctionGroup = new FunctionGroup("FPFunctions", AssignerRegularity.PerConsole, 0, 0);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.TitleFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.TopLeftSwitchFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.TopLeftLabelFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.EncoderPressFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.EncoderLabelFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.BottomLeftSwitchFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.BottomLeftLabelFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.BottomRightSwitchFunctionId);
            fpFunctionsFunctionGroup.AddFunction(m_controlFunctionPanelLabelAdaptor.BottomRightLabelFunctionId);
        }

        private void BuildControlHelperFunctions()
        {
            // The prefix, per-console regularity and 0 given here are the adaptor's only inputs,
            // so every adaptor id used in this class comes from this one construction.
            m_controlFunctionPanelLabelAdaptor = new FunctionPanelLabelAdaptor("Control.Context.", AssignerRegularity.PerConsole, 0);
        }
    }
}
