namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A soft key: an LED switch with the label of the function in its slot. Both load in the
    /// scope of the key (its index), as "Switch" and "DisplayName".
    /// </summary>
    public class SoftKeyLedSwitchAndLabelAssignerControlViewModel : LedSwitchAssignerControlViewModel, ILoadsInAssignerScope
    {
        public SoftKeyLedSwitchAndLabelAssignerControlViewModel()
        {
            AddChildren(Label = new LabelDisplayViewModel());
        }

        public LabelDisplayViewModel Label { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            BuildAssignerControl(assignerScope, "Switch");
            Label.BuildAssignerControl(assignerScope, "DisplayName");
        }
    }
}
