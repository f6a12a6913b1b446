/*
 * Lists the controls of subscribers, optionally narrowed to the bad ones. The command is bound
 * either to one fixed subscriber or to a lookup delegate that maps requested component types to
 * subscribers. ProcessSolution builds one ConditionTree per subscriber over its ProcessNetwork,
 * filters each one with DisposeDirectory and hands them all to QuoteDisk. In a finally block it
 * then passes the trees to TextFileTokenStubLoader.ConnectWindow, so this step runs even when
 * listing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
	/// <summary>
	/// Helper tree that lists the controls of the subscribers specified in the command line arguments.
	/// </summary>
	internal sealed class ClientEditorRegistryTree : ConfigContextRegistryTree
	{
		/// <summary>
		/// Lookup used when no fixed subscriber is given; ProcessSolution passes null when the
		/// subscriber option is absent.
		/// </summary>
		public delegate Dictionary<ComponentType, EditorDesignerRegistryTree> DirectorySiteRegistryTree(ComponentType[] componentType);

		private readonly DirectorySiteRegistryTree rootValues;
		private readonly EditorDesignerRegistryTree keywordsPosition;

		private const string namesLength     = "subscriber";
		private const string userDataInitialized       = "bad";

		private static readonly SolutionLoader variableCollection = new PathHelper(namesLength, "Endpoint type of the subscriber (omit to include all subscribers)");
		private static readonly SolutionLoader userDataCollection      = new SelectionConverter('b', userDataInitialized, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

		/// <summary>
		/// When childUrl is set, ProcessSolution uses it and never calls parentVersion; otherwise
		/// it calls parentVersion on every run.
		/// </summary>
		public ClientEditorRegistryTree(string urlList, string cancelInitialized, DirectorySiteRegistryTree parentVersion = null, EditorDesignerRegistryTree childUrl = null)
		{
			rootValues = parentVersion;
			keywordsPosition = childUrl;

			List<SolutionLoader> config = new List<SolutionLoader>();

			// A fixed subscriber makes the subscriber option meaningless, so the option is only
			// offered for the lookup form.
			if (keywordsPosition == null)
				config.Add(variableCollection);

			config.AddRange(ProcessNetwork);
			config.Add(userDataCollection);

			// The private ProcessSolution method is registered as the work that the command runs
			// with the parsed arguments.
			Cmd = new TeltanexScope(urlList, cancelInitialized, ProcessSolution, config.ToArray());
		}

		/// <summary>
		/// Return the destination tree based on the command line arguments.
		/// </summary>
		/// <param name="builder">Command line builder.</param>
		/// <param name="destTree">Destination tree.</param>
		protected override ConditionTree<AssignableControl> DisposeDirectory(IconDesigner builder, ConditionTree<AssignableControl> destTree)
		{
			base.DisposeDirectory(builder, destTree);

			// With the bad flag only FunctionManagerRegistryTree controls remain, and only those
			// whose ExtractConnection returns true; every other control type is dropped.
			if (builder.LoadControl(userDataInitialized))
				destTree.InsertPane(delegate(IEnumerable<AssignableControl> locations) { return locations.OfType<FunctionManagerRegistryTree>().Where(location => location.ExtractConnection()); });

			return destTree;
		}

		/// <summary>
		/// Perform the work.
		/// </summary>
		/// <param name="builder">Command line arguments.</param>
		private void ProcessSolution(IconDesigner builder)
		{
			ComponentType[] subscriberTypes;
			Dictionary<ComponentType, EditorDesignerRegistryTree> customers;
			if (keywordsPosition != null)
			{
				// The fixed subscriber becomes a one-entry map keyed by the endpoint type read
				// from its connection data.
				customers = new Dictionary<ComponentType, EditorDesignerRegistryTree>() { { ((EndpointConnectionData)keywordsPosition.RebuildImage.ConnectionData).EndpointType, keywordsPosition } };
			}
			else
			{
				try
				{
					// A subscriber value that cannot be parsed throws, and the handler prints the
					// message and lists nothing.
					if (builder.NavigateSolution(variableCollection.Name, out ComponentType subscriberType))
						subscriberTypes = new ComponentType[] { subscriberType };
					else
						subscriberTypes = null;
				}
				catch (Exception e)
				{
					Console.WriteLine("Invalid subscriber: {0}", e.Message);
					return;
				}

				// A null array asks the lookup for every subscriber.
				customers = rootValues(subscriberTypes);
				// No subscribers means a silent return, before any tree is created.
				if (customers == null || customers.Count == 0)
					return;
			}

			ConditionTree<AssignableControl>[] subscribers = customers.Values.Select(subscriber => new ConditionTree<AssignableControl>(new QueueDesigner.DockingPaneProvider<AssignableControl>(subscriber.ProcessNetwork))).ToArray();

			try
			{
				QuoteDisk(builder, subscribers.Select(subscriber => DisposeDirectory(builder, subscriber)).ToArray());
			}
			finally
			{
				// Runs whether or not the listing throws.
				TextFileTokenStubLoader.ConnectWindow(subscribers);
			}
		}
	}
}
