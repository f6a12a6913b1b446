/*
 * Defines a console command that lists the assignable controls held by one or more subscribers.
 * The constructor builds the argument list and registers Execute as the handler. Execute resolves
 * the target subscribers, either the one fixed at construction or those returned by the registry
 * delegate. It then builds one query per subscriber, adds the standard and "bad" filters to each,
 * runs them together and disposes them afterwards.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace PRIRORA.AssignerNetworked
{
	/// <summary>
	/// Lists the assigned <see cref="AssignableControl"/>s on one or more subscribers.
	/// </summary>
	internal sealed class QueueList : ListControlsCommand
	{
		private const string subscriberArgName = "subscriber";
		/// <summary>
		/// These constants serve both as argument names at registration and as lookup keys when
		/// reading values, so they must stay in sync.
		/// </summary>
		private const string badArgName = "bad";
		private readonly RegistryInfo getSubscribers;
		/// <summary>
		/// When set, every run targets only this subscriber and the subscriber argument is not
		/// offered.
		/// </summary>
		private readonly AssignerSubscriberInfo fixedSubscriber;

		/// <summary>
		/// Represents a function that will return the current <see cref="AssignerSubscriberInfo"/>s when invoked.
		/// </summary>
		/// <param name="componentType">
		/// If <b>null</b>, will return all subscribers. Otherwise, will only return subscribers with a <see cref="ComponentType"/> in this list.
		/// </param>
		public delegate System.Collections.Generic.Dictionary<ComponentType, AssignerSubscriberInfo> RegistryInfo(ComponentType[] componentType);

		public QueueList(string name, string description, RegistryInfo userDataMap = null, AssignerSubscriberInfo parentPath = null)
		{
			getSubscribers = userDataMap;
			fixedSubscriber = parentPath;

			// Command execution arguments
			var arguments = new System.Collections.Generic.List<Argument>();
			if (fixedSubscriber == null)
				arguments.Add(subscriberArgument);
			arguments.AddRange(StandardArguments);
			arguments.Add(badArgument);

			// Create interface instance
			Cmd = new Cmd(name, description, Execute, arguments.ToArray());
		}

		/// <summary>
		/// Static initializers run before any instance is constructed, so these arguments are ready
		/// when the constructor adds them.
		/// </summary>
		private static readonly Argument subscriberArgument = new OptionalArgument(
			subscriberArgName, "Endpoint type of the subscriber (omit to include all subscribers)");
		private static readonly Argument badArgument = new SwitchArgument('b', badArgName, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
		{
			// Base filters are added to the same query object before the "bad" filter.
			base.AddFiltersToQuery(args, query);

			// Keeps only ProxyAssignerControl instances whose HideBookmark returns true; controls
			// of any other type are dropped.
			if (args.ArgumentIsPresent(badArgName))
				query.AddFilter(controls => controls.OfType<ProxyAssignerControl>().Where(control => control.HideBookmark()));

			return query;
		}

		private void Execute(UserArgumentValues args)
		{
			System.Collections.Generic.Dictionary<ComponentType, AssignerSubscriberInfo> subscribers = null;
			if (fixedSubscriber != null)
			{
				// The single-entry map is keyed by the endpoint type from the subscriber's
				// connection data, which must be EndpointConnectionData or the cast throws.
				subscribers = new System.Collections.Generic.Dictionary<ComponentType, AssignerSubscriberInfo>
				{
					{ ((EndpointConnectionData)fixedSubscriber.ServiceSubscriberInfo.ConnectionData).EndpointType, fixedSubscriber }
				};
			}
			else
            {
                // Get subscriber
                ComponentType[] componentTypes;
                try {
                    // An omitted argument yields null, which asks the registry for all
                    // subscribers; a parsed value yields a one-element filter array.
                    componentTypes = args.GetEnumValueForArgument<ComponentType>(subscriberArgument.Name, out ComponentType componentType) ? new[] { componentType } : null;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Invalid subscriber: {ex.Message}");
                    return;
                }
                subscribers = getSubscribers(componentTypes);
                // No matching subscribers ends the command silently with nothing listed.
                if (subscribers == null || subscribers.Count == 0)
                    return;
            }

            // Each query fetches its results through that subscriber's CloseAssistant.
            var queries = subscribers.Values.Select(subscriber => new Query<AssignableControl>(new GetResults<AssignableControl>(subscriber.CloseAssistant))).ToArray();
			// The finally block disposes every query even when running or filtering throws.
			try
			{
				RunQueries(args, queries.Select(query => AddFiltersToQuery(args, query)).ToArray());
			}
			finally { queries.DisposeAll(); }
		}
	}
}
