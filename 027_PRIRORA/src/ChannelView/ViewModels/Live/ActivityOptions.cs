/*
 * Produces display labels for routing points, depending on whether external inputs are currently
 * available. When the availability flag is off, inputs 1 and 2 get short letter names and inputs 3
 * to 6 use the shared default labels. When it is on, inputs 1 to 6 get numbered "External Input"
 * names, and every other point uses the default generator.
 */
using PRIRORA;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Routing;
using ChannelView.ViewModels.Live.DetailsWindow;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace ChannelView.ViewModels.Live
{
	internal class ActivityOptions : IProvidesRoutingPointLabel
	{
		/// <summary>
		/// The availability flag is read on each call, so labels follow its current state rather
		/// than its state at construction.
		/// </summary>
		private readonly RoutePointAvailabilityViewModel routePointAvailability;

		public ActivityOptions(RoutePointAvailabilityViewModel availability)
		{
			routePointAvailability = availability;
		}

		public string CreateLabel(RoutingPoint routingPoint)
		{
			switch (routingPoint)
			{
			case RoutingPoint.ExternalInput1:
				// A false flag gives the short name; for example, ExternalInput2 becomes "Input B"
				// rather than "External Input 2".
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return "Input A";
				}
				return "External Input 1";
			case RoutingPoint.ExternalInput2:
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return "Input B";
				}
				return "External Input 2";
			// Inputs 3 to 6 have no short name, so a false flag sends them to the default
			// generator.
			case RoutingPoint.ExternalInput3:
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return GetDefaultLabel(routingPoint);
				}
				return "External Input 3";
			case RoutingPoint.ExternalInput4:
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return GetDefaultLabel(routingPoint);
				}
				return "External Input 4";
			case RoutingPoint.ExternalInput5:
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return GetDefaultLabel(routingPoint);
				}
				return "External Input 5";
			case RoutingPoint.ExternalInput6:
				if (!routePointAvailability.ExternalInputs.BoolLedState)
				{
					return GetDefaultLabel(routingPoint);
				}
				return "External Input 6";
			default:
				return GetDefaultLabel(routingPoint);
			}
		}

		/// <summary>
		/// Uses one shared generator instance for all default labels.
		/// </summary>
		private static string GetDefaultLabel(RoutingPoint routingPoint)
		{
			return Singleton<DefaultRoutingPointLabelGenerator>.Instance.CreateLabel(routingPoint);
		}
	}
}
