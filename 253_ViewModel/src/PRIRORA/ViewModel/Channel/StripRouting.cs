/*
 * Collects a strip's routing view: two LEDs that choose whether input/output routes or insert
 * routes are shown, a scroll position for the route list, and two route point selection views.
 * Loading first passes the scope to the scoped children and then binds the three direct controls
 * by name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using AssignerTypes = PRIRORA.NetworkTypes.Enums;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Channel
{
    public class StripRouting : ContainerViewModel, ILoadsInAssignerScope
    {
        public StripRouting()
        {
            AddChildren(
                ShowInputOutputRoutes = new LedAssignerControlViewModel(),
                ShowInsertRoutes = new LedAssignerControlViewModel(),
                ListScrollPosition = new RealAssignerControlViewModel(),
                InputOutputRoutePointSelection = new InputOutputRoutePointSelectionsViewModel(),
                InsertRoutePointSelectionsViewModel = new InsertRoutePointSelectionsViewModel()
            );
        }

        public LedAssignerControlViewModel ShowInputOutputRoutes { get; private set; }
        public LedAssignerControlViewModel ShowInsertRoutes { get; private set; }
        public RealAssignerControlViewModel ListScrollPosition { get; private set; }
        public InputOutputRoutePointSelectionsViewModel InputOutputRoutePointSelection { get; private set; }
        public InsertRoutePointSelectionsViewModel InsertRoutePointSelectionsViewModel { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The two route point selection views are not in the dictionary below, so this call,
            // made before the direct controls are bound, is their only way of getting the scope.
            LoadAllScopedChildren(assignerScope);
            // The scroll position binds under "RoutesListScrollPosition", not under its property
            // name.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { ShowInputOutputRoutes, "ShowInputOutputRoutes" },
                { ShowInsertRoutes, "ShowInsertRoutes" },
                { ListScrollPosition, "RoutesListScrollPosition" },
            });
        }
    }
}
