/*
 * Switch function whose value turns syncing of the system clock to NTP on or off in the shared
 * time manager. Unlike the date and time setters, it keeps its value in console storage.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.SystemTime;

namespace AudioServer
{
	// Function to enable or disable Network Sync.
	internal class FunctionService : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs defaultValue = new BoolValueEventArgs(false);
		private static readonly string[] legends = { "Enbl", "Network Sync" };

		public FunctionService(FunctionId functionId) : base(defaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(functionId, legends, this),
				new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			// Each applied value overwrites the manager's flag.
			SystemTimeManager.TheInstance.SyncSystemTimeToNtpEnabled = CurrentBoolValue.BoolValue;
		}
	}
}
