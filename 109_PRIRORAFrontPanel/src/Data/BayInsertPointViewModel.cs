/*
 * Bundles the controls of one insert point: send and return route name lists, an insert LED switch
 * and an insert box. The constructor creates and registers all four children. LoadInScope builds
 * the first three as assigner controls under fixed names and then loads InsertBox through
 * ExtendAndLoad.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Data
{
    public class BayInsertPointViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public BayInsertPointViewModel()
        {
            this.AddChildren(
                SendRoutes = new RouteNamesAssignerControlViewModel(),
                ReturnRoutes = new RouteNamesAssignerControlViewModel(),
                InsertButton = new LedSwitchAssignerControlViewModel(),

                InsertBox = new InsertBoxViewModel()
            );
        }

        internal string Name { get; set; }

        public RouteNamesAssignerControlViewModel SendRoutes { get; private set; }
        public RouteNamesAssignerControlViewModel ReturnRoutes { get; private set; }
        public LedSwitchAssignerControlViewModel InsertButton { get; private set; }
        public InsertBoxViewModel InsertBox { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The dictionary is keyed by the control objects, so passing the same control twice
            // would throw ArgumentException while the initializer runs.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this.SendRoutes, "SendRoutes" },
                { this.ReturnRoutes, "ReturnRoutes" },
                { this.InsertButton, "InsertButton" },
            });

            // The empty key adds no name segment, so InsertBox loads alongside this point's own
            // controls rather than under a dotted prefix.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                { "", this.InsertBox }
            });
        }
    }
}
