/*
 * Holds the controls for one stem's details: select and route-in switches, name and path number
 * labels, a level and a feed point. The constructor creates and registers the children, and
 * LoadInScope binds each one to a named parameter, so Number must be set before loading.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class StemDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public StemDetailsViewModel()
        {
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                RouteIn = new LedSwitchAssignerControlViewModel(),
                Name = new LabelDisplayViewModel(),
                PathNumber = new LabelDisplayViewModel(),
                Level = new RealAssignerControlViewModel(),
                FeedPoint = new BusFeedPointNameAssignerControlViewModel()
            );
        }

        public LedSwitchAssignerControlViewModel Select { get; private set; }
        public LedSwitchAssignerControlViewModel RouteIn { get; private set; }
        public LabelDisplayViewModel Name { get; private set; }
        public LabelDisplayViewModel PathNumber { get; private set; }
        public RealAssignerControlViewModel Level { get; private set; }
        public BusFeedPointNameAssignerControlViewModel FeedPoint { get; private set; }

        public int Number { get; set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var scope = assignerScope.Extend("StemDetails."))
            {
                // Number is read only here, so changing it after loading has no effect until
                // LoadInScope runs again.
                scope.Index = Number;
                // The feed point control is bound under the key "PrePost" rather than its property
                // name, while every other key matches its property.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Select, "Select" },
                    { RouteIn, "RouteIn" },
                    { Name, "Name" },
                    { PathNumber, "PathNumber" },
                    { Level, "Level" },
                    { FeedPoint, "PrePost" }
                });
            }
        }

        public void ToggleRouteIn()
        {
            // Route-in is toggled by sending a press through its control.
            RouteIn.SendPress();
        }
    }
}
