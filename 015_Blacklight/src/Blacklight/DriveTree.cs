/*
 * Handles the None device type as a shared MEF part. On detection it refreshes fitted states, then
 * switches off every secondary MADI port. It then resets each primary port to Main redundancy with
 * both flags false and switches it off, so no MADI port on the Blacklight port stays active.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	[Export(typeof(IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DriveTree : IHandlesBlacklightDeviceType
	{

		public BlacklightDeviceType HandledDeviceType {
			get {
				return BlacklightDeviceType.None;
			}
		}

		public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
		}

		/// <summary>
		/// Secondaries are handled before primaries; their trace shows the redundancy left as it
		/// was, since only IsActive changes for them.
		/// </summary>
		public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
			var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
			foreach(var madiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts) {
				madiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}
			foreach(var madiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers) {
				madiPortDriver.ConfigureRedundancy(RedundancyScheme.Main, false, false);
				madiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}
		}

	}

}
