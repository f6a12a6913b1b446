/*
 * Builds a terminal command that unmakes routes on the routing server, either every route or those
 * left after client, source, destination and ID filters. When the command runs, the database's
 * route list passes through each filter in turn, and a filter that returns null has already
 * printed its error, which ends the command. The user then confirms at the console. The unmaking
 * runs on a background task that prints each failure and a count of successes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Terminal command for unmaking routes.
	/// </summary>
	sealed class DirectoryTokenEditorSerializer
	{
		/// <summary>
		/// The routing server that unmakes the routes.
		/// </summary>
		private readonly RoutingServer ioDomain;


		public DirectoryTokenEditorSerializer(RoutingServer ioDomain)
		{
			this.ioDomain = ioDomain;
		}


		/// <summary>
		/// A new Cmd is built on each read. The argument names given here must match the strings
		/// the filter methods look up: "ID", "source", "destination", "client" and "all".
		/// </summary>
		public Cmd ReplaceBuilder
		{
			get
			{
				return new Cmd("UNMAKE", "Unmake routes.", PublishSelection,
				               new OptionalArgument("ID", "The IDs of the routes to unmake (separated by commas)"),
				               new SwitchValueArgument('s', "source", "Domain of sources or specific source ('host[.subhost.slot.name.component]')"),
				               new SwitchValueArgument('d', "destination", "Domain of destinations or specific destination ('host[.subhost.slot.name.component]')"),
				               new SwitchValueArgument('c', "client", "Client of the route(s) (LOCALHOST if not specified) (Host ID OR Host name)"),
				               new SwitchArgument('a', "all", "Unmake all routes; ignores all other flags"));
			}
		}


		/// <summary>
		/// Inside this method the parameter ioDomain is the user's argument values and hides the
		/// server field of the same name. The server is used only later, in CloseBookmark.
		/// </summary>
		private void PublishSelection(UserArgumentValues ioDomain)
		{
			try
			{
				IEnumerable<Route> servers = RouteDatabase.Instance.All;
				if (!ioDomain.ArgumentIsPresent("all"))
				{
					// A null result means a filter has already printed why it failed, so the
					// command ends without a further message.
					if ((servers = UncheckStream(servers, ioDomain)) == null)
						return;
				}

				// The filtered sequence is turned into an array once, so the count, the preview
				// and the unmaking all see the same routes.
				var enumerableServers = servers.ToArray();
				if (enumerableServers.Length == 0)
				{
					Console.WriteLine(" No routes found.");
					return;
				}

				if (!ConnectDatabase(enumerableServers))
					return;

				// The unmaking runs on a pool thread, so the terminal prompt returns at once. The
				// outer catch cannot see exceptions thrown there, which is why the task prints its
				// own.
				Task.Run(() =>
				{
					try
					{
						ThreadManager.AddAndSetDebugName("Unmake Routes from Terminal");
						CloseBookmark(enumerableServers);
					}
					catch (Exception e)
					{
						Console.WriteLine(" Unmake Routes from Terminal: {0}", e);
					}
					finally
					{
						ThreadManager.ClearDebugName();
					}
				});
			}
			catch (Exception e)
			{
				Console.WriteLine(" Encountered an error unmaking route(s): {0}.", e.Message);
			}
		}


		private IEnumerable<Route> UncheckStream(IEnumerable<Route> objects, UserArgumentValues layoutRoot)
		{
			// With no arguments supplied the command refuses to act. This check applies only when
			// -a is absent.
			if (layoutRoot.SuppliedCount == 0)
			{
				Console.WriteLine(" Supply some switched argument values (e.g. source, client) or specify -a for all.");
				return null;
			}

			// The client filter runs first and always narrows the list, to the local host if -c is
			// absent. The source, destination and ID filters apply only when their argument is
			// given.
			if ((objects = GenerateAssembly(objects, layoutRoot)) == null)
				return null;

			if ((objects = DisconnectPage(objects, layoutRoot)) == null)
				return null;

			if ((objects = ViewServer(objects, layoutRoot)) == null)
				return null;

			if ((objects = LoadMenu(objects, layoutRoot)) == null)
				return null;

			return objects;
		}


		private static IEnumerable<Route> LoadMenu(IEnumerable<Route> result, UserArgumentValues wsRoot)
		{
			string localObjects;
			// Without an ID argument the routes pass through unchanged. Otherwise the result is a
			// list in the order the IDs were typed. It may be empty but is never null, so
			// unmatched IDs lead to "No routes found" rather than an error.
			if (!wsRoot.GetValueForArgument("ID", out localObjects))
				return result;

			List<Route> list = new List<Route>();
			Route[] enumerableObjects = result.ToArray();
			// Splits on spaces and commas, so "3, 7" gives "3", "" and "7". Empty or non-numeric
			// tokens are skipped quietly, and IDs with no matching route are dropped. A repeated
			// ID adds the same route only once.
			foreach (string token in localObjects.Split(' ', ','))
			{
				if(uint.TryParse(token, out uint id))
				{
					Route resultRoute = enumerableObjects.FirstOrDefault(route => route.RuntimeUid == id);
					if (resultRoute != null && !list.Contains(resultRoute))
						list.Add(resultRoute);
				}
			}

			return list;
		}


		private IEnumerable<Route> GenerateAssembly(IEnumerable<Route> objects, UserArgumentValues decimalDeathMask)
		{
			HostID clientId;
			string hostName;
			// The client name is resolved as a domain name. An unset HostID counts as a failed
			// lookup and stops the command.
			if (decimalDeathMask.GetValueForArgument("client", out hostName))
			{
				clientId = NetManager.Instance.Domains.Resolve(new DomainName(hostName), NetworkTypes.RoutingAssignerArgs.IoStyle.NoStyle).HostID;
				if (!clientId.IsSet)
				{
					Console.WriteLine(" Failed to resolve client '{0}'.", hostName);
					return null;
				}
			}
			else
				clientId = NetManager.Instance.LocalId;

			return objects.OfClient(clientId);
		}


		private IEnumerable<Route> DisconnectPage(IEnumerable<Route> objects, UserArgumentValues spatialMask)
		{
			string domain;
			if (!spatialMask.GetValueForArgument("source", out domain))
				return objects;

			Address address = NetManager.Instance.Domains.Resolve(new DomainName(domain), NetworkTypes.RoutingAssignerArgs.IoStyle.NoStyle);
			// A fully masked address is treated as a failed resolve, so an unknown domain cannot
			// act as a match-everything filter.
			if (address.IsFullyMasked)
			{
				Console.WriteLine(" Failed to resolve source domain '{0}'", domain);
				return null;
			}

			return objects.WithinDomain(address, NetworkTypes.RoutingAssignerArgs.IoStyle.SourceStyle);
		}


		private IEnumerable<Route> ViewServer(IEnumerable<Route> objects, UserArgumentValues temperatureMask)
		{
			string domain;
			if (!temperatureMask.GetValueForArgument("destination", out domain))
				return objects;

			// This works like the source filter but matches each route's destination side, using
			// DestinationStyle.
			Address address = NetManager.Instance.Domains.Resolve(new DomainName(domain), NetworkTypes.RoutingAssignerArgs.IoStyle.NoStyle);
			if (address.IsFullyMasked)
			{
				Console.WriteLine(" Failed to resolve destination domain '{0}'", domain);
				return null;
			}

			return objects.WithinDomain(address, NetworkTypes.RoutingAssignerArgs.IoStyle.DestinationStyle);
		}


		private bool ConnectDatabase(Route[] routes)
		{
			// Loops until the user answers 'y' or 'n', or input ends. Previewing or giving any other input asks
			// again. The match is exact, so "Y" or "yes" counts as invalid.
			while (true)
			{
				Console.WriteLine(" Unmake {0} routes? Enter 'y' for yes, 'n' for no or 'p' to preview routes...", routes.Length);
				string input = Console.ReadLine();
				switch (input)
				{
					case "y":
						return true;
					// ReadLine returns null when input has ended, and that case is treated the
					// same as 'n'.
					case null:
					case "n":
						Console.WriteLine(" Aborting 'unmake'.");
						return false;
					case "p":
						foreach (string line in routes.BuildDiagnosticStrings())
							Console.WriteLine(line);
						Console.WriteLine();
						break;
					default:
						Console.WriteLine(" Invalid input...");
						Console.WriteLine();
						break;
				}
			}
		}


		private void CloseBookmark(IEnumerable<Route> routes)
		{
			// The results are keyed by route. Only entries equal to Result.Ok count toward the
			// "Unmade" total printed after the failures.
			Dictionary<Route, Result> results = ioDomain.UnmakeRoutes(routes, "UnmakeRoutes");

			OrderTreeNode(results);
			Console.WriteLine(" Unmade {0} route(s).", results.Count(r => r.Value == Result.Ok));
		}
		

		private static void OrderTreeNode(Dictionary<Route, Result> results)
		{
			// Each route whose result is not Ok is printed with that result value.
			foreach(KeyValuePair<Route, Result> kvp in results.Where(p => p.Value != Result.Ok))
				Console.WriteLine(" Failed to unmake {0}: {1}.", kvp.Key, kvp.Value);
		}
	}
}
