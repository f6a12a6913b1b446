using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
  /// <summary>
  /// Shared handler for the Main device type, exported so the bridge can find it; one instance
  /// serves every port, so it keeps no per-port state.
  /// </summary>
  [Export(typeof (IHandlesBlacklightDeviceType))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class AssemblyOptions : IHandlesBlacklightDeviceType
  {
    #region IHandlesBlacklightDeviceType Members

    public BlacklightDeviceType HandledDeviceType
    {
      get { return BlacklightDeviceType.Main; }
    }


    /// <summary>
    /// Configuration and detection end in the same port setup, differing only in the trace message.
    /// </summary>
    public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
      ConfigurePorts(blacklightPortDriver);
    }

    public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);
      ConfigurePorts(blacklightPortDriver);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Uses fitted states refreshed here; the port collections are walked after the refresh.
    /// </summary>
    private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

      // sync the fitted/installed states as we use those
      // values to know what ports to configure/expose
      madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

      // set the secondary ports to secondary immediately so that if we
      // decide not to poke them later on they at least do the right thing.
      foreach (var secondary in madiOnBlacklight.SecondaryMadiPorts)
      {
        // Secondaries are deactivated before the primaries are touched, so any left unconfigured
        // stay inactive.
        secondary.IsActive = false;
        blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondary,
          secondary.Redundancy);
      }

      // configure the primary ports as single ports
      foreach (var primary in madiOnBlacklight.PrimaryMadiPortDrivers)
      {
        // Primaries are set to single redundancy before being activated, so none runs active under
        // a stale scheme.
        primary.ConfigureRedundancy(RedundancyScheme.redundancy_single, false);
        primary.IsActive = true;
        blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primary,
          primary.Redundancy);
      }

      // expose the io to the system
      ((MadiPortRangeDriver) madiOnBlacklight).MakeIoAvailable();
    }

    #endregion
  }
}
