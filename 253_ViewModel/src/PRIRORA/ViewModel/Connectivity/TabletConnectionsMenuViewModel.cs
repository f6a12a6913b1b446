namespace PRIRORA.ViewModel.Connectivity
{
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The tablet connections part of the connectivity page: the tablet controller list, on the
    /// page's "ControllerConnections" control.
    /// </summary>
    public class TabletConnectionsMenuViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TabletConnectionsMenuViewModel()
        {
            this.AddChildren(this.TabletControllerListVm = new TabletControllerListViewModel());
        }

        public TabletControllerListViewModel TabletControllerListVm { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(this.TabletControllerListVm, "ControllerConnections");
        }
    }
}
