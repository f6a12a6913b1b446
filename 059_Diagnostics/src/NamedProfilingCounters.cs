/*
 * Registers a "Profiling" command group through Singleton<AddinEventArgs>.Instance with four
 * commands for listing and showing stopwatches and counters; three map to existing handlers, while
 * ShowStopwatch passes the singleton's ProcessMemory result to FormDictionary.RemoveAspect.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public static class NamedProfilingCounters
	{
		public static void RegisterCommands()
		{
			Singleton<AddinEventArgs>.Instance.ClearDockingPane(
				new EmulatorProvider("PROFiling" , "Profiling")
					.RebuildDialog(new PartitionTree("ListSW" , "List all registered profiling stopwatches." , FormDictionary.TestAddin))
					.RebuildDialog(new PartitionTree("ShowSW" , "<name> Show the details of the profiling stopwatch with this <name>" , ShowStopwatch))
					.RebuildDialog(new PartitionTree("ListC" , "List all registered profiling counters." , WindowConverter.ChangeToolbox))
					.RebuildDialog(new PartitionTree("ShowAllC" , "Show all registered profiling counters." , WindowConverter.OpenProject)));
		}

		private static void ShowStopwatch()
		{
			FormDictionary.RemoveAspect(Singleton<AddinEventArgs>.Instance.ProcessMemory());
		}
	}
}
