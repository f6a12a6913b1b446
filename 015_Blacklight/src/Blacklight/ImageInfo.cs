/*
 * Handles the Blacklight device type None as a shared MEF export. Configuration does nothing.
 * Detection traces the port and refreshes the MADI fitted states. It then deactivates every
 * secondary MADI port, and gives every primary MADI port no redundancy scheme before deactivating
 * it. Each port's resulting redundancy is traced.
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
  internal sealed class ImageInfo : IHandlesBlacklightDeviceType
  {
    public BlacklightDeviceType HandledDeviceType
    {
      get { return BlacklightDeviceType.None; }
    }

    public string MadiPortLabel
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Left empty, so configuring a port as no device changes nothing, and only detection resets
    /// the ports.
    /// </summary>
    public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
    }

    public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
    {
      blacklightPortDriver.Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Configuring \"{0}\" as no device",
        this);

      MadiOnBlacklightDriver madiOnBlacklightPort = blacklightPortDriver.MadiOnBlacklight;

      madiOnBlacklightPort.RefreshAllMadiPortIsFittedStates();

      // Secondary ports are switched off before the primary ports are reset.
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
        // The positional arguments are isPrimary false and disableLockStyle false, the names the
        // twin-set handler uses for these parameters.
        primaryMadiPort.ConfigureRedundancy(RedundancyScheme.None, false, false);
        primaryMadiPort.IsActive = false;

        blacklightPortDriver.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Verbose,
          0,
          "{0} primary redundancy is now {1}",
          primaryMadiPort,
          primaryMadiPort.Redundancy);
      }
    }
  }
}
