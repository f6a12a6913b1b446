/*
 * Builds display names for routing points from the current state of the external-inputs indicator
 * in the supplied availability view model. When that indicator is on, AD1, AD2 and the four BNC
 * loop points are numbered External Input 1 to 6; otherwise the AD points read Input A and B.
 * Every other case goes to the shared default label generator.
 */
using PRIRORA.ViewModel.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;
using ChannelView.ViewModels.Live.DetailsWindow;

namespace ChannelView.ViewModels.Live
{
    internal class ConnectionStack : IProvidesRoutingPointLabel
    {
        /// <summary>
        /// The state is read again on every label request, so labels follow the indicator without
        /// being cached here.
        /// </summary>
        readonly RoutePointAvailabilityViewModel availability;

        public ConnectionStack(RoutePointAvailabilityViewModel availability)
        {
            this.availability = availability;
        }

        public string CreateLabel(RoutingPoint routingPoint)
        {
            switch (routingPoint)
            {
                case RoutingPoint.AD1:
                    return availability.ExternalInputs.BoolLedState ? "External Input 1" : "Input A";
                case RoutingPoint.AD2:
                    return availability.ExternalInputs.BoolLedState ? "External Input 2" : "Input B";
                // With the indicator off, the BNC loops keep their default labels.
                case RoutingPoint.BNC1_LOOP:
                    return availability.ExternalInputs.BoolLedState ? "External Input 3" : DefaultLabel(routingPoint);
                case RoutingPoint.BNC2_LOOP:
                    return availability.ExternalInputs.BoolLedState ? "External Input 4" : DefaultLabel(routingPoint);
                case RoutingPoint.BNC3_LOOP:
                    return availability.ExternalInputs.BoolLedState ? "External Input 5" : DefaultLabel(routingPoint);
                case RoutingPoint.BNC4_LOOP:
                    return availability.ExternalInputs.BoolLedState ? "External Input 6" : DefaultLabel(routingPoint);
                default:
                    return DefaultLabel(routingPoint);
            }
        }

        /// <summary>
        /// Fetches the generator through the singleton accessor on each call.
        /// </summary>
        static string DefaultLabel(RoutingPoint routingPoint)
        {
            return Singleton<DefaultRoutingPointLabelGenerator>.Instance.CreateLabel(routingPoint);
        }
    }
}
