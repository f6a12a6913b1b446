using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Allows favourite views to be selected from the interface
    /// </summary>
    public class RegistrySet : AssignerFunction
    {
        private AutoEventAssignerControl helperControl;
        private AutoEventAssignerControl selectControl;
        private int signalNumber;
        private AssignerRegularity regularity;
        private int function;

        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="GraphicsAssigner.RegistrySet"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="signalNumber">Signal number.</param>
        /// <param name="regularity">Regularity.</param>
        /// <param name="function">Function.</param>
        public RegistrySet(string name, int signalNumber,
                              AssignerRegularity regularity,
                              int function) : base(
            name, regularity, signalNumber, function, DisplayAs.DisplayAsInt, null,
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet, true)
        {
            this.signalNumber = signalNumber;
            this.regularity = regularity;
            this.function = function;

            // Create sub-controls

            this.helperControl = new AutoEventAssignerControl
                (name + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            // The select control is reassigned whenever the helper reports a new favourite view
            // name, so switch presses always reach the currently selected view.
            this.selectControl = new AutoEventAssignerControl
                (name + "_HelperSelectControl", 
                 AssignerRegularity.PerConsole, 0, 0);

            // Observe helper event
            this.helperControl.DisplayChanged += this.OnHelperDisplayChanged;

            // Connect to master control 
            Assigner.TheAssigner.AssignByName
                (this.helperControl, "SelectedSSFavoriteView",
                 this.regularity, this.signalNumber, this.function,
                 AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Passes changes in the master control to the sub-controls
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void OnHelperDisplayChanged(object sender, ValueEventArgs e)
        {
            // The helper's display text is used as the function name to assign; the cast assumes
            // the helper only raises text values, and any other argument type would throw here.
            Assigner.TheAssigner.AssignByName(this.selectControl,
                                              (e as TextValueEventArgs).
                                              TxtValue, this.regularity, 
                                              this.signalNumber, this.function,
                                              AssignerFunctionLocation.Here);
        }
        
        /// <summary>
        /// For this class, only SwitchValueEventArgs are interesting.
        /// Pass to the sub-control.
        /// </summary>
        protected override void 
            Input(ValueEventArgs e)
        {
            // Other value types are dropped, so only switch presses reach the selected favourite
            // view.
            if (e is SwitchValueEventArgs)
            {
                // Send parameter to the sub-control
                this.selectControl.Send(e);
            }
        }
    }
}
