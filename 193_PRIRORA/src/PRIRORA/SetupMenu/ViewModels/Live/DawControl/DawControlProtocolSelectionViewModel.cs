using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    /// <summary>
    /// View model for selecting the Daw control protocol to use
    /// </summary>
    public class DawControlProtocolSelectionViewModel
        : ContainerViewModel
        , ILoadsInAssignerScope
    {
        private LedSwitchAssignerControlViewModel dawControlHui;
        private LedSwitchAssignerControlViewModel dawControlMcu;

        /// <summary>
        /// Constructor
        /// </summary>
        public DawControlProtocolSelectionViewModel()
        {
            // Only HUI is added as a child and built in scope, so DawControlMcu stays null in this
            // class.
            AddChildren(DawControlHui = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// HUI mode button
        /// </summary>
        public LedSwitchAssignerControlViewModel DawControlHui
        {
            get => dawControlHui;
            set => dawControlHui = value;
        }

        /// <summary>
        /// Mackie mode button
        /// </summary>
        public LedSwitchAssignerControlViewModel DawControlMcu
        {
            get => dawControlMcu;
            set => dawControlMcu = value;
        }
        /// <summary>
        /// Loads this item into scope
        /// </summary>
        /// <param name="assignerScope">The scope to load this item into</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // "Hui" is the name the control is built under within the scope.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { DawControlHui, "Hui" },
            });
        }
    }
}
