/*
 * Lists proxy functions per remote server and can narrow them to disconnected or unassigned
 * proxies. Like the subscriber listing, it is bound either to one fixed server or to a lookup
 * delegate keyed by ServerLocation. DeleteToolbox builds one ConditionTree per server over
 * CloneServer and filters each one with DisposeTemplate, which adds two flags on top of the shared
 * filters. It then lists the trees with CopyBookmark and hands them to
 * TextFileTokenStubLoader.ConnectWindow in a finally block.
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
	/// Helper substitute for proxy function subcommands.
	/// </summary>
	internal sealed class RegistrySiteRegistryTree : BuilderTypeRegistryTree
	{
		/// <summary>
		/// Lookup used when no fixed server is given; DeleteToolbox passes null when the server
		/// option is absent.
		/// </summary>
		public delegate Dictionary<ServerLocation, IconSerializerRegistryTree> TreeNodeInfoRegistryTree(ServerLocation[] locations);

		private readonly TreeNodeInfoRegistryTree rootWindow;
		private readonly IconSerializerRegistryTree filterInitialized;

		private const string namesLength     = "remote server";
		private const string userDataInitialized       = "disconnected";
		private const string variableCollection   = "unassigned";

		private static readonly SolutionLoader userDataCollection     = new PathHelper(namesLength, "Name of the remote server (omit to include all remote servers).");
		private static readonly SolutionLoader rootValues          = new SelectionConverter('d', userDataInitialized, "Show only proxy functions that are disconnected.");
		private static readonly SolutionLoader keywordsPosition          = new SelectionConverter('u', variableCollection, "Show only proxy functions that are unassigned.");

		public RegistrySiteRegistryTree(string urlList, string cancelInitialized, TreeNodeInfoRegistryTree parentVersion = null, IconSerializerRegistryTree childUrl = null)
		{
			rootWindow = parentVersion;
			filterInitialized = childUrl;

			List<SolutionLoader> config = new List<SolutionLoader>();

			// A fixed server makes the server option meaningless, so the option is only offered
			// for the lookup form.
			if (childUrl == null)
				config.Add(userDataCollection);

			// Option order is the server option if present, then the shared function options, then
			// the two flags.
			config.AddRange(BuilderTypeRegistryTree.ProcessSolution);
			config.AddRange(new SolutionLoader[] { rootValues, keywordsPosition });

			Cmd = new TeltanexScope(urlList, cancelInitialized, DeleteToolbox, config.ToArray());
		}

		/// <summary>
		/// Return the destination tree based on the command line arguments.
		/// </summary>
		/// <param name="builder">Command line builder.</param>
		/// <param name="destTree">Destination tree.</param>
		protected override ConditionTree<AssignableFunction> DisposeTemplate(IconDesigner builder, ConditionTree<AssignableFunction> destTree)
		{
			base.DisposeTemplate(builder, destTree);

			if (builder.LoadControl(userDataInitialized))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> proxies) { return proxies.OfType<ConnectionStreamRegistryTree>().Where(proxy => proxy.ChangeDockingPaneAndTestStream == -1 || proxy.QuoteAssemblyAndTestStream()); });

			if (builder.LoadControl(variableCollection))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> proxies) { return proxies.OfType<ConnectionStreamRegistryTree>().Where(proxy => proxy.DeletePackageAndTestStream == 0); });

			return destTree;
		}

		/// <summary>
		/// Perform the work.
		/// </summary>
		/// <param name="builder">Command line arguments.</param>
		private void DeleteToolbox(IconDesigner builder)
		{
			Dictionary<ServerLocation, IconSerializerRegistryTree> servers;

			if (filterInitialized != null)
			{
				// The fixed server becomes a one-entry map keyed by its ServerLocationFromClient.
				servers = new Dictionary<ServerLocation, IconSerializerRegistryTree>() { { filterInitialized.DeleteToolbox.ServerLocationFromClient, filterInitialized } };
			}
			else
			{
				try
				{
					// The lookup call sits inside the try, so an exception from the lookup as well
					// as from parsing is reported as "Invalid server".
					if (builder.NavigateSolution(userDataCollection.Name, out ServerLocation location))
						servers = rootWindow(new ServerLocation[] { location });
					else
						servers = rootWindow(null);

					// Only null stops here; an empty map still reaches CopyBookmark with zero
					// trees.
					if (servers == null)
						return;
				}
				catch (Exception e)
				{
					Console.WriteLine("Invalid server: {0}", e.Message);
					return;
				}
			}

			ConditionTree<AssignableFunction>[] trees = servers.Values.Select(server => DetachBuilder(server)).ToArray();

			try
			{
				CopyBookmark(builder, trees.Select(tree => DisposeTemplate(builder, tree)).ToArray());
			}
			finally
			{
				// Runs whether or not the listing throws.
				TextFileTokenStubLoader.ConnectWindow(trees);
			}
		}

		/// <summary>
		/// Wraps the server's CloneServer as the function provider of a new tree.
		/// </summary>
		private static ConditionTree<AssignableFunction> DetachBuilder(IconSerializerRegistryTree server)
		{
			return new ConditionTree<AssignableFunction>(new QueueDesigner.DockingPaneProvider<AssignableFunction>(server.CloneServer));
		}
	}
}
