/*
 * View model for the details of one master path: two LED switches and two labels are created as
 * children, then built in the scope obtained by extending the caller's scope with
 * "MasterDetails.". Number must be set before LoadInScope, because it becomes the Index of that
 * scope. ToggleRouteIn forwards a press to the RouteIn switch.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;




namespace PRIRORA.ViewModel.Channel
{
    public class MasterDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedSwitchAssignerControlViewModel _Select;
        private LedSwitchAssignerControlViewModel _RouteIn;
        private LabelDisplayViewModel _Name;
        private LabelDisplayViewModel _PathNumber;

        private int _Number;


        public MasterDetailsViewModel()
        {
            AddChildren(new UIFramework.ViewModel[] {
                Select = new LedSwitchAssignerControlViewModel(),
                RouteIn = new LedSwitchAssignerControlViewModel(),
                Name = new LabelDisplayViewModel(),
                PathNumber = new LabelDisplayViewModel()
            });
        }

        public LedSwitchAssignerControlViewModel Select { get => _Select; private set => _Select = value; }
        public LedSwitchAssignerControlViewModel RouteIn { get => _RouteIn; private set => _RouteIn = value; }
        public LabelDisplayViewModel Name { get => _Name; private set => _Name = value; }
        public LabelDisplayViewModel PathNumber { get => _PathNumber; private set => _PathNumber = value; }

		/// <summary>
		/// A plain settable value with no change notification; it stays 0 until a caller assigns
		/// it.
		/// </summary>
		public int Number { get => _Number; set => _Number = value; }

		public void LoadInScope(AssignerScope assignerScope)
		{
            // The extended scope is disposed when the using block ends, after all four controls
            // have been built with Index equal to Number.
            using (AssignerScope MasterDetailsAssignerScope = assignerScope.Extend("MasterDetails."))
            {
                MasterDetailsAssignerScope.Index = Number;
                MasterDetailsAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {Select,"Select" },  {RouteIn, "RouteIn" }, {Name, "Name"},{PathNumber,"PathNumber" }
                });
            }
		}

        public void ToggleRouteIn()
        {
            RouteIn.SendPress();
        }
    }
}
