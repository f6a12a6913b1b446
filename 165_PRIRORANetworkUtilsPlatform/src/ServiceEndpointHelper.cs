using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Maintains all the static methods for viewing the 
    /// closed and opened endpoints on a host process
    /// </summary>
    public static class ServiceEndpointHelper
    {
        /// <summary>
        /// Neatly outputs the properties of the service endpoint
        /// </summary>
        /// <param name="serviceEndpoint">Service Endpoint to view properties of</param>
        /// <param name="preamble">Padding for indentation</param>
        public static void Show(this ServiceEndpoint serviceEndpoint, string preamble)
        {
            // Every line starts with the preamble so nested calls can indent the output.
            Console.WriteLine("{0}Name \"{1}\"", preamble, serviceEndpoint.Name);
            Console.WriteLine("{0}Address {1}", preamble, serviceEndpoint.Address);
            Console.WriteLine("{0}Binding {1}", preamble, serviceEndpoint.Binding);
            Console.WriteLine("{0}Contract Name {1}", preamble, serviceEndpoint.Contract.Name);
            Console.WriteLine("{0}Is system endpoint {1}", preamble, serviceEndpoint.IsSystemEndpoint);
            Console.WriteLine("{0}Listen URI {1}", preamble, serviceEndpoint.ListenUri);
            Console.WriteLine("{0}Listen URI Mode {1}", preamble, serviceEndpoint.ListenUriMode);

            Console.WriteLine("{0}Behaviours", preamble);

            // Behaviors and EndpointBehaviors are both printed, each under its own heading.
            foreach (var behaviour in serviceEndpoint.Behaviors)
            {
                // Each behaviour is printed by its ToString, two spaces deeper than the preamble.
                Console.WriteLine("{0}  {1}", preamble, behaviour);
            }

            Console.WriteLine("{0}Endpoint Behaviours", preamble);

            foreach (var behaviour in serviceEndpoint.EndpointBehaviors)
            {
                Console.WriteLine("{0}  {1}", preamble, behaviour);
            }
        }
    }
}
