/*
 * Handles the single-set Blacklight device type as a shared MEF export. Configuration and
 * detection each write an information trace and then run the same setup. The setup refreshes the
 * MADI fitted states and deactivates every secondary MADI port. It gives every primary MADI port
 * no redundancy scheme as non-primary and activates it, then calls MakeIoUnavailable. After this
 * setup only the primary ports are left active, with no failover scheme between them.
 */
namespace Blacklight
{
  using System.ComponentModel.Composition;
  using PRIRORA.BulkIO;
  using PRIRORA.Blacklight;
  using PRIRORA.IODevice;
  using PRIRORA.NetworkTypes.IODevice;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IHandlesBlacklightDeviceType))]
  internal sealed class WindowSet : IHandlesBlacklightDeviceType
  {
    #region Properties
    public BlacklightDeviceType HandledDeviceType
    {
      get { return BlacklightDeviceType.SingleSet; }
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
        "Configuring \"{0}\" as single device",
        this);

      ConfigurePorts(blacklightPortDriver);
    }

    /// <inheritdoc/>
    public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Detected \"{0}\" as single device",
        this);

      ConfigurePorts(blacklightPortDriver);
    }

    /// <summary>
    /// Configures the port for a single device.
    /// </summary>
    /// <param name="blacklightPortDriver">Blacklight port to configure.</param>
    private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      MadiOnBlacklightDriver madiOnBlacklightPort = blacklightPortDriver.MadiOnBlacklight;

      madiOnBlacklightPort.RefreshAllMadiPortIsFittedStates();

      foreach (SecondaryMadiPortDriver secondaryMadiPort in madiOnBlacklightPort.SecondaryMadiPorts)
      {
        secondaryMadiPort.IsActive = false;

        blacklightPortDriver.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Verbose,
          0,
          "{0} secondary redundancy is now {1}",
          secondaryMadiPort,
          secondaryMadiPort.Redundancy);
      }

      foreach (PrimaryMadiPortDriver primaryMadiPort in madiOnBlacklightPort.PrimaryMadiPortDrivers)
      {
        // disableLockStyle is not passed here, unlike in the twin-set and no-device handlers, so
        // the method's declared default applies.
        primaryMadiPort.ConfigureRedundancy(RedundancyScheme.None, isPrimary: false);
        // Primary ports stay active without redundancy here, whereas the no-device handler
        // switches them off.
        primaryMadiPort.IsActive = true;

        blacklightPortDriver.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Verbose,
          0,
          "{0} primary redundancy is now {1}",
          primaryMadiPort,
          primaryMadiPort.Redundancy);
      }

      // This is called only after both loops have finished.
      madiOnBlacklightPort.MakeIoUnavailable();
    }
    #endregion
  }
}
