/*
 * Handles the Backup device type for a Blacklight port. It is exported through MEF as a shared
 * IHandlesBlacklightDeviceType, and both configuration and detection run the same port setup after
 * tracing. That setup refreshes the fitted states, puts every MADI port into dual redundancy,
 * marks it active, then makes the IO available.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
  /// <summary>
  /// MEF creates one shared instance, and the class has no fields, so each call works only on the
  /// driver passed in.
  /// </summary>
  [Export(typeof (IHandlesBlacklightDeviceType))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class StoreType : IHandlesBlacklightDeviceType
  {
    #region IHandlesBlacklightDeviceType Members

    public BlacklightDeviceType HandledDeviceType
    {
      get { return BlacklightDeviceType.Backup; }
    }

    public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
      ConfigurePorts(blacklightPortDriver);
    }

    public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);
      ConfigurePorts(blacklightPortDriver);
    }

    #endregion

    #region Private Methods

    private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

      // sync the fitted/installed states as we use those
      // values to know what ports to configure/expose
      madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

      // always enable and configured for redundancy
      foreach (var sport in madiOnBlacklight.MadiPorts)
      {
        // Every port in MadiPorts gets dual redundancy with both flags set and is then made
        // active, so no port stays inactive.
        sport.ConfigureRedundancy(RedundancyScheme.redundancy_dual, true, true);
        sport.IsActive = true;
        blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", sport,
          sport.Redundancy);
      }

      // expose the io to the system
      ((MadiPortRangeDriver) madiOnBlacklight).MakeIoAvailable();
    }

    #endregion
  }
}
