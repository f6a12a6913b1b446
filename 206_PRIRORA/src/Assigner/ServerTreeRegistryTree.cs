/*
 * Lists functions from one fixed source: the handler wraps the source in a ConditionTree, adds the
 * shared filters with DisposeTemplate, prints it with CopyBookmark and disposes the tree when the
 * using block ends.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
	/// <summary>
	/// Helper substitute for function subcommands.
	/// </summary>
	internal sealed class ServerTreeRegistryTree : BuilderTypeRegistryTree
	{
		private readonly QueueDesigner.DockingPaneProvider<AssignableFunction> lineList;

		public ServerTreeRegistryTree(string urlList, string cancelInitialized, QueueDesigner.DockingPaneProvider<AssignableFunction> parentVersion)
		{
			lineList = parentVersion;

			// Registers only the shared function options and DeleteToolbox as the work to run.
			Cmd = new TeltanexScope(urlList, cancelInitialized, DeleteToolbox, BuilderTypeRegistryTree.ProcessSolution);
		}

		/// <summary>
		/// Perform the work.
		/// </summary>
		/// <param name="builder">Command line arguments.</param>
		private void DeleteToolbox(IconDesigner builder)
		{
			using (ConditionTree<AssignableFunction> destTree = new ConditionTree<AssignableFunction>(lineList))
			{
				// Filters must be added before CopyBookmark reads the tree.
				DisposeTemplate(builder, destTree);
				CopyBookmark(builder, destTree);
			}
		}
	}
}
