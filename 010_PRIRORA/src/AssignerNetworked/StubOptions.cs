/*
 * Builds a list-controls command whose argument set depends on whether a fixed subscriber was
 * supplied, and runs it against one or more subscribers. Without a fixed subscriber, the optional
 * subscriber argument is parsed as a ComponentType and passed to the lookup delegate, which
 * returns the subscribers to query. One query is built per subscriber from its CleanClient. Each
 * query gets the standard filters plus an optional "bad" filter, then all queries run together and
 * are disposed afterwards.
 */
namespace PRIRORA.AssignerNetworked
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes;
	using PRIRORA.AssignerLib;
	using PRIRORA.AssignerLib.Diagnostics;
	using PRIRORA.AssignerNetworked;
	using PRIRORA.CmdInterp;
	using PRIRORA.UtilsLib;


	/// <summary>
	/// Represents an assigner list controls command that can be restricted to subscribers and to "bad" controls.
	/// </summary>
	internal sealed class StubOptions
		: ListControlsCommand
	{
		private static readonly Argument SubscriberArgument = new OptionalArgument("subscriber",
			"Endpoint type of the subscriber (omit to include all subscribers)");

		/// <summary>List only controls considered "bad".</summary>
		private static readonly Argument BadArgument = new SwitchArgument('b', "bad",
			"List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		/// <summary>
		/// The subscriber argument is offered only when logCollection is null, because ListControls
		/// never reads that argument when a fixed subscriber is present.
		/// </summary>
		public StubOptions(string outputCollection, string childWrapper, AddinTree previousLine = null, AssignerSubscriberInfo logCollection = null)
		{
			this.getSubscribers = previousLine;
			this.subscriberInfo = logCollection;

			List<Argument> arguments = new List<Argument>();
			if (this.subscriberInfo == null)
			{
				arguments.Add(StubOptions.SubscriberArgument);
			}

			arguments.AddRange(ListControlsCommand.StandardArguments);
			arguments.Add(StubOptions.BadArgument);

			base.Cmd = new Cmd(outputCollection, childWrapper, ListControls, arguments.ToArray());
		}

		private const string SubscriberArgumentName = "subscriber"; 
		/// <summary>
		/// Must equal the long name given to BadArgument, because AddFiltersToQuery looks up the
		/// switch by this string.
		/// </summary>
		private const string BadArgumentName = "bad"; 
		private readonly AddinTree getSubscribers;
		private readonly AssignerSubscriberInfo subscriberInfo;

		/// <summary>
		/// For the given command line options, adds the corresponding filters to a control query.
		/// </summary>
		/// <param name="args">User-supplied command line arguments.</param>
		/// <param name="query">The control query to fill out with criteria.</param>
		/// <returns>
		/// The query with the filters corresponding to command line options.
		/// </returns>
		protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
		{
			base.AddFiltersToQuery(args, query);

			if (args.ArgumentIsPresent(StubOptions.BadArgumentName))
			{
				// The filter keeps only ProxyAssignerControl instances whose QuoteIcon returns
				// true, so controls of any other type are dropped from the results.
				query.AddFilter(new Query<AssignableControl>.Filter(controls =>
				{
					return from control in controls.OfType<ProxyAssignerControl>()
							where control.QuoteIcon()
							select (AssignableControl)control;
				}));
			}

			return query;
		}

		private void ListControls(UserArgumentValues outputCollection)
		{
			QueryFilterApplier filterApplier = new QueryFilterApplier();
			filterApplier.command = this;
			filterApplier.args = outputCollection;
			Dictionary<ComponentType, AssignerSubscriberInfo> dictionary = null; 
			Query<AssignableControl>[] queryArray;
			if (this.subscriberInfo != null)
			{
				// A fixed subscriber yields a single-entry map keyed by the endpoint type in its
				// connection data. This assumes that connection data is an EndpointConnectionData.
				dictionary = new Dictionary<ComponentType, AssignerSubscriberInfo>()
				{
					{	((EndpointConnectionData)this.subscriberInfo.ServiceSubscriberInfo.ConnectionData).EndpointType, this.subscriberInfo },
				};
			}
			else
			{
				ComponentType[] componentTypeArray;
				try
				{
					// When the argument is absent, the array stays null and is passed to the
					// delegate as is. Per the argument's help text, omitting it includes all
					// subscribers.
					if (filterApplier.args.GetEnumValueForArgument<ComponentType>(StubOptions.SubscriberArgument.Name, out ComponentType subscriberType))
					{
						componentTypeArray = new [] { subscriberType };
					}
					else
					{
						componentTypeArray = null;
					}
				}
				catch (Exception ex)
				{
					// A subscriber value that cannot be parsed ends the command after printing the
					// message, and no query is built.
					Console.WriteLine($"Invalid subscriber: {ex.Message}");
					return;
				}

				dictionary = this.getSubscribers(componentTypeArray);
				// A null or empty lookup result ends the command silently.
				if (dictionary == null || dictionary.Count == 0)
				{
					return;
				}
			}

			queryArray = (from subscriber in dictionary.Values
							select new Query<AssignableControl>(new ResultOutput.GetResults<AssignableControl>(subscriber.CleanClient))).ToArray();

			try
			{
				StubOptions.RunQueries(filterApplier.args, queryArray.Select(filterApplier.ApplyFilters).ToArray());
			}
			finally
			{
				// Disposing in the finally block releases every query even when filtering or
				// running throws.
				queryArray.DisposeAll();
			}
		}

		public delegate Dictionary<ComponentType, AssignerSubscriberInfo> AddinTree(ComponentType[] componentType);

		/// <summary>
		/// Binds the command and the parsed arguments so that ApplyFilters can be passed as a
		/// one-parameter method group to Select.
		/// </summary>
		private sealed class QueryFilterApplier
		{
			public UserArgumentValues args;
			public StubOptions command;

			public Query<AssignableControl> ApplyFilters(Query<AssignableControl> query)
			{
				return this.command.AddFiltersToQuery(this.args, query);
			}
		}
	}
}
