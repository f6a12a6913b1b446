namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A real value with the switch that selects it (e.g. onto an encoder) and, for some, a second
    /// real value shown with it. The value's control is named after the parameter, the switch's
    /// "Select" and the parameter's name.
    /// </summary>
    public class SelectableRealAssignerControlData : ContainerViewModel, ISelectableRealValue, IBuildsAssignerControl
    {
        public SelectableRealAssignerControlData(bool mapOnApplied = true, RealAssignerControlViewModel secondaryRealValueViewModel = null)
        {
            MapOnApplied = mapOnApplied;
            RealValueViewModel = new RealAssignerControlViewModel();
            SelectViewModel = new LedSwitchAssignerControlViewModel();
            SecondaryRealValueViewModel = secondaryRealValueViewModel;
            AddChildren(RealValueViewModel, SelectViewModel);
            AddChildren(secondaryRealValueViewModel);
        }

        /// <summary>As the maker gave it; nothing in the build reads it yet.</summary>
        public bool MapOnApplied { get; private set; }

        public RealAssignerControlViewModel RealValueViewModel { get; private set; }

        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>The second value, or null where there is none.</summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel { get; private set; }

        /// <summary>
        /// Builds the value's control named parameterName in the scope and the switch's control
        /// named "Select" + parameterName; true when both are built.
        /// </summary>
        public bool ConfigureAndLoadAssignerControls(AssignerScope assignerScope, string parameterName)
        {
            bool valueBuilt = RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, parameterName);
            bool selectBuilt = SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "Select" + parameterName);
            return valueBuilt && selectBuilt;
        }

        /// <summary>
        /// As a builder in a scope's control list (the effects panels): the value and its switch,
        /// named as ConfigureAndLoadAssignerControls names them.
        /// </summary>
        public bool BuildAssignerControl(AssignerScope assignerScope, string controlName)
        {
            return ConfigureAndLoadAssignerControls(assignerScope, controlName);
        }

        public bool DestroyAssignerControl()
        {
            bool valueDestroyed = RealValueViewModel.DestroyAssignerControl();
            bool selectDestroyed = SelectViewModel.DestroyAssignerControl();
            return valueDestroyed && selectDestroyed;
        }
    }
}
