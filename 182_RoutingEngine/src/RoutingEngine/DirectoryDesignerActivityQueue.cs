/*
 * Defines a console command that makes routes for a numbered range of sources and destinations.
 * MakeRange reads the parsed arguments and uses the local host name when no client is given. It
 * then hands the values to a MakeRangeOperation that runs on a thread-pool task, so the command
 * returns before any route is made. For each index, the operation puts the number in place of ".X"
 * in both strings. It builds an addressed specifier when the source parses as an address, or
 * resolves names through ToolbarTreeActivityQueue.ChangeVector otherwise, then asks the router's
 * routing server to make the routes and prints the results.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Router utility commands.
	/// </summary>
	internal sealed class DirectoryDesignerActivityQueue
	{
		/// <summary>
		///     Initialize a new instance.
		/// </summary>
		/// <param name="router">Routing server associated with command.</param>
		public DirectoryDesignerActivityQueue(Router router)
		{
			// Kept for the background operation, which reaches it through its Owner field to
			// resolve names and make routes.
			this.router = router;
		}

		/// <summary>
		///     Make command
		/// </summary>
		public Cmd ClosePartition => new Cmd("MAKERange", "Make routes between contiguous sources and destinations.",
			MakeRange,
			new MandatoryArgument(SourceArgument,
				"Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
			new MandatoryArgument(DestinationArgument,
				"Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
			new MandatoryArgument(MinIndexArgument, "Minimum value for X."),
			new MandatoryArgument(MaxIndexArgument, "Maximum value for X."),
			new SwitchValueArgument('c', ClientArgument,
				"Domain name or host ID of the client of the route (local host if not specified)"),
			new SwitchArgument('r', ReplaceArgument, "Whether to replace existing routes automatically if necessary."),
			new SwitchArgument('a', AllowRestrictedArgument, "Whether to allow routes to restricted destinations.")
		);

		private void MakeRange(UserArgumentValues arguments)
		{
			/* Parse command */
			try
			{
				if (!arguments.GetValueForArgument(SourceArgument, out var source))
				{
					PriroraAssert.Assert(false, "Source I/O argument not supplied");
				}

				// A missing range element only prints a message and the command goes on; with no
				// ".X" every index then yields the same source string.
				if (!source.Contains(".X"))
				{
					Console.WriteLine("Source range element not found");
				}

				if (!arguments.GetValueForArgument(DestinationArgument, out var destination))
				{
					PriroraAssert.Assert(false, "Destination I/O argument not supplied");
				}

				if (!destination.Contains(".X"))
				{
					Console.WriteLine("Destination range element not found");
				}

				if (!arguments.GetInt32ValueForArgument(MinIndexArgument, out var minIndex))
				{
					PriroraAssert.Assert(false, "Min index argument not supplied");
				}

				if (!arguments.GetInt32ValueForArgument(MaxIndexArgument, out var maxIndex))
				{
					PriroraAssert.Assert(false, "Max index argument not supplied");
				}

				// The client switch is optional, so the local host name stands in for it.
				if (!arguments.GetValueForArgument(ClientArgument, out var client))
				{
					client = NetManager.Instance.LocalName;
				}

				var replace = arguments.ArgumentIsPresent(ReplaceArgument);
				var allowRestricted = arguments.ArgumentIsPresent(AllowRestrictedArgument);
				var operation = new MakeRangeOperation
				{
					Owner = this,
					Source = source,
					Destination = destination,
					MinIndex = minIndex,
					MaxIndex = maxIndex,
					Client = client,
					Replace = replace,
					AllowRestricted = allowRestricted
				};
				// The task is not awaited. Exceptions inside Run are caught and printed there, so
				// the catch below only sees errors raised while reading arguments.
				_ = System.Threading.Tasks.Task.Run(() => { operation.Run(); });
			}
			catch (Exception exception)
			{
				Console.WriteLine(" Encountered an error making route: {0}", exception.Message);
			}
		}

		private readonly Router router;
			private const string SourceArgument = "source", DestinationArgument = "destination",
				MinIndexArgument = "min index", MaxIndexArgument = "max index",
				ClientArgument = "client", ReplaceArgument = "replace",
				AllowRestrictedArgument = "allow restricted";

		private sealed class MakeRangeOperation
		{
			public DirectoryDesignerActivityQueue Owner;
			public int MinIndex;
			public string Source;
			public string Destination;
			public string Client;
			public bool Replace;
			public bool AllowRestricted;
			public int MaxIndex;

			internal void Run()
			{
				try
				{
					// The finally block below clears this name even after an early return or an
					// exception.
					ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
					// Both bounds are inclusive: min 1 and max 3 give indices 1, 2 and 3. If min
					// is greater than max, nothing is made.
					for (var i = MinIndex; i <= MaxIndex; i++)
					{
						// Every ".X" is replaced, so "h.s.X.n" with i = 2 becomes "h.s.2.n".
						var sourceAddress = Source.Replace(".X", $".{i}");
						var destinationAddress = Destination.Replace(".X", $".{i}");

						/* Determine whether to make named or addressed */
						AddressedRoutesSpecifier routesSpecifier;
						// Only the source decides between the addressed and named paths. A source
						// address paired with a destination that is not an address stops the loop.
						if (Address.TryParse(sourceAddress, out var sourceAddressVal))
						{
							if (!Address.TryParse(destinationAddress, out var destinationAddressVal))
							{
								Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceAddress,
									destinationAddress, Client);
									// This returns from Run, so the remaining indices are skipped.
									return;
							}

							// Client, Replace and AllowRestricted are applied only on the named
							// path below.
							routesSpecifier = new AddressedRoutesSpecifier(sourceAddressVal, destinationAddressVal);
						}
						else
						{
							/* Should be a name */
							var namedRoutesSpecifier =
								new NamedRoutesSpecifier(new DomainName(sourceAddress),
									new DomainName(destinationAddress))
								{
									ClientName = new DomainName(Client),
									Layer = Layers.Transport,
									ReplaceMode = Replace ? ReplaceMode.ReplaceExisting : ReplaceMode.AddOnly
								};
							// On success this fills routesSpecifier. Any result other than Ok
							// prints the result and ends the whole range.
							var resolutionResult = ToolbarTreeActivityQueue.ChangeVector(Owner.router, namedRoutesSpecifier, AllowRestricted,
								out routesSpecifier);
							if (resolutionResult != Result.Ok)
							{
								Console.WriteLine(@" Failed to resolve {0} and {1} for {2}; returned: {3}",
									sourceAddress, destinationAddress, Client, resolutionResult);
								return;
							}
						}

						/* Make route */
						var makeResults = Owner.router.RoutingServer.MakeRoutes(routesSpecifier);

						var res = new System.Text.StringBuilder();
						// The results are joined, separated by commas.
						foreach (var val in makeResults)
						{
							// The separator is added only before the second and later values, so
							// two results print as "a, b".
							res.Append(res.Length > 0 ? ", " : "").Append(val);
						}

						/* Report */
						Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceAddress,
							destinationAddress, res);
					}
				}
				catch (Exception exception)
				{
					// This prints the whole exception, including its stack trace, unlike the
					// parse-time catch, which prints only the message.
					Console.WriteLine(" Make Routes from Terminal: {0}", exception);
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
		}
	}
}
