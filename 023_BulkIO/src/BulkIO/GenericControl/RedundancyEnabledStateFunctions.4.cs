/*
 * Creates redundancy-enabled-state functions for MADI ports and links each backup function to its
 * main one. A port with an even IndexOnHost gets a main function and a port with an odd one gets a
 * backup function. LinkMainAndBackup then gives each backup function a reference to its main
 * function through the port controllers.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
   static class RedundancyEnabledStateFunctions
   {
      private static readonly PrefixFactory nameFactory = new PrefixFactory("PortRedundancyEnabledState");

      public static RedundancyEnabledStateFunction Create(MadiPortDriver portDriver, int familyIndexOnParent, int indexOnHost)
      {
         var functionName = nameFactory.BuildFunctionNamePrefix(portDriver);
         var functionId = new FunctionId(functionName, portDriver.Regularity, familyIndexOnParent, indexOnHost);
         if (portDriver.IndexOnHost % 2 == 0)
         {
            return new MainRedundancyEnabledStateFunction(functionId, portDriver);
         }

         return new BackupRedundancyEnabledStateFunction(new FunctionId(nameFactory.BuildFunctionNamePrefix(portDriver), portDriver.Regularity, familyIndexOnParent, indexOnHost), portDriver);
      }

      public static void LinkMainAndBackup(MadiPortController[] portControllers)
      {
         // Steps two at a time, pairing controller 0 with 1, 2 with 3 and so on. The array is
         // therefore expected to alternate main and backup ports, with the main port first in each
         // pair.
         for (var i = 0; i < portControllers.Length; i += 2)
         {
            var mainPort = portControllers[i];
            var mainFunction = mainPort.RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
            var backupPort = portControllers[i + 1];
            var backupFunction = backupPort.RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
            backupFunction.MainFunction = mainFunction;
         }
      }
   }
}
