/*
 * Two container view models for a channel's insert point: each creates its LED controls as
 * children in the constructor and later builds them in an assigner scope under fixed names.
 * InsertBoxViewModel holds one LED plus an optional label, and InsertRoutePointSelectionsViewModel
 * holds send and return LEDs. Neither one extends the scope or sets an index, so the controls are
 * built directly in whatever scope the caller passes.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;



namespace PRIRORA.ViewModel.Channel
{
    
    public class InsertBoxViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedAssignerControlViewModel _InsertBoxLed;
        private readonly string _BoxLabel;

        

        /// <summary>
        /// The label defaults to null and is only stored for BoxLabel; LoadInScope does not use it
        /// when building the LED.
        /// </summary>
        public InsertBoxViewModel(string label = null)
        {
            AddChildren(new UIFramework.ViewModel[] {
                InsertBoxLed = new LedAssignerControlViewModel()
            });

            _BoxLabel = label;
            
        }

		public LedAssignerControlViewModel InsertBoxLed { get => _InsertBoxLed; private set => _InsertBoxLed = value; }
		public string BoxLabel => _BoxLabel;


		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
			{
                {InsertBoxLed,"InsertBox"}
			});
		}
    }

    public class InsertRoutePointSelectionsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedAssignerControlViewModel _SendSelected;
        private LedAssignerControlViewModel _ReturnSelected;

        public InsertRoutePointSelectionsViewModel()
        {
            AddChildren(new UIFramework.ViewModel[] {
                SendSelected = new LedAssignerControlViewModel(),
                ReturnSelected = new LedAssignerControlViewModel()
            });
        }

		public LedAssignerControlViewModel SendSelected { get => _SendSelected; private set => _SendSelected = value; }
		public LedAssignerControlViewModel ReturnSelected { get => _ReturnSelected; private set => _ReturnSelected = value; }

		/// <summary>
		/// Both LEDs are built in a single call on the caller's scope, under the names
		/// "SendSelected" and "ReturnSelected".
		/// </summary>
		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
			{
				{SendSelected,"SendSelected"},{ReturnSelected,"ReturnSelected" }
			});
		}
    }
}
