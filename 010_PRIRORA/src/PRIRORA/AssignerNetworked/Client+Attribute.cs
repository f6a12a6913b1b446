/*
 * Lists the assignable controls held by assigner subscribers. When built with a fixed subscriber
 * info, the command targets only that subscriber and offers no subscriber argument. Otherwise it
 * resolves subscribers through the supplied delegate, optionally narrowed to one endpoint type.
 * Each subscriber's ReduceAction seeds one query, the base filters and the optional bad filter are
 * added, and all queries run together and are then disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked {
	internal sealed partial class Client : ListControlsCommand {
		private const string SubscriberArgumentName = "subscriber";
		private const string BadArgumentName = "bad";

		private static readonly Argument subscriberArgument = new OptionalArgument(SubscriberArgumentName,
			"Endpoint type of the subscriber (omit to include all subscribers)");

		private static readonly Argument badArgument = new SwitchArgument('b', BadArgumentName,
			"List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		// ReSharper disable once UnusedMember.Local
		public Client(string name, string description, GetProxySubscriber getSubscriberInfo = null,
			AssignerSubscriberInfo subscriberInfo = null) {
			this.subscriberInfo = subscriberInfo;

			List<Argument> arguments = new List<Argument>();
			if (subscriberInfo == null) // Only if being executed locally, not on remotes.
				arguments.Add(subscriberArgument);
			arguments.AddRange(StandardArguments);
			arguments.Add(badArgument);

			// The command's handler is ListSubscriberControls, so the argument list built above is
			// what it receives in args.
			Cmd = new Cmd(name, description, ListSubscriberControls, arguments.ToArray());
			this.getSubscriberInfo = getSubscriberInfo;
		}

		// If componentTypes = null all subscribers to be returned.
		private readonly GetProxySubscriber getSubscriberInfo;
		private readonly AssignerSubscriberInfo subscriberInfo;

		protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args,
			Query<AssignableControl> query) {
			base.AddFiltersToQuery(args, query);

			// This filter drops every element that is not a ProxyAssignerControl, then keeps only
			// those for which ExtractDockingPane returns true.
			if (args.ArgumentIsPresent(BadArgumentName))
				query.AddFilter(a => a.OfType<ProxyAssignerControl>().Where(p => p.ExtractDockingPane()));

			return query;
		}

		private void ListSubscriberControls(UserArgumentValues args) {
			Dictionary<ComponentType, AssignerSubscriberInfo> subscribers;

			if (subscriberInfo != null) {
				// The fixed subscriber becomes a one-entry map keyed by its endpoint type; the
				// cast throws if ConnectionData is not EndpointConnectionData.
				subscribers = new Dictionary<ComponentType, AssignerSubscriberInfo> {
					{((EndpointConnectionData) subscriberInfo.ServiceSubscriberInfo.ConnectionData).EndpointType, subscriberInfo}
				};
			} else {
				// Query remote database to find all proxy controls.
				// First, find all subscriber types that match the user supplied argument,
				// then obtain their database connections.
				ComponentType[] componentTypes;
				try {
					// When the argument is absent, componentTypes stays null and the delegate is
					// asked for all subscribers; a value that fails to parse is reported and the
					// command stops.
					componentTypes = args.GetEnumValueForArgument<ComponentType>(subscriberArgument
						.Name, out ComponentType t)
						? new[] {t}
						: null;
				} catch (Exception e) {
					Console.WriteLine("Invalid subscriber: {0}", e.Message);
					return;
				}

				subscribers = getSubscriberInfo(componentTypes);
				// A null or empty result ends the command without printing anything.
				if (subscribers == null || subscribers.Count == 0) return;
			}

			Query<AssignableControl>[] queries = subscribers.Values
				.Select(s => new Query<AssignableControl>(s.ReduceAction))
				.ToArray();
			try {
				RunQueries(args, queries.Select(q => AddFiltersToQuery(args, q)).ToArray());
			} finally {
				// The queries are disposed even when RunQueries throws.
				queries.DisposeAll();
			}
		}
	}
}
