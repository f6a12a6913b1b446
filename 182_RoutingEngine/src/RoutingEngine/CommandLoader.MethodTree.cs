/*
 * Defines the MAKERange console command, which makes routes over a numbered range of sources and
 * destinations. The Cmd property pairs the argument definitions with an implementation that reads
 * the arguments on the calling thread. That implementation then starts a background task and does
 * not wait for it. The task replaces ".X" with each index from min to max, resolves the resulting
 * names or addresses through the routing context, and asks the routing server to make the routes.
 * Each outcome is printed to the console rather than returned.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	sealed class CommandLoaderMethodTree
	{
		readonly IRoutingContext context;

		public CommandLoaderMethodTree(IRoutingContext context)
		{
			this.context = context;
		}

		#region Command Implementation Wrappers
		/// <summary>
		/// Returns the Cmd for making routes over a range of sources and destinations.
		/// </summary>
		public Cmd Cmd_MakeRoutesFromTerminal
		{
			get
			{
				return new Cmd("MAKERange", "Make routes between contiguous sources and destinations.",
					   Cmd_MakeRoutesFromTerminal_Impl,
					   new MandatoryArgument("source",
											 "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
					   new MandatoryArgument("destination",
											 "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
					   new MandatoryArgument("min index",
											 "Minimum value for X."),
					   new MandatoryArgument("max index",
											 "Maximum value for X."),
					   new SwitchValueArgument('c', "client",
											   "Domain name or host ID of the client of the route (local host if not specified)"),
					   new SwitchArgument('r', "replace",
										  "Whether to replace existing routes automatically if necessary."));
			}
		}

		void Cmd_MakeRoutesFromTerminal_Impl(UserArgumentValues uargv)
		{
			try
			{
				string source;
				if (!uargv.GetValueForArgument("source", out source))
				{
					PriroraAssert.Assert(false, "Source I/O argument not supplied");
				}
				// A missing ".X" only prints a warning and the command carries on, so every index
				// then uses the same unchanged source string.
				if (!source.Contains(".X"))
				{
					Console.WriteLine("Source range element not found");
				}

				string destination;
				if (!uargv.GetValueForArgument("destination", out destination))
				{
					PriroraAssert.Assert(false, "Destination I/O argument not supplied");
				}
				if (!destination.Contains(".X"))
				{
					Console.WriteLine("Destination range element not found");
				}

				int minIndex;
				if (!uargv.GetInt32ValueForArgument("min index", out minIndex))
				{
					PriroraAssert.Assert(false, "Min index argument not supplied");
				}

				int maxIndex;
				if (!uargv.GetInt32ValueForArgument("max index", out maxIndex))
				{
					PriroraAssert.Assert(false, "Max index argument not supplied");
				}

				string client;
				if (!uargv.GetValueForArgument("client", out client))
				{
					// When no client switch is given, the route's client defaults to the local
					// host's name from the network manager.
					client = context.NetManager.LocalName;
				}
				bool replace = uargv.ArgumentIsPresent("replace");

				// The task is not awaited, so this catch only covers argument reading. Failures
				// during route making are caught and printed inside MakeRoutesTask.
				Task.Run(() => MakeRoutesTask(source, destination, client, minIndex, maxIndex, replace));
			}
			catch (Exception ex)
			{
				Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
			}
		}

		void MakeRoutesTask(string source, string destination, string client, int minIndex, int maxIndex, bool replace)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
				// The bounds are inclusive: min 1 and max 3 with source "h.s.X.in" gives
				// "h.s.1.in", "h.s.2.in" and "h.s.3.in". If min is greater than max, nothing is
				// made.
				for (int i = minIndex; i <= maxIndex; ++i)
				{
					AddressedRoutesSpecifier specifier;
					var src = source.Replace(".X", string.Format(".{0}", i));
					var dst = destination.Replace(".X", string.Format(".{0}", i));
					Address srcdr;
					// The source string decides the branch. If it parses as an address, the
					// destination must also parse as one. Otherwise both are treated as domain
					// names and resolved through the context.
					if (Address.TryParse(src, out srcdr))
					{
						Address dstaddr;
						if (!Address.TryParse(dst, out dstaddr))
						{
							Console.WriteLine(" Failed to resolve {0} and {1} for {2}.",
											  src, dst, client);
							// Returning here abandons all remaining indices in the range, not just
							// this one.
							return;
						}
						specifier = new AddressedRoutesSpecifier(srcdr, dstaddr);
					}
					else
					{
						// The name-based specifier is fixed to the UDP layer and carries the
						// client and replace settings before it is resolved into an addressed
						// specifier.
						var nspec = new NamedRoutesSpecifier(new DomainName(src), new DomainName(dst))
						{
							ClientName = new DomainName(client),
							Layer = Layers.UDP,
							Replace = replace,
						};
						Result intres = context.ResolveToAddressedRoutesSpecifier(nspec, out specifier);
						if (intres != Result.Ok)
						{
							Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}",
											  src, dst, client, intres);
							return;
						}
					}
					// One result per route is appended, separated by commas.
					Result[] intReses = context.RoutingServer.MakeRoutes(specifier);
					var sb = new StringBuilder();
					foreach (var ir in intReses)
					{
						// The separator is added only once the builder is non-empty, so two
						// results print as "Ok, Ok" with no leading comma.
						sb.Append(sb.Length > 0 ? ", " : "").Append(ir);
					}
					Console.WriteLine(" Make route between {0} and {1}; returned: {2}",
									  src, dst, sb);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(" Make Routes from Terminal: {0}", ex);
			}
			finally
			{
				// Clears the debug name set at the start of the task, whether the loop finished,
				// returned early or threw.
				ThreadManager.ClearDebugName();
			}
		}
		#endregion
	}
}
