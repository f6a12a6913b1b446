/*
 * Handles the twin-set Blacklight device type as a shared MEF export. Configuring or detecting a
 * primary Blacklight port each writes an information trace and then runs the same port setup. That
 * setup refreshes the fitted states of the port's MADI ports. It then puts every MADI port into
 * soft-failover redundancy as primary with lock style disabled, activates it, and finally calls
 * MakeIoUnavailable on the MADI-on-Blacklight driver.
 */
namespace Blacklight
{
  using System.ComponentModel.Composition;
  using PRIRORA.BulkIO;
  using PRIRORA.IODevice;
  using PRIRORA.Blacklight;
  using PRIRORA.NetworkTypes.IODevice;

  [Export(typeof(IHandlesBlacklightDeviceType))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class AddinType : IHandlesBlacklightDeviceType
  {
    #region Properties
    public BlacklightDeviceType HandledDeviceType
    {
      get { return BlacklightDeviceType.TwinSet; }
    }

    public string MadiPortLabel
    {
      get { return string.Empty; }
    }
    #endregion

    #region Methods
    /// <inheritdoc/>
    public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Configuring \"{0}\" as twin device",
        this);

      // Configuration and detection lead to the same port setup, and only the trace text differs.
      ConfigurePorts(blacklightPortDriver);
    }

    /// <inheritdoc/>
    public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Detected \"{0}\" as twin device",
        this);

      ConfigurePorts(blacklightPortDriver);
    }

    /// <summary>
    /// Configures the port for a twin device.
    /// </summary>
    /// <param name="blacklightPortDriver">Blacklight port to configure.</param>
    private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      MadiOnBlacklightDriver madiOnBlacklightPort = blacklightPortDriver.MadiOnBlacklight;

      madiOnBlacklightPort.RefreshAllMadiPortIsFittedStates();

      // Unlike the single-set handler, this loop goes over MadiPorts as a whole instead of
      // handling secondary and primary ports separately.
      foreach (MadiPortDriver madiPort in madiOnBlacklightPort.MadiPorts)
      {
        madiPort.ConfigureRedundancy(RedundancyScheme.SoftFailover, isPrimary: true, disableLockStyle: true);
        madiPort.IsActive = true;

        blacklightPortDriver.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Verbose,
          0,
          "{0} redundancy is now {1}",
          madiPort,
          madiPort.Redundancy);
      }

      // This runs only after every port in the loop has been reconfigured and activated.
      madiOnBlacklightPort.MakeIoUnavailable();
    }
    #endregion
  }
}
