/*
 * Provides the console command that makes a route between a source and a destination, given either
 * as addresses or as domain names. JoinCondition builds the MAKE command bound to MakeRoute.
 * MakeRoute turns the arguments into an AddressedRoutesSpecifier, resolving names through the
 * routing context when needed. It then hands the specifier to MakeRoutes on a thread-pool task, so
 * the prompt returns before routing finishes and the outcome is printed later.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Args;
using PRIRORA.CmdInterp.CmdHandlers;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  internal sealed class OutlineEventArgsDatabaseEditor
  {
    private const string SourceArgument = "source";
    private const string DestinationArgument = "destination";
    private const string ClientArgument = "client";
    private const string ReplaceArgument = "replace";
    private readonly IRoutingContext routingContext;

    public OutlineEventArgsDatabaseEditor(IRoutingContext routingContext)
    {
      this.routingContext = routingContext;
    }

    /// <summary>
    /// -c takes a value, while -r is a bare switch whose presence alone sets replace.
    /// </summary>
    public Cmd JoinCondition
    {
      get
      {
        return new Cmd("MAKE", "Make a route between a source and destination.", MakeRoute, new MandatoryArgument(SourceArgument, "Domain name or address of the source ('host.subhost.slot.name[.component]')"), new MandatoryArgument(DestinationArgument,
          "Domain name or address of the destination ('host.subhost.slot.name[.component]')"), new SwitchValueArgument('c', ClientArgument,
          "Domain name or host ID of the client of the route (local host if not specified)"), new SwitchArgument('r', ReplaceArgument, "Whether to replace existing routes automatically if necessary."));
      }
    }

    private void MakeRoute(UserArgumentValues arguments)
    {
      try
      {
        string source;
        arguments.GetValueForArgument(SourceArgument, out source);
        string destination;
        arguments.GetValueForArgument(DestinationArgument, out destination);
        string client;
        // An absent -c falls back to the local host's name, so the named path always carries a
        // client.
        if (!arguments.GetValueForArgument(ClientArgument, out client))
        {
          client = routingContext.NetManager.LocalName;
        }

        bool replace = arguments.ArgumentIsPresent(ReplaceArgument);
        AddressedRoutesSpecifier specifier;
        Address sourceAddress;
        // The source alone chooses the path: if it parses as an address, the destination must
        // parse too, and a destination given as a name is then rejected rather than resolved.
        if (Address.TryParse(source, out sourceAddress))
        {
          Address destinationAddress;
          if (!Address.TryParse(destination, out destinationAddress))
          {
            Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, client);
            return;
          }

          // The address path ignores the client value, which only the named path passes on; the
          // replace value goes to both.
          specifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress) { Replace = replace };
        }
        else
        {
          // Names are resolved at the network layer. Any result other than Ok aborts with that
          // result printed, and no task is started.
          NamedRoutesSpecifier namedSpecifier = new NamedRoutesSpecifier(new DomainName(source), new DomainName(destination))
          {
            ClientName = new DomainName(client),
            Layer = Layers.Network,
            Replace = replace
          };
          Result result = routingContext.ResolveToAddressedRoutesSpecifier(namedSpecifier, out specifier);
          if (result != Result.Ok)
          {
            Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", source, destination, client, result);
            return;
          }
        }

        // The task is not awaited, so the outer catch covers only parsing and resolution, and
        // MakeRoutes must catch its own errors.
        Task.Run(() => MakeRoutes(specifier, source, destination));
      }
      catch (Exception ex)
      {
        Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
      }
    }

    private void MakeRoutes(AddressedRoutesSpecifier specifier, string source, string destination)
    {
      try
      {
        // The worker thread gets a debug name for this call, and the finally block clears it even
        // on exception, since thread-pool threads are reused.
        ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
        Result[] results = routingContext.RoutingServer.MakeRoutes(specifier);
        StringBuilder builder = new StringBuilder();
        foreach (Result result in results)
        {
          // Results are appended separated by commas.
          builder.Append(builder.Length > 0 ? ", " : "").Append(result);
        }

        // For results Ok and X the line ends 'returned: Ok, X'; an empty result array leaves
        // nothing after 'returned:'.
        Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, builder);
      }
      catch (Exception ex)
      {
        // Unlike the synchronous handler, this prints the whole exception rather than only its
        // message.
        Console.WriteLine(" Make Routes from Terminal: {0}", ex);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
  }
}
