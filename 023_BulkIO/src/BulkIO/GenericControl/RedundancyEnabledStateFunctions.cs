/*
 * Creates the redundancy-enabled-state function for a port and links each backup function to its
 * main one. Ports with an even host index get a main function and odd ones a backup.
 * LinkMainFunctions reads the functions already held by the controllers.
 */
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
  internal static class RedundancyEnabledStateFunctions
  {
    private static readonly FunctionNameBuilder NameBuilder = new FunctionNameBuilder("PortRedundancyEnabledState");


    public static RedundancyEnabledStateFunction Create(
      MadiPortDriver port, int section, int index)
    {
      var id = new FunctionId(
        NameBuilder.Build(port),
        port.Regularity, section, index);

      // Example: IndexOnHost 3 gives 3 % 2 = 1, so a backup function is returned.
      if (port.IndexOnHost % 2 == 0)
      {
        return new MainRedundancyEnabledStateFunction(id, port);
      }

      return new BackupRedundancyEnabledStateFunction(
        new FunctionId(
          NameBuilder.Build(port),
          port.Regularity, section, index), port);
    }


    public static void LinkMainFunctions(MadiPortController[] controllers)
    {
      // Controllers are read as consecutive pairs, position 0 with 1, 2 with 3 and so on, the even
      // position holding the main function.
      for (int element = 0; element < controllers.Length; element += 2)
      {
        var mainFunction = controllers[element].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
        var secFunction = controllers[element + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
        secFunction.MainFunction = mainFunction;
      }
    }
  }
}
