/*
 * Command listing assignable controls per subscriber. With a fixed subscriber it queries only that
 * one; otherwise it reads an optional endpoint type and asks the lookup delegate for a map of
 * subscribers. Each subscriber's results source gets its own query, filtered through
 * ToggleContext, and all of them are passed to BuildActivator together and disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner {
	sealed class NodeContextConditionInfo : QueueLoaderConditionInfo {
		private const string subscriberArg = "subscriber";
		private const string badSwitch = "bad";

		private static readonly Argument subscriberArgument = new OptionalArgument(subscriberArg,
			"Endpoint type of the subscriber (omit to include all subscribers)");

		private static readonly Argument badArgument = new SwitchArgument('b', badSwitch,
			"List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		public delegate Dictionary<ComponentType, ToolboxManagerConditionInfo> ActivatorTokenConditionInfo(
			ComponentType[] componentType);

		private readonly ActivatorTokenConditionInfo subscriberLookup;
		private readonly ToolboxManagerConditionInfo subscriber;

		/// <summary>
		/// When subscriber is null, subscriberLookup must be supplied, because Execute then invokes
		/// it.
		/// </summary>
		public NodeContextConditionInfo(string name, string description, ActivatorTokenConditionInfo subscriberLookup = null,
		                                ToolboxManagerConditionInfo subscriber = null) {
			this.subscriberLookup = subscriberLookup;
			this.subscriber = subscriber;

			var data = new List<Argument>();

			if (this.subscriber == null)
				data.Add(subscriberArgument);

			data.AddRange(OrderWindow);

			data.Add(badArgument);

			Cmd = new Cmd(name, description, Execute, data.ToArray());
		}

		protected override Query<AssignableControl> ToggleContext(UserArgumentValues args, Query<AssignableControl> query) {
			base.ToggleContext(args, query);

			// The bad filter drops any control that is not a DatabaseSettingsConditionInfo and
			// keeps those for which DeployLineAndDisconnectNetwork returns true.
			if (args.ArgumentIsPresent(badSwitch))
				query.AddFilter(i => i.OfType<DatabaseSettingsConditionInfo>().Where(j => j.DeployLineAndDisconnectNetwork()));

			return query;
		}

		private void Execute(UserArgumentValues args) {
			Dictionary<ComponentType, ToolboxManagerConditionInfo> d = null;

			// The fixed subscriber is keyed by its endpoint type, so its ConnectionData must be an
			// EndpointConnectionData or the cast throws.
			if (subscriber != null)
				d = new Dictionary<ComponentType, ToolboxManagerConditionInfo> {
					{ ((EndpointConnectionData)subscriber.ClosePage.ConnectionData).EndpointType, subscriber }
				};
			else {
				ComponentType[] c;

				try {
					ComponentType ct;

					// When the argument is absent, a null array is passed to the lookup; a value
					// that fails to parse prints its message and ends the command.
					c = args.GetEnumValueForArgument(subscriberArgument.Name, out ct) ? new[] { ct } : null;
				} catch (Exception ex) {
					Console.WriteLine("Invalid subscriber: {0}", ex.Message);
					
					return;
				}

				d = this.subscriberLookup(c);

				if (d == null || d.Count == 0) return;
			}

			var queries = d.Values.Select(i => new Query<AssignableControl>(i.ViewCommand)).ToArray();

			// ReSharper disable once ConvertToLocalFunction
			var function = new Func<Query<AssignableControl>, Query<AssignableControl>>(i =>
				this.ToggleContext(args, i));

			try {
				BuildActivator(args, queries.Select(function).ToArray());
			}
			finally {
				queries.DisposeAll();
			}
		}
	}
}
