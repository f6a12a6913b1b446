/*
 * Handles the Single device type as a shared MEF part. On detection it refreshes fitted states and
 * switches off every secondary MADI port. It then sets each primary port to Main redundancy,
 * activates it and traces its state. Configuration needs no step.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	[Export(typeof(IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MenuItemLayout : IHandlesBlacklightDeviceType
	{

		public BlacklightDeviceType HandledDeviceType {
			get {
				return BlacklightDeviceType.Single;
			}
		}

		public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
		}

		public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver) {
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
			var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
			// Secondaries are switched off first, as the None handler also does.
			foreach(var madiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts) {
				madiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}
			foreach(var madiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers) {
				// Called without the two flag arguments that the other handlers pass.
				madiPortDriver.ConfigureRedundancy(RedundancyScheme.Main);
				madiPortDriver.IsActive = true;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}
		}

	}

}
