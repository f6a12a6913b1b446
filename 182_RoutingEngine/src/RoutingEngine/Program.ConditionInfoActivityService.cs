/*
 * Defines a console command, MAKE, that makes routes between a source and a destination and prints
 * what the routing server returned. If the source parses as an address, both endpoints are taken
 * as addresses. Otherwise both are taken as domain names and resolved through the routing context,
 * using the given client or the local host's name. The resulting specifier goes to
 * RoutingServer.MakeRoutes, and the results are joined into one line. Any exception is reported by
 * its message rather than propagated out of the handler.
 */
namespace PRIRORA.RoutingEngine
{
  using System;
  using System.Text;

  using PRIRORA.NetworkTypes.RoutingAssignerArgs;

  using PRIRORA.CmdInterp;
  using PRIRORA.SolraLor;
  using PRIRORA.RoutingEngine;
  using PRIRORA.UtilsLib;

  internal sealed class ConditionInfoActivityService
  {
    /// <summary>
    /// These names are shared by the Cmd definition and the lookups in ExecuteMake, so each pair
    /// must match for a value to be found.
    /// </summary>
    private const string sourceArgument = "source";
    private const string destinationArgument = "destination";
    private const string clientArgument = "client";
    private const string replaceArgument = "replace";

    private readonly IRoutingContext routingContext;

    public ConditionInfoActivityService(IRoutingContext routingContext)
    {
      this.routingContext = routingContext;
    }

    public Cmd CloseStub
    {
      // Each read builds a fresh Cmd that binds ExecuteMake to two mandatory positional arguments,
      // an optional -c value and a -r flag.
      get
      {
        return
          new Cmd(
            "MAKE",
            "Make routes between sources and destinations.",
            this.ExecuteMake,
            new MandatoryArgument(
              sourceArgument, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
            new MandatoryArgument(
              destinationArgument, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
            new SwitchValueArgument('c', clientArgument, "Domain name or host ID of the client of the route (local host if not specified)"),
            new SwitchArgument('r', replaceArgument, "Whether to replace existing routes automatically if necessary.")
            );
      }
    }

    private void ExecuteMake(UserArgumentValues arguments)
    {
      try
      {
        string sourceDomain;
        arguments.GetValueForArgument(sourceArgument, out sourceDomain);

        string destinationDomain;
        arguments.GetValueForArgument(destinationArgument, out destinationDomain);

        string client;
        // When -c is absent, the client falls back to the local name from NetManager.
        if (!arguments.GetValueForArgument(clientArgument, out client))
        {
          client = this.routingContext.NetManager.LocalName;
        }

        // Replace is read here and applied to both the addressed and the named-route specifier below.
        var replace = arguments.ArgumentIsPresent(replaceArgument);

        AddressedRoutesSpecifier addressedRoutesSpecifier;
        Address source;
        // The addressed path is taken only when the source parses. The destination must then parse
        // too, or the command prints a failure and stops before any routing call, so an address
        // paired with a domain name is not accepted.
        if (Address.TryParse(sourceDomain, out source))
        {
          Address destination;
          if (!Address.TryParse(destinationDomain, out destination))
          {
            Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceDomain, destinationDomain, client);
            return;
          }

          addressedRoutesSpecifier = new AddressedRoutesSpecifier(source, destination) { Replace = replace };
        }
        else
        {
          // Both strings become domain names, and the layer is fixed to Application. In this
          // branch the client also becomes a domain name.
          var namedRoutesSpecifier = new NamedRoutesSpecifier(new DomainName(sourceDomain), new DomainName(destinationDomain))
          {
            ClientName = new DomainName(client), Layer = Layers.Application, Replace = replace 
          };

          // A successful resolution fills addressedRoutesSpecifier; any result other than Ok
          // prints the code and returns.
          var resolutionResult = this.routingContext.ResolveToAddressedRoutesSpecifier(namedRoutesSpecifier, out addressedRoutesSpecifier);
          if (resolutionResult != Result.Ok)
          {
            Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceDomain, destinationDomain, client, resolutionResult);
            return;
          }
        }

        var results = this.routingContext.RoutingServer.MakeRoutes(addressedRoutesSpecifier);

        var report = new StringBuilder();
        foreach (var result in results)
        {
          // The separator is added only once the report is non-empty, so results A, B and C print
          // as "A, B, C" and no results print nothing after "returned:".
          report.Append(report.Length > 0 ? ", " : "").Append(result);
        }

        Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceDomain, destinationDomain, report);
      }
      catch (Exception ex)
      {
        Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
      }
    }
  }
}
