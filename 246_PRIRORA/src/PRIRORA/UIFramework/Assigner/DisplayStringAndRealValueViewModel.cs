namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A real value with the text field that shows and takes it, each on its own control.
    /// </summary>
    public class DisplayStringAndRealValueViewModel : ContainerViewModel
    {
        public DisplayStringAndRealValueViewModel()
        {
            AddChildren(Value = new RealAssignerControlViewModel(), DisplayString = new ValueDisplayStringViewModel());
        }

        public RealAssignerControlViewModel Value { get; private set; }

        public ValueDisplayStringViewModel DisplayString { get; private set; }

        /// <summary>
        /// Builds the value's control named valueControlName and the text field's control named
        /// displayControlName in the scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope, string valueControlName, string displayControlName)
        {
            Value.ConfigureAndLoadAssignerControl(assignerScope, valueControlName);
            DisplayString.ConfigureAndLoadAssignerControl(assignerScope, displayControlName);
        }
    }
}
