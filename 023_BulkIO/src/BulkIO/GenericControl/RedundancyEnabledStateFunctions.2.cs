/*
 * Creates redundancy-enabled-state functions for MADI ports and links them in main/backup pairs. A
 * port at an even host index gets a main function and a port at an odd index gets a backup.
 * LinkBackupsToMains then gives each backup the main function that comes before it.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
  internal static class RedundancyEnabledStateFunctions
	{
	  private static readonly PortFunctionNameBuilder nameBuilder = new PortFunctionNameBuilder("PortRedundancyEnabledState");

	  public static RedundancyEnabledStateFunction Create(MadiPortDriver port, int cardLocation, int index)
	  {
      var functionId = new FunctionId(nameBuilder.BuildName(port), port.Regularity, cardLocation, index);
			// The parity of IndexOnHost picks the role, so index 4 gets a main and index 5 a
			// backup.
			return (port.IndexOnHost%2 == 0)
				? (RedundancyEnabledStateFunction) new MainRedundancyEnabledStateFunction(functionId, port)
				: new BackupRedundancyEnabledStateFunction(new FunctionId(nameBuilder.BuildName(port), port.Regularity, cardLocation, index), port);
		}

	  public static void LinkBackupsToMains(MadiPortController[] madiPortControllers)
	  {
      // Steps by two, pairing controller 0 with 1, 2 with 3 and so on. It expects the array to
      // hold a main and then its backup, as Create makes them for even and odd host indices.
      for (int each = 0; each < madiPortControllers.Length; each += 2)
      {
        var mainEnabledState = madiPortControllers[each].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
        var backupEnabledState = madiPortControllers[each + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
        backupEnabledState.MainFunction = mainEnabledState;
      }
	  }
	}
}
