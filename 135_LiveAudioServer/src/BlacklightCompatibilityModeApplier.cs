/*
 * Keeps the live-to-broadcast compatibility flag of each primary Blacklight port driver set from
 * the base class's DisposeTreeNodeAndJoinDirectory. Once the port drivers are built, it subscribes
 * to each primary driver's device-type change and applies the flag. A device-type change calls
 * CloseViewAndJoinDirectory. The flag is applied again each time ExitTeltanexAndJoinDirectory
 * runs, after the base version has finished.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal class BlacklightCompatibilityModeApplier : ContextHelperMemoryResolver, IServerBootstrapComponent
	{
		private readonly BlacklightPortDriversManager portDriversManager;

		[ImportingConstructor]
		private BlacklightCompatibilityModeApplier(BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController madiController, ConsoleSampleRateStatus sampleRateStatus)
			: base(madiController, sampleRateStatus)
		{
			this.portDriversManager = portDriversManager;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		private void OnPortDriversBuilt(object sender, System.EventArgs e)
		{
			foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers)
			{
				portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
			}
			ApplyCompatibilityMode();
		}

		/// <summary>
		/// This is re-evaluated on every use, so it reflects the manager's current driver
		/// collection and skips any driver that is not primary.
		/// </summary>
		private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers => portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();

		private void OnDetectedDeviceTypeChanged(object sender, System.EventArgs e)
		{
			CloseViewAndJoinDirectory();
		}

		public override void ExitTeltanexAndJoinDirectory()
		{
			base.ExitTeltanexAndJoinDirectory();
			ApplyCompatibilityMode();
		}

		private void ApplyCompatibilityMode()
		{
			// This guard is needed because OfType would throw on a null collection if the drivers
			// have not been built yet.
			if (portDriversManager.AllBlacklightPortDrivers != null)
			{
				foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers)
				{
					portDriver.IsInLiveToBroadcastCompatibilityMode = DisposeTreeNodeAndJoinDirectory;
				}
			}
		}
	}
}
