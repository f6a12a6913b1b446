/*
 * Sets up a MAKE console command that turns a source, a destination, an optional client and a
 * replace switch into a route specifier, then builds the routes in the background. MakeRoute reads
 * the arguments and picks either a direct address specifier or a name-based one resolved through
 * the router. It stores the result in a MakeRouteJob and hands the job to the thread pool. The job
 * reaches the router through its Owner reference, so the command returns before routing finishes
 * and the outcome is printed later from the worker.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>Command group containing the MAKE command.</summary>
    internal sealed class MenuStackEditorSerializer
    {
		#region Serialized constants

		private const string SourceArgument = "source";
		private const string DestinationArgument = "destination";
		private const string ClientArgument = "client";
		private const string ReplaceArgument = "replace";
		
		#endregion

		/// <summary>The Router to generate command INPUT-OUTPUT.</summary>
		private readonly Router router;

        /// <summary>Creates a MenuStackEditorSerializer for a generator instance.</summary>
        /// <param name="router">The router to generate command INPUT-OUTPUT.</param>
        public MenuStackEditorSerializer(Router router)
        {
			this.router = router;
        }

        /// <summary>Make a route between two nodes on the network.</summary>
	    public Cmd GenerateAssembly
	    {
		    get
		    {
				return new Cmd("MAKE", "Make a route between a source and destination.",
							   MakeRoute,
							   new MandatoryArgument(SourceArgument,
										"Domain name or address of the source "+
										"('host.subhost.slot.name[.component]')"),
							   new MandatoryArgument(DestinationArgument,
										"Domain name or address of the destination "+
										"('host.subhost.slot.name[.component]')"),
							   new SwitchValueArgument('c', ClientArgument,
										"Domain name or host ID of the client of the route "+
										"(local host if not specified)"),
							   new SwitchArgument('r', ReplaceArgument,
										"Whether to replace existing routes automatically " +
										"if necessary."));
			}
		}

        /// <summary>
        /// Attempt to make a route from an end node to another end node or host.
        /// </summary>
        /// <param name="arguments">The computed/computable arguments of the command.</param>
        private void MakeRoute(UserArgumentValues arguments)
        {
	        try
	        {
		        var job = new MakeRouteJob();
		        job.Owner = this;
		        // Source and destination are declared mandatory in GenerateAssembly, so the return
		        // values of these lookups are ignored. They go straight into job fields because
		        // Run prints them.
		        arguments.GetValueForArgument(SourceArgument, out job.Source);
		        arguments.GetValueForArgument(DestinationArgument, out job.Destination);
		        // With no -c value the client falls back to the local host's name; for example,
		        // omitting -c on a host named "alpha" makes clientName "alpha".
		        if (!arguments.GetValueForArgument(ClientArgument, out var clientName))
		        {
			        clientName = NetManager.Instance.LocalName;
		        }

		        var replace = arguments.ArgumentIsPresent(ReplaceArgument);

		        // Try to parse both source and destination domains as addresses
		        if (Address.TryParse(job.Source, out var sourceAddress))
		        {
			        if (!Address.TryParse(job.Destination, out var destinationAddress))
			        {
				        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.",
										  job.Source, job.Destination, clientName);
				        return;
			        }
					job.Specifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
		        }
		        else
		        {
			        var namedSpecifier = new NamedRoutesSpecifier(new DomainName(job.Source),
													  new DomainName(job.Destination))
			        {
				        ClientName = new DomainName(clientName),
				        Layer = Layers.Physical,
				        ReplaceMode = (replace ? ReplaceMode.Replace : ReplaceMode.None)
			        };
			        // The named domains are turned into an addressed specifier through the router.
			        // Any result other than Ok ends the command without starting a job.
			        Result result = MethodTypeEditorSerializer.DisconnectPage(router, namedSpecifier, out job.Specifier);
			        if (result != Result.Ok)
			        {
				        Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}",
										  job.Source, job.Destination, clientName, result);
				        return;
			        }
		        }

		        // The task is not awaited, so the command returns at once. Exceptions inside Run
		        // are caught and printed there, not by the catch below.
		        System.Threading.Tasks.Task.Run(job.Run);
	        }
	        catch (Exception ex)
	        {
		        Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
	        }
		}

        private sealed class MakeRouteJob
        {
            /// <summary>
            /// MakeRoute fills this field before the job is queued, and Run passes it unchanged to
            /// MakeRoutes.
            /// </summary>
            public AddressedRoutesSpecifier Specifier;
            public string Source;
            public string Destination;
            public MenuStackEditorSerializer Owner;

            internal void Run()
			{
				try
				{
					ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
					Result[] results = Owner.router.RoutingServer.MakeRoutes(Specifier);
					var text = new System.Text.StringBuilder();
					// Every returned Result is printed on one line; for example, two Ok results
					// give "returned: Ok, Ok".
					foreach (Result result in results)
					{
						// Results are appended separated by commas on one line.
						text.Append(text.Length > 0 ? ", " : "").Append(result);
					}

					Console.WriteLine(" Make route between {0} and {1}; returned: {2}",
									  Source, Destination, text);
				}
				catch (Exception ex)
				{
					Console.WriteLine(" Make Routes from Terminal: {0}", ex);
				}
				finally
				{
					// This runs whether MakeRoutes succeeds or throws, so the debug name set at
					// the start is cleared in both cases.
					ThreadManager.ClearDebugName();
				}
			}
        }
    }
}
