/*
 * Registers a Profiling command group on the shared PathConverter instance, with four commands
 * that list or show profiling stopwatches and counters. ShowStopwatch is the only handler defined
 * here, while the other three point straight at methods of Utils types.
 */
namespace PRIRORA.Diagnostics
{
#region Using Directives


using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;


#endregion

public static class TextFileEventArgs
{
	#region Static Methods

	public static void EnablePane()
	{
		Singleton<PathConverter>.Instance.AddAddin(new PartitionSerializer("PROFiling", "Profiling").
			              CheckMenuItem(new TreeNodeSerializer("ListSW", "List all registered profiling stopwatches.", new SymbolOptions(Utils.DockingPaneTreeServerLayout.AttachNode))).
                          CheckMenuItem(new TreeNodeSerializer("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", new SymbolOptions(ShowStopwatch))).
			              CheckMenuItem(new TreeNodeSerializer("ListC", "List all registered profiling counters.", new SymbolOptions(Utils.PackageFactoryServerLayout.UncheckMethod))).
			              CheckMenuItem(new TreeNodeSerializer("ShowAllC", "Show all registered profiling counters.", new SymbolOptions(Utils.PackageFactoryServerLayout.DisableWindow))));
	}

	private static void ShowStopwatch()
	{
		// The stopwatch name comes from the interpreter through NavigateFile and is passed
		// unchanged to InsertSymbol.
		string counter = Singleton<PathConverter>.Instance.NavigateFile();

        Utils.DockingPaneTreeServerLayout.InsertSymbol(counter);
	}

	#endregion Static Methods
}
}
