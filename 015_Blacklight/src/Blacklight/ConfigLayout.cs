/*
 * Handles the Twin device type and is exported as one shared MEF instance, so QueueOptions can
 * find it by type. Configuration needs no step here. On detection it refreshes which MADI ports
 * are fitted, then puts every port into DSP-core automatic redundancy and activates it, tracing
 * each result.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IHandlesBlacklightDeviceType))]
	internal sealed class ConfigLayout : IHandlesBlacklightDeviceType
	{

		public BlacklightDeviceType HandledDeviceType {
			get {
				return BlacklightDeviceType.Twin;
			}
		}

		/// <summary>
		/// Does nothing; all twin setup happens on detection.
		/// </summary>
		public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
		}

		public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
			var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
			foreach(var madiPortDriver in madiOnBlacklightDriver.MadiPorts) {
				madiPortDriver.ConfigureRedundancy(RedundancyScheme.DspCoreAuto, true, true);
				madiPortDriver.IsActive = true;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}
		}

	}

}
