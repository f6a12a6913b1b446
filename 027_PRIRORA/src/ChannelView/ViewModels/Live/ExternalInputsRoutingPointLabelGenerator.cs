using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Routing;

namespace ChannelView.ViewModels.Live
{
    /// <summary>
    /// Gives source routing points a label that reflects whether the external inputs are in use.
    /// </summary>
    internal class ExternalInputsRoutingPointLabelGenerator : IProvidesRoutingPointLabel
    {
        /// <summary>
        /// Read on every label request, so labels follow the current external input state.
        /// </summary>
        private readonly RoutePointAvailabilityViewModel m_RoutePointAvailability;

        /// <summary>
        /// Constructor for <see cref="ExternalInputsRoutingPointLabelGenerator"/>
        /// </summary>
        /// <param name="rpa">A <see cref="RoutePointAvailabilityViewModel"/></param>
        public ExternalInputsRoutingPointLabelGenerator(RoutePointAvailabilityViewModel rpa)
        {
            m_RoutePointAvailability = rpa;
        }

        /// <summary>
        /// Create a label given the source RoutingPoint.
        /// </summary>
        /// <param name="routingPoint">The <see cref="RoutingPoint"/> to create a label for.</param>
        /// <returns>A string containing the label.</returns>
        public string CreateLabel(RoutingPoint routingPoint)
        {
            // When external inputs are on, six sources are renamed in order: InputA, InputB and
            // An3 to An6 become "External Input 1" to "External Input 6".
            switch (routingPoint)
            {
                case RoutingPoint.InputA:
                    // InputA and InputB have their own fixed labels when external inputs are off;
                    // An3 to An6 fall back to the default generator.
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 1" : "Input A";
                case RoutingPoint.InputB:
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 2" : "Input B";
                case RoutingPoint.An3:
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 3" : DefaultRoutingPointLabelGenerator(routingPoint);
                case RoutingPoint.An4:
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 4" : DefaultRoutingPointLabelGenerator(routingPoint);
                case RoutingPoint.An5:
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 5" : DefaultRoutingPointLabelGenerator(routingPoint);
                case RoutingPoint.An6:
                    return m_RoutePointAvailability.ExternalInputs.BoolLedState ? "External Input 6" : DefaultRoutingPointLabelGenerator(routingPoint);

                default:
                    // Every other routing point always gets the default label, whatever the
                    // external input state.
                    return DefaultRoutingPointLabelGenerator(routingPoint);
            }
        }

        private static string DefaultRoutingPointLabelGenerator(RoutingPoint rp)
        {
            // Uses the shared default generator instance for every label that isn't overridden.
            return Singleton<DefaultRoutingPointLabelGenerator>.Instance.CreateLabel(rp);
        }

    }
}
