/*
 * Provides a switch that sends an assigned path to the console's master selected path when
 * pressed, and lights its LED afterwards. One event control tracks the path assigned to this
 * fader. A second control tracks the master selected path and also sends the new selection. Input
 * is valid only while an assigned path exists. The LED goes off whenever the assignment changes or
 * the master selection moves to a different path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class FaderPathCallAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Regularity of the assigned path. Zero means no path is assigned, which blocks presses.
        /// </summary>
        private AssignerRegularity regularity;

        private int regular;

        /// <summary>
        /// Last reported master selected path, used to compare against the assigned path.
        /// </summary>
        private AssignerRegularity faderRegularity;

        private int faderRegular;

        private readonly EventAssignerControl faderSelectedPath;

        public FaderPathCallAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            NetworkFunctionId assignedPathFunctionId)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch)
        {
            var masterSelectedPath = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole,
                0, 0, AssignerFunctionLocation.Here);

            faderSelectedPath = new EventAssignerControl(name + ".SelectedPath", regularity, regular, index);
            faderSelectedPath.DisplayChanged += FaderSelectedPathDisplayChanged;
            Assigner.TheAssigner.AssignById(faderSelectedPath, masterSelectedPath);

            var assignedPath = new EventAssignerControl(name + ".AssignedPath", regularity, regular, index);
            assignedPath.DisplayChanged += AssignedPathDisplayChanged;
            Assigner.TheAssigner.AssignById(assignedPath, assignedPathFunctionId);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only a press acts. Releases and any other kind of value are ignored.
            if (e is SwitchValueEventArgs && ((SwitchValueEventArgs) e).SwitchValue == SwitchEventType.Press)
            {
                CallAssignedPath();
            }
        }

        private void AssignedPathDisplayChanged(object sender, ValueEventArgs e)
        {
            var regularityRegular = e as RegularityRegularValueEventArgs;
            if (regularityRegular == null)
            {
                return;
            }

            regularity = regularityRegular.Regularity;
            regular = regularityRegular.Regular;

            // Zero regularity makes input invalid. The LED is reset because the newly assigned
            // path may not be the selected one.
            var enabled = regularity != 0;
            SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid);
            SendToDisplays(LedValueEventArgs.Off);
        }
        
        private void FaderSelectedPathDisplayChanged(object sender, ValueEventArgs e)
        {
            var regularityRegular = e as RegularityRegularValueEventArgs;
            if (regularityRegular == null)
            {
                return;
            }

            faderRegularity = regularityRegular.Regularity;
            faderRegular = regularityRegular.Regular;
            
            // This only turns the LED off. Only a press in CallAssignedPath turns it on.
            if (!IsAssignedPathSelected())
            {
                SendToDisplays(LedValueEventArgs.Off);
            }
        }

        private void CallAssignedPath()
        {
            // Does nothing while no path is assigned, so no empty selection is sent.
            if (regularity == 0)
            {
                return;
            }

            var selectPathArgs = new RegularityRegularValueEventArgs(regularity, regular);
            faderSelectedPath.Send(selectPathArgs);

            SendToDisplays(LedValueEventArgs.On);
        }

        private bool IsAssignedPathSelected()
        {
            if (regularity == 0)
            {
                return false;
            }

            if (faderRegularity == 0)
            {
                return false;
            }

            return faderRegularity == regularity
                    && faderRegular == regular;
        }
    }
}
