/*
 * Implements the MAKE command, which creates routes from a source to a destination. The source
 * text decides the path: if it parses as an Address, the destination must parse too and both go
 * straight into an AddressedRoutesSpecifier. Otherwise both are taken as domain names, together
 * with the client (the local host name by default) and the DataLink layer, and the context
 * resolves them into an addressed specifier. The routing server then makes the routes, and every
 * result is printed on one line.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using System;
using System.Text;

namespace PRIRORA.RoutingEngine
{
  internal sealed class DockingPaneTableMemoryResolver
  {
    private const string SourceArgument = "source";
    private const string DestinationArgument = "destination";
    private const string ClientArgument = "client";
    private const string ReplaceArgument = "replace";

    private readonly IRoutingContext _context;

    public DockingPaneTableMemoryResolver(IRoutingContext ctx)
    {
      _context = ctx;
    }

    public Cmd ExtractComponent
    {
      get
      {
        return new(
          @"MAKE",
          @"Make routes between sources and destinations.",
          MakeRoutes,
          new MandatoryArgument(SourceArgument, @"Domain name or address of the source ('host.subhost.slot.name[.component]')"),
          new MandatoryArgument(DestinationArgument, @"Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
          new SwitchValueArgument('c', ClientArgument, @"Domain name or host ID of the client of the route (local host if not specified)"),
          new SwitchArgument('r', ReplaceArgument, @"Whether to replace existing routes automatically if necessary.")
          );
      }
    }

    private void MakeRoutes(UserArgumentValues args)
    {
      try
      {
        // Both arguments are mandatory, so the return values of these lookups are not checked.
        args.GetValueForArgument(SourceArgument, out var sourceName);
        args.GetValueForArgument(DestinationArgument, out var destinationName);

        if (!args.GetValueForArgument(ClientArgument, out var clientName))
          clientName = _context.NetManager.LocalName;

        var replace = args.ArgumentIsPresent(ReplaceArgument);

        AddressedRoutesSpecifier spec;
        var srcAddr = default(Address);
        if (Address.TryParse(sourceName, ref srcAddr))
        {
          var dstAddr = default(Address);
          // When the source is an address, a destination that is not an address is rejected here
          // instead of being resolved as a name.
          if (!Address.TryParse(destinationName, ref dstAddr))
          {
            Console.WriteLine(@" Failed to resolve {0} and {1} for {2}.", sourceName, destinationName, clientName);
            return;
          }

          // The addressed path ignores the client switch, which only reaches the named specifier
          // below; the replace switch reaches both.
          spec = new AddressedRoutesSpecifier(srcAddr, dstAddr) { Replace = replace };
        }
        else
        {
          var unresolvedSpec = new NamedRoutesSpecifier(new DomainName(sourceName), new DomainName(destinationName)){ ClientName = new DomainName(clientName), Layer = Layers.DataLink, Replace = replace };
          // Any result other than Result.Ok is printed and nothing is sent to the routing server.
          var resolveResult = _context.ResolveToAddressedRoutesSpecifier(unresolvedSpec, out spec);
          if (resolveResult != Result.Ok)
          {
            Console.WriteLine(@" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceName, destinationName, clientName, resolveResult);
            return;
          }
        }

        var results = _context.RoutingServer.MakeRoutes(spec);
        var builder = new StringBuilder();

        // Results are joined, separated by commas, on one line.
        foreach (var result in results)
        {
          // A separator goes before every result but the first. For example, three results A, B
          // and C print as "A, B, C".
          builder.Append(builder.Length > 0 ? ", " : "").Append(result);
        }

        Console.WriteLine(@" Make route between {0} and {1}; returned: {2}", sourceName, destinationName, builder);
      }
      catch (Exception e)
      {
        // Failures from parsing, resolving or making routes are reported only by their message.
        Console.WriteLine(@" Encountered an error making route: {0}", e.Message);
      }
    }
  }
}
