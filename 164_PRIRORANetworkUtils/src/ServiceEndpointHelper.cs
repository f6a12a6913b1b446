/*
 * Extension method that writes an endpoint's name, address, binding, contract name, system flag
 * and listen settings, then both behaviour collections, to the console. Every line starts with
 * preamble.
 */
using System;
using System.ServiceModel.Description;

namespace PRIRORA.NetworkUtils
{
  public static class ServiceEndpointHelper
  {
    public static void Show(this ServiceEndpoint serviceEndpoint, string preamble)
    {
      Console.WriteLine("{0}Name \"{1}\"", preamble, serviceEndpoint.Name);
      Console.WriteLine("{0}Address {1}", preamble, serviceEndpoint.Address);
      Console.WriteLine("{0}Binding {1}", preamble, serviceEndpoint.Binding);
      Console.WriteLine("{0}Contract Name {1}", preamble, serviceEndpoint.Contract.Name);
      Console.WriteLine("{0}Is system endpoint {1}", preamble, serviceEndpoint.IsSystemEndpoint);
      Console.WriteLine("{0}Listen URI {1}", preamble, serviceEndpoint.ListenUri);
      Console.WriteLine("{0}Listen URI Mode {1}", preamble, serviceEndpoint.ListenUriMode);

      Console.WriteLine("{0}Behaviours", preamble);
      foreach (var behavior in serviceEndpoint.Behaviors)
      {
        // Each behaviour is printed with its ToString, indented two spaces past the preamble.
        Console.WriteLine("{0}  {1}", preamble, behavior);
      }
      Console.WriteLine("{0}Endpoint Behaviours", preamble);
      foreach (var behavior in serviceEndpoint.EndpointBehaviors)
      {
        Console.WriteLine("{0}  {1}", preamble, behavior);
      }
    }
  }
}
