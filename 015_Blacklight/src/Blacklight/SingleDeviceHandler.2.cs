/*
 * Exported as one shared part for the single-device case, this handler runs the same
 * reconfiguration whether the port is configured or a device is detected; only the trace message
 * differs. The shared routine refreshes which MADI ports are fitted, deactivates every secondary
 * port, sets each primary port to the primary redundancy scheme and activates it. Only after all
 * ports are set does it make the I/O available.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
	/// <summary>
	/// Handles I/O modification for when a single device is met.
	/// </summary>
	[Export(typeof(IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed internal class SingleDeviceHandler : IHandlesBlacklightDeviceType
	{
		#region Interface implementations

		public BlacklightDeviceType HandledDeviceType { get { return BlacklightDeviceType.SingleDevice; } }
		public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
				"Configuring \"{0}\" as single device", this);

			ConfigureAsSingleDevice(blacklightPortDriver);
		}
		public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
				"Detected \"{0}\" as single device", this);

			ConfigureAsSingleDevice(blacklightPortDriver);
		}

		/// <summary>
		/// Secondary ports are switched off before primaries are switched on, and I/O is exposed
		/// only after both loops finish; unlike the no-device case, primaries end active.
		/// </summary>
		private void ConfigureAsSingleDevice(PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			MadiOnBlacklightDriver madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

			madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
			foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
			{
				secondaryMadiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
					"{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
			}
			foreach (PrimaryMadiPortDriver primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
			{
				primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Primary, false);
				primaryMadiPortDriver.IsActive = true;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
					"{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
			}
			madiOnBlacklight.MakeIoAvailable();
		}

		#endregion
	}
}
