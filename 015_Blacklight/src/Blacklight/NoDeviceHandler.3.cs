/*
 * Exported as one shared part for the no-device case, this handler changes nothing on
 * configuration and, on detection, shuts down the MADI ports behind the Blacklight port. Detection
 * first refreshes which MADI ports are fitted, then deactivates each secondary port. It then sets
 * each primary port to the primary redundancy scheme and deactivates it, tracing the resulting
 * redundancy after every change.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	/// <summary>
	/// Handles configurations for when no Blacklight device is met.
	/// </summary>
	[Export(typeof(IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed internal class NoDeviceHandler : IHandlesBlacklightDeviceType
	{
		#region Interface implementations

		public BlacklightDeviceType HandledDeviceType { get { return BlacklightDeviceType.NoDevice; } }
		/// <summary>
		/// Configuring for no device does nothing; only detection changes port state.
		/// </summary>
		public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
		{ }
		public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
				"Configuring \"{0}\" as no device", this);

			MadiOnBlacklightDriver madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

			// Fitted states are refreshed before any port below is touched.
			madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
			foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
			{
				secondaryMadiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
					"{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
			}
			foreach (PrimaryMadiPortDriver primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
			{
				// Redundancy is set before the port is deactivated, so the trace below reports the
				// value after both changes.
				primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Primary, false, false);
				primaryMadiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
					"{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
			}
		}

		#endregion
	}
}
