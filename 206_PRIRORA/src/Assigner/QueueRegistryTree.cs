/*
 * Lists controls from one fixed source: the handler wraps the source in a ConditionTree, adds the
 * argument-driven filters with DisposeDirectory, lists it with QuoteDisk and disposes the tree
 * when the using block ends.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
	/// <summary>
	/// Helper substitute for control subcommands.
	/// </summary>
	internal sealed class QueueRegistryTree : ConfigContextRegistryTree
	{
		private readonly QueueDesigner.DockingPaneProvider<AssignableControl>         lineList;

		public QueueRegistryTree(string urlList, string cancelInitialized, QueueDesigner.DockingPaneProvider<AssignableControl> parentVersion)
		{
			lineList = parentVersion;

			Cmd = new TeltanexScope(urlList, cancelInitialized, ProcessSolution, ProcessNetwork);
		}

		/// <summary>
		/// Perform the work.
		/// </summary>
		/// <param name="builder">Command line arguments.</param>
		private void ProcessSolution(IconDesigner builder)
		{
			using (ConditionTree<AssignableControl> destTree = new ConditionTree<AssignableControl>(lineList))
			{
				// Filters must be added before QuoteDisk reads the tree.
				DisposeDirectory(builder, destTree);
				QuoteDisk(builder, destTree);
			}
		}
	}
}
