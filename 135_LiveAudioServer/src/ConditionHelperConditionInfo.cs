/*
 * Keeps the IsInLiveToBroadcastCompatibilityMode flag of each primary Blacklight port driver in
 * step with the inherited FreeRegistryAndDisconnectNetwork value. Once the port drivers are built,
 * it subscribes to each primary driver's DetectedDeviceTypeChanged event, which triggers
 * GenerateDriveAndDisconnectNetwork, and then applies the flag. Each call to
 * GenerateTreeNodeAndDisconnectNetwork applies the flag again after the base work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

using PRIRORA.ConsoleIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ConditionHelperConditionInfo : ContextTableConditionInfo, IServerBootstrapComponent
	{
		readonly BlacklightPortDriversManager portDriversManager;

		[ImportingConstructor]
		ConditionHelperConditionInfo(
			BlacklightPortDriversManager portDriversManager,
			GlobalMadiOnBlacklightController madiController,
			ConsoleSampleRateStatus sampleRateStatus)
			:
			base(madiController, sampleRateStatus)
		{
			this.portDriversManager = portDriversManager;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		void OnPortDriversBuilt(object sender, EventArgs e)
		{
			foreach (var portDriver in PrimaryPortDrivers)
				portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

			ApplyCompatibilityMode();
		}

		IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
		{
			get { return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
		}

		void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
		{
			GenerateDriveAndDisconnectNetwork();
		}

		public override void GenerateTreeNodeAndDisconnectNetwork()
		{
			base.GenerateTreeNodeAndDisconnectNetwork();
			// Applied after the base call so the flag reflects the state the base method has just
			// produced.
			ApplyCompatibilityMode();
		}

		void ApplyCompatibilityMode()
		{
			// The null check lets this run from the override before any driver collection exists;
			// otherwise OfType in PrimaryPortDrivers would throw on a null source.
			if (portDriversManager.AllBlacklightPortDrivers != null)
			{
				foreach (var portDriver in PrimaryPortDrivers)
					portDriver.IsInLiveToBroadcastCompatibilityMode = FreeRegistryAndDisconnectNetwork;
			}
		}
	}
}
