using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
	/// <summary>
	/// This view model is used by the TrackBusDetailsControl.
	/// </summary>
	public class TrackBusDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// This constructor links up the child models.
		/// </summary>
		public TrackBusDetailsViewModel()
		{
			// The four children are created and registered here, so the properties are never null
			// once the view model is built and LoadInScope can rely on them.
			AddChildren
			(
				Select = new LedSwitchAssignerControlViewModel(),
				RouteIn = new LedSwitchAssignerControlViewModel(),
				Name = new LabelDisplayViewModel(),
				PathNumber = new LabelDisplayViewModel()
			);
		}

		/// <summary>
		/// This is a model that allows us to see if the user has selected this details line.
		/// </summary>
		public LedSwitchAssignerControlViewModel Select { get; private set; }

		/// <summary>
		/// This is a model for the route in switch of this details line.
		/// </summary>
		public LedSwitchAssignerControlViewModel RouteIn { get; private set; }

		/// <summary>
		/// This label shows the name of the track.
		/// </summary>
		public LabelDisplayViewModel Name { get; private set; }

		/// <summary>
		/// This label shows the path number of this details line.
		/// </summary>
		public LabelDisplayViewModel PathNumber { get; private set; }

		/// <summary>
		/// This property identifies which details line this view model is associated with.
		/// </summary>
		public int Number { get; set; }

		/// <summary>
		/// This method is used to load this object into the assigner's scope tree.
		/// </summary>
		/// <param name="assignerScope">This callers current assigner scope.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// Each details line gets its own scope under the caller's, so the control names below
			// stay the same for every line and only the index tells them apart.
			using (AssignerScope newScope = assignerScope.Extend("TrackBusDetails."))
			{
				// Number must be set before loading, because it becomes the scope index; two lines
				// with the same number would share one index.
				newScope.Index = Number;

				// The strings are the control names looked up inside this scope; renaming one
				// breaks its tie to the control tree.
				newScope.BuildAssignerControls
										(
										new Dictionary<IBuildsAssignerControl, string>
										{
										  {Select, "Select"},
										  {RouteIn, "RouteIn"},
										  {Name, "Name"},
										  {PathNumber, "PathNumber"},
										}
										);
			}
		}

		/// <summary>
		/// This call is made when we want to toggle the state of the RouteIn switch.
		/// </summary>
		public void ToggleRouteIn()
		{
			// The switch is pressed rather than flipped locally, so the state shown follows what
			// the console reports back.
			RouteIn.SendPress();
		}
	}
}
