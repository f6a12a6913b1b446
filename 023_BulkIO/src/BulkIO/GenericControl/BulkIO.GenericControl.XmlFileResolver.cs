/*
 * Builds redundancy-enabled-state functions for MADI ports and then links them in pairs.
 * DisconnectNetwork makes a main function for a port at an even IndexOnHost and a backup function
 * for a port at an odd one. ReplaceControl then gives each backup function a reference to its main
 * partner.
 */
namespace BulkIO.GenericControl
{
	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.BulkIO.GenericControl.Functions;
	using PRIRORA.NetworkTypes;

	internal static class XmlFileResolver
	{
		private static readonly DriveAttribute functionName = new DriveAttribute("PortRedundancyEnabledState");

		public static RedundancyEnabledStateFunction DisconnectNetwork(MadiPortDriver portDriver, int qualifier, int instanceId)
		{
			FunctionId functionId = new FunctionId(XmlFileResolver.functionName.DisconnectNetwork(portDriver), 
				portDriver.Regularity, qualifier, instanceId);
			// IndexOnHost 0 and 2 give main functions, and 1 and 3 give backup functions.
			if ((portDriver.IndexOnHost % 2) == 0)
			{
				return new MainRedundancyEnabledStateFunction(functionId, portDriver);
			}
			return new BackupRedundancyEnabledStateFunction(new FunctionId(XmlFileResolver.functionName.DisconnectNetwork(portDriver), 
				portDriver.Regularity, qualifier, instanceId), portDriver);
		}

		public static void ReplaceControl(MadiPortController[] portControllers)
		{
			// The array must have even length, with each main port directly followed by its
			// backup. For example, controller 0 pairs with 1 and controller 2 pairs with 3.
			for (int i = 0; i < portControllers.Length; i += 2)
			{
				MainRedundancyEnabledStateFunction mainRedundancyEnabledStateFunction = 
					portControllers[i].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
				var backupRedundancyEnabledStateFunction = 
					portControllers[i + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
				backupRedundancyEnabledStateFunction.MainFunction = mainRedundancyEnabledStateFunction;
			}
		}
	}
}
