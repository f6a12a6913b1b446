/*
 * Represents one path button on the tablet, identified by a regularity and regular. It pairs a
 * bus-select control with name, channel type, channel number and colour displays. The constructor
 * builds their assigner controls from the prefix, regularity and regular, and assigns the aux
 * control group to an "AuxFunctions" group for that regularity. The root view model drives
 * selection and channel-priority changes through the two methods below.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using static PRIRORA.LiveTabletBridge.MVVM.ScreenQueryionControl;

namespace PRIRORA.LiveTabletBridge
{
    public class TabletRegularityButtonViewModel : ContainerViewModel
    {
        public MVVM.ScreenQueryionControl BusSelect { get; }
        public LabelDisplayViewModel PathName { get; }
        public LabelDisplayViewModel ChannelType { get; }
        public LabelDisplayViewModel PathRegular { get; }
        public LedAssignerControlViewModel PathColour { get; }
        public int DisplayNumberForRegular { get; private set; }
        public RegularAndRegularity RegularityRegular { get; }

        public TabletRegularityButtonViewModel(string instPrefix, RegularAndRegularity regularityAndRegular, int numStrips, LayerMetadataChangeDelegate onNewAuxAssignment, ScreenQueryedDelegate onNewScreenQueryed)
        {
            this.RegularityRegular = regularityAndRegular;

            // Enum ToString gives the member name, so prefix "T." with PerAux yields "T.PerAux",
            // and regular 3 then gives the control name "T.PerAuxControl3".
            var panelName = instPrefix + this.RegularityRegular.Regularity.ToString();

            AddChildren(
                BusSelect = new MVVM.ScreenQueryionControl(RegularityRegular, onNewAuxAssignment, numStrips, onNewScreenQueryed),
                PathName = new LabelDisplayViewModel(),
                ChannelType = new LabelDisplayViewModel(),
                PathRegular = new LabelDisplayViewModel(),
                PathColour = new LedAssignerControlViewModel()
                );

            DisplayNumberForRegular = PathNumMapViewer.TheViewer.GetDisplayNumber(RegularityRegular.Regularity, RegularityRegular.Regular);

            var panelScope = new AssignerScope { Regularity = RegularityRegular.Regularity, Regular = RegularityRegular.Regular };
            BusSelect.BuildAssignerControl(panelScope, panelName + "Control" + RegularityRegular.Regular);

            // The display controls share the same regularity and regular as the bus select but are
            // named under the "AuxControls." prefix.
            var scopeWithSelectorName = panelScope.Extend(instPrefix + "AuxControls.");
            scopeWithSelectorName.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { PathName, "PathName"},
                { ChannelType, "ChannelType"},
                { PathRegular, "ChannelNo"},
                { PathColour, "PathColour"},
            });

            UtilsLib.Singleton<AssignerGroups.GroupManager>.Instance.Assign(new ControlGroupId(instPrefix + "AuxControls", this.RegularityRegular.Regularity, this.RegularityRegular.Regular, 0), new FunctionGroupId("AuxFunctions" + this.RegularityRegular.Regularity, this.RegularityRegular.Regularity, this.RegularityRegular.Regular, 0));
        }

        /// <summary>
        /// Selected only when both regularity and regular match, so the same regular under another
        /// regularity deselects this button.
        /// </summary>
        public void OnChangeOfSelection(AssignerRegularity regularity, int regular)
        {
            BusSelect.Selected = regular == RegularityRegular.Regular && regularity == RegularityRegular.Regularity;
        }

        /// <summary>
        /// The flag is set before GenerateResults so the regenerated results use the new priority.
        /// </summary>
        public void OnChannelPriorityChanged(bool bStemsFirst)
        {
            BusSelect.m_stemsFirst = bStemsFirst;
            BusSelect.GenerateResults();
        }
    }
}
