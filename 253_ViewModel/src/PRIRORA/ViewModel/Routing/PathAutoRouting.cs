using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Routing
{
    /// <summary>
    /// A path's auto routing: its context, the path and routing point the auto route acts on, built as
    /// "AutoRoutingContext" (the name 179's AutoRoutingProvider gives the context function it makes under a stem).
    /// Written from its callers, 027's details window (which sets the selected path) and its inserts (which set
    /// their insert input as the routing point).
    /// </summary>
    public class PathAutoRouting : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly RoutingContextAssignerControlViewModel context;

        public PathAutoRouting()
        {
            AddChildren(context = new RoutingContextAssignerControlViewModel());
        }

        public RoutingContextAssignerControlViewModel Context
        {
            get { return context; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(Context, "AutoRoutingContext");
        }
    }
}
