/*
 * Turns a routing point into a display label that depends on whether the view model's
 * external-inputs LED state is on. When that state is true, points A through F are labelled
 * "External Input 1" to "External Input 6". When it is false, A and B get fixed "Input" names,
 * while C through F and any other point take the label from the shared default generator. The
 * state is read on every call, so labels follow its current value.
 */
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Routing;

namespace ChannelView.ViewModels.Live
{
    /// <summary>
    /// Supplies labels through IProvidesRoutingPointLabel, using the availability view model passed
    /// to the constructor.
    /// </summary>
    internal class ViewEventArgs: IProvidesRoutingPointLabel
    {
        /// <summary>
        /// Read on every CreateLabel call, so it must not be null and must have ExternalInputs set
        /// before labels are requested.
        /// </summary>
        private readonly RoutePointAvailabilityViewModel availabilityViewModel;

        public ViewEventArgs(RoutePointAvailabilityViewModel viewModel)
        {
            this.availabilityViewModel = viewModel;
        }
        
        /// <summary>
        /// The result depends on both the point and the current BoolLedState; for example, C gives
        /// the default generator's label when the state is false and "External Input 3" when it is
        /// true.
        /// </summary>
        public string CreateLabel(RoutingAssignerArgs.RoutingPoint routingPoint)
        {
            switch (routingPoint)
            {
                // A and B keep fixed local names when the state is false, unlike C through F.
                case RoutingAssignerArgs.RoutingPoint.A:
                    if (false == availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return "Input A";
                    }
                    else
                    {
                        return "External Input 1";
                    }
                case RoutingAssignerArgs.RoutingPoint.B:
                    if (!availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return "Input B";
                    }
                    else
                    {
                        return "External Input 2";
                    }
                // C through F fall back to the default generator only when the state is false.
                case RoutingAssignerArgs.RoutingPoint.C:
                    if (false == availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return CreateDefaultLabel(routingPoint);
                    }
                    else
                    {
                        return "External Input 3";
                    }
                case RoutingAssignerArgs.RoutingPoint.D:
                    if (false == availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return CreateDefaultLabel(routingPoint);
                    }
                    else
                    {
                        return "External Input 4";
                    }
                case RoutingAssignerArgs.RoutingPoint.E:
                    if (false == availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return CreateDefaultLabel(routingPoint);
                    }
                    else
                    {
                        return "External Input 5";
                    }
                case RoutingAssignerArgs.RoutingPoint.F:
                    if (false == availabilityViewModel.ExternalInputs.BoolLedState)
                    {
                        return CreateDefaultLabel(routingPoint);
                    }
                    else
                    {
                        return "External Input 6";
                    }
                // Points beyond F ignore the LED state entirely.
                default:
                    return CreateDefaultLabel(routingPoint);
            }
        }

        /// <summary>
        /// Uses the single shared generator instance, so every ViewEventArgs produces the same
        /// default labels.
        /// </summary>
        private static string CreateDefaultLabel(RoutingAssignerArgs.RoutingPoint routingPoint)
        {
            return Singleton<DefaultRoutingPointLabelGenerator>.Instance.CreateLabel(routingPoint);
        }
    }
}
