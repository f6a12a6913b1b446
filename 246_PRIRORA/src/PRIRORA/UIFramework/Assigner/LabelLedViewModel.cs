namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A labelled LED (a route button with its name): the LED view model it is given and a label,
    /// built together in one scope.
    /// </summary>
    public class LabelLedViewModel : ViewModel
    {
        public LabelLedViewModel(IHasBoolLedStateAndMainColour led)
        {
            Led = led;
            AddChildren(Label = new LabelDisplayViewModel());
        }

        public LabelDisplayViewModel Label { get; private set; }

        public IHasBoolLedStateAndMainColour Led { get; private set; }

        /// <summary>
        /// Builds the label under labelControlName and the LED under ledControlName in the scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope, string labelControlName, string ledControlName)
        {
            Label.BuildAssignerControl(assignerScope, labelControlName);
            Led.BuildAssignerControl(assignerScope, ledControlName);
        }
    }
}
