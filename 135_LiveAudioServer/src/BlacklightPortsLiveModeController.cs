/*
 * Shared MEF bootstrap component that copies the base class's CloneView value into
 * IsInLiveToBroadcastCompatibilityMode on every primary Blacklight port driver. Once the port
 * drivers are built, it hooks each primary driver's DetectedDeviceTypeChanged event and applies
 * the mode. It applies the mode again after each ExtractStore, so a stored value change reaches
 * the drivers while the server runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Server component in charge of requesting a live mode from the specified Blacklight Port Drivers in addition
	/// to monitor for user request changing the live mode while the server is running.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class BlacklightPortsLiveModeController : CommandSerializerDriveConverter, IServerBootstrapComponent
	{
		readonly BlacklightPortDriversManager portDriversManager;

		[ImportingConstructor]
		// ReSharper disable once MemberCanBePrivate.Local
		private BlacklightPortsLiveModeController(BlacklightPortDriversManager portDriversManager, 
			GlobalMadiOnBlacklightController madiOnBlacklightController)
			: base(madiOnBlacklightController)
		{
			TraceConstruction();
			this.portDriversManager = portDriversManager;
			// OnPortDriversBuilt does the event hookup and the first apply of the live mode.
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		public void TraceConstruction()
		{
			((IServerBootstrapComponent) this).TraceConstructionExtension();
		}

		private void OnPortDriversBuilt(object sender, EventArgs e)
		{
			foreach (PrimaryBlacklightPortDriver port in PrimaryPortDrivers)
			{
				PriroraAssert.Assert(port != null, "primaryBlacklightPort != null");
				port.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
			}
			ApplyLiveMode();
		}

		/// <summary>
		/// Filters the manager's drivers to primary ones; it is evaluated anew on each access, so
		/// it follows the manager's current list.
		/// </summary>
		private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
		{
			get 
			{ 
				return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();	
			}
		}

		private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
		{
			// A change of detected device type calls the base class's UnregisterOptions.
			UnregisterOptions();
		}

		public override void ExtractStore()
		{
			// The base call runs first so CloneView holds the extracted value before it is pushed
			// to the drivers.
			base.ExtractStore();
			ApplyLiveMode();
		}

		private void ApplyLiveMode()
		{
			// ExtractStore can run before the drivers exist; the null check then skips applying,
			// and OnPortDriversBuilt applies later.
			if (portDriversManager.AllBlacklightPortDrivers != null)
			{
				foreach (PrimaryBlacklightPortDriver port in PrimaryPortDrivers)
					port.IsInLiveToBroadcastCompatibilityMode = CloneView;
			}
		}
	}
}
