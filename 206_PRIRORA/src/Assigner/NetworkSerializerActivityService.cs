/*
 * Lists controls grouped by subscriber. The subscribers come either from the single subscriber
 * fixed at construction or from the getSubscribers callback, which the optional subscriber
 * argument can narrow to one ComponentType. Each subscriber's ExitTreeNode becomes the source of
 * one query. QueryContext.Apply passes every query through ShowTemplate, which adds the base
 * switch filters plus the optional bad filter. QuoteView then outputs everything, and the queries
 * are disposed afterwards even when output fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
	sealed class NetworkSerializerActivityService : DeploymentCollectionActivityService
	{
		/// <summary>
		/// Receives either null or a single-type array and returns the subscribers to query, keyed
		/// by component type.
		/// </summary>
		public delegate Dictionary<ComponentType, MenuLayoutActivityService> ToolbarManagerActivityService(ComponentType[] componentType);
		
		private readonly ToolbarManagerActivityService getSubscribers;
		private readonly MenuLayoutActivityService subscriber;

		/// <summary>
		/// With a fixed subscriber, the subscriber argument is left off the command. When
		/// subscriber is null, Execute relies on getSubscribers instead.
		/// </summary>
		public NetworkSerializerActivityService(string name, string description, ToolbarManagerActivityService getSubscribers = null, MenuLayoutActivityService subscriber = null)
		{
			this.getSubscribers = getSubscribers;
			this.subscriber = subscriber;

			var args = new List<Argument>();
			if (this.subscriber == null)
				args.Add(subscriberArgument);
			args.AddRange(PublishContext);
			args.Add(badArgument);

			Cmd = new Cmd(name, description, Execute, args.ToArray());
		}

		protected override Query<AssignableControl> ShowTemplate(UserArgumentValues args, Query<AssignableControl> query)
		{
			base.ShowTemplate(args, query);

			// The bad switch keeps only DialogEventArgsActivityService items whose
			// CopyEditorAndClonePane returns true. Controls of any other type are dropped.
			if (args.ArgumentIsPresent(BadName))
				query.AddFilter(i => i.OfType<DialogEventArgsActivityService>().Where(j => j.CopyEditorAndClonePane()));

			return query;
		}

		void Execute(UserArgumentValues args)
		{
			var context = new QueryContext();
			context.owner = this;
			context.args = args;
			
			Dictionary<ComponentType, MenuLayoutActivityService> subscribers = null;

			if (subscriber != null) {
				subscribers = new Dictionary<ComponentType, MenuLayoutActivityService>() { { ((EndpointConnectionData)subscriber.CloneWindow.ConnectionData).EndpointType, subscriber } };
			} else {
				ComponentType[] types;
				try {
					ComponentType type;
					// If the argument is absent, types stays null and is passed through, which by
					// the help text means all subscribers. A value that fails to parse prints a
					// message and ends the command.
					types = context.args.GetEnumValueForArgument(subscriberArgument.Name, out type) ? new ComponentType[] { type } : null;
				} catch(Exception ex) {
					System.Console.WriteLine("Invalid subscriber: {0}", ex.Message);
					return;
				}

				subscribers = getSubscribers(types);

				// Nothing to query?
				if (subscribers == null || subscribers.Count == 0) return;
			}

			// Creates one query per subscriber, in the order the dictionary yields its values.
			var queries = subscribers.Values.Select(s => new Query<AssignableControl>(s.ExitTreeNode)).ToArray();
			try {
				QuoteView(context.args, queries.Select(context.Apply).ToArray());
			} finally {
				// Runs in finally so the queries are released even if filtering or output throws.
				queries.DisposeAll();
			}
		}

		/// <summary>
		/// Captures the owner and the arguments so that Apply can be passed to Select as a
		/// one-argument method.
		/// </summary>
		private sealed class QueryContext
		{
			public NetworkSerializerActivityService owner;
			public UserArgumentValues args;
			
			public Query<AssignableControl> Apply(Query<AssignableControl> query)
			{
				return owner.ShowTemplate(args, query);
			}
		}

		/// <summary>
		/// subscriberArgument.Name is the lookup key used in Execute, and BadName must stay equal
		/// to the bad switch's long name.
		/// </summary>
		private static readonly Argument
			subscriberArgument = new OptionalArgument("subscriber", "Endpoint type of the subscriber (omit to include all subscribers)"),
			badArgument        = new SwitchArgument('b', "bad", "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		private const string
			SubscriberName = "subscriber",
			BadName        = "bad";
	}
}
