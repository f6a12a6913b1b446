/*
 * Adds a terminal command that makes routes for a numbered range of sources and destinations. The
 * Cmd returned by DisconnectStub binds the switches below to MAKERange. MAKERange reads them, then
 * hands the per-index work to a background task, so the command returns before any route is made.
 * For each index, the ".X" placeholder is filled in and the endpoints become an addressed
 * specifier. The routing server is then asked to make the routes, and each outcome is printed to
 * the console.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal sealed class SelectionInfoDatabaseEditor {
    /// <summary>
    /// The argument declarations and the lookups in MAKERange share these switch names, so a rename
    /// here changes both at once.
    /// </summary>
    private const string SourceSwitch = "source";
    private const string DestinationSwitch = "destination";
    private const string MinIndexSwitch = "min index";
    private const string MaxIndexSwitch = "max index";
    private const string ClientSwitch = "client";
    private const string ReplaceSwitch = "replace";
    private readonly IRoutingContext _context;
    public SelectionInfoDatabaseEditor(IRoutingContext context) {
      this._context = context;
    }
    /// <summary>
    /// Each read builds a new Cmd. The first two mandatory arguments are templates whose ".X" part
    /// is replaced by every index from min to max.
    /// </summary>
    public Cmd DisconnectStub => new Cmd(nameof(MAKERange),
      @"Make routes between contiguous sources and destinations.", this.MAKERange, new Argument[] {
        new MandatoryArgument(SourceSwitch,
          @"Domain name or address of the sources ('host.subhost.slot.name[.component]'), where ""X"" specifies the range element."),
        new MandatoryArgument(DestinationSwitch,
          @"Domain name or address of the destination ('host.subhost.slot.name[.component]'), where ""X"" specifies the range element."),
        new MandatoryArgument(MinIndexSwitch, @"Minimum value for X."),
        new MandatoryArgument(MaxIndexSwitch, @"Maximum value for X."),
        new SwitchValueArgument('c', ClientSwitch,
          @"Domain name or host ID of the client of the route (local host if not specified)"),
        new SwitchArgument('r', ReplaceSwitch,
          @"Whether to replace existing routes automatically if necessary.")
      });
    private void MAKERange(UserArgumentValues args) {
      try {
        // When a lookup fails, control goes to an assertion. The out values captured here are
        // later read inside the task.
        if (!args.GetValueForArgument(SourceSwitch, out var sourcesIo)) {
          PriroraAssert.Assert(false, "Source I/O argument not supplied");
        }
        // A missing placeholder only produces a console message and does not stop the command.
        if (!sourcesIo.Contains(".X")) {
          Console.WriteLine(@"Source range element not found");
        }
        if (!args.GetValueForArgument(DestinationSwitch, out var destinationIo)) {
          PriroraAssert.Assert(false, "Destination I/O argument not supplied");
        }
        if (!destinationIo.Contains(".X")) {
          Console.WriteLine(@"Destination range element not found");
        }
        if (!args.GetInt32ValueForArgument(MinIndexSwitch, out var minIndex)) {
          PriroraAssert.Assert(false, "Min index argument not supplied");
        }
        if (!args.GetInt32ValueForArgument(MaxIndexSwitch, out var maxIndex)) {
          PriroraAssert.Assert(false, "Max index argument not supplied");
        }
        // The client defaults to the local host name. It is used only on the named path below,
        // because the addressed specifier is built from the two addresses alone.
        if (!args.GetValueForArgument(ClientSwitch, out var client)) {
          client = this._context.NetManager.LocalName;
        }

        var authorize = args.ArgumentIsPresent(ReplaceSwitch);

        // The lambda captures the parsed locals. The outer catch sees only exceptions thrown
        // before the task starts, so the inner try reports failures from the loop itself.
        Task.Run(() => {
          try {
            ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
            // The range is inclusive. For example, min 1, max 3 and source "a.b.c.in.X" give
            // "a.b.c.in.1", "a.b.c.in.2" and "a.b.c.in.3". Replace substitutes every ".X"
            // occurrence. If min is greater than max, the loop makes no routes.
            for (var counter = minIndex; counter <= maxIndex; counter++) {
              var sources = sourcesIo.Replace(".X", $".{counter}");
              var dests = destinationIo.Replace(".X", $".{counter}");
              AddressedRoutesSpecifier specifier;
              // fastest if just given addresses
              if (Address.TryParse(sources, out var sourcesAddress)) {
                // If the source parses as an address but the destination does not, this index is
                // reported as unresolved.
                if (!Address.TryParse(dests, out var destsAddress)) {
                  Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sources, dests, client);
                  // Return leaves the whole task lambda, so no later index in the range is
                  // attempted.
                  return;
                }

                specifier = new AddressedRoutesSpecifier(sourcesAddress, destsAddress);
              } else {
                // Only the named path carries the client, the Signal layer and the replace flag
                // into resolution.
                var namedSpecifier = new NamedRoutesSpecifier(new DomainName(sources), new DomainName(dests)) {
                  ClientName = new DomainName(client),
                  Layer = Layers.Signal,
                  Replace = authorize
                };
                var resolveToAddressedRoutesSpecifierResult =
                  this._context.ResolveToAddressedRoutesSpecifier(namedSpecifier, out specifier);
                if (resolveToAddressedRoutesSpecifierResult != Result.Ok) {
                  Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sources, dests,
                    client, resolveToAddressedRoutesSpecifierResult);
                  // As above, a failed resolution ends the task for all remaining indices.
                  return;
                }
              }

              var resMakeRoutes = this._context.RoutingServer.MakeRoutes(specifier);
              var sb = new StringBuilder();
              // The results are joined into one comma-separated string, e.g. "Ok, Ok".
              foreach (var result in resMakeRoutes) {
                sb.Append(sb.Length > 0 ? ", " : "").Append(result);
              }

              Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sources, dests,
                sb);
            }
          } catch (Exception ex) {
            Console.WriteLine(" Make Routes from Terminal: {0}", ex);
          } finally {
            // Runs whether the loop finishes, returns early or throws, so the debug name set at
            // the start is always cleared.
            ThreadManager.ClearDebugName();
          }
        });
      } catch (Exception e) {
        Console.WriteLine(@" Encountered an error making route: {0}", e.Message);
      }
    }
  }
}
