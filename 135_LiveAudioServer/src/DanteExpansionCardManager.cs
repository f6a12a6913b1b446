using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

// ReSharper disable once BaseListTypeInacessible
namespace LiveAudioServer
{
  /// <summary>
  /// A manager for features related to the Live Dante Expansion
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteExpansionCardManager
  {
    /// <summary>
    /// The Dante expansion MADI driver
    /// </summary>
    private readonly DanteExpansionMadiDriver driver;

    /// <summary>
    /// The console sample-rate status
    /// </summary>
    private readonly ConsoleSampleRateStatus sampleRateStatus;

    /// <summary>
    /// Initializes a new instance of the <see cref="DanteExpansionCardManager"/> class
    /// </summary>
    /// <param name="driver">
    /// The Dante expansion MADI driver
    /// </param>
    /// <param name="sampleRateStatus">
    /// The console sample-rate status
    /// </param>
    [ImportingConstructor]
    private DanteExpansionCardManager(DanteExpansionMadiDriver driver, ConsoleSampleRateStatus sampleRateStatus)
    {
      this.driver = driver;
      this.sampleRateStatus = sampleRateStatus;
      // Channel limits depend on both sample rates and on applied converter state, so each of
      // these changes re-runs the limit.
      DanteSampleRatePushHandler.SampleRateChanged += this.OnDanteSampleRateChanged;
      DanteBrooklynSrcController.LastInStateAppliedToHardwareChanged += this.OnLastInStateAppliedToHardwareChanged;
      this.sampleRateStatus.SampleRateChanged += this.OnConsoleSampleRateChanged;
    }

    /// <summary>
    /// An indication as to whether this object was instantiated on a server
    /// </summary>
    private static bool OnAServer => !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;

    /// <summary>
    /// Gets the Dante sample rate push handler
    /// </summary>
    private static SampleRateStatus DanteSampleRatePushHandler => AudioEngine.Instance.DanteSampleRatePushHandler;

    /// <summary>
    /// Gets the Dante sample-rate converter controller
    /// </summary>
    private static IControlsSrc DanteBrooklynSrcController => AudioEngine.Instance.DanteBrooklynSrcController;

    /// <summary>
    /// Gets the maximum number of channels that may be enabled on each MADI connector
    /// </summary>
    public ushort? MaximumMadiConnectorChannels
    {
      get
      {
        // No limit applies on a server unless a console is being pretended.
        if (OnAServer)
        {
          return null;
        }

        // Either rate being unknown gives null, which makes LimitToSuitableChannelCount do
        // nothing.
        var danteSampleRate = DanteSampleRatePushHandler.SampleRate;
        if (!danteSampleRate.HasValue)
        {
          return null;
        }

        var iclnsSampleRate = this.sampleRateStatus.SampleRate;
        if (!iclnsSampleRate.HasValue)
        {
          return null;
        }

        // The lower of the two per-connection counts wins, so neither sample-rate domain is
        // over-subscribed.
        return (ushort)Math.Min(
          iclnsSampleRate.Value.MadiConnectionChannelCount(),
          danteSampleRate.Value.MadiConnectionChannelCount());
      }
    }

    #region Instance Methods and Event Handlers

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Called when the sample rate status is actually applied
    /// </summary>
    /// <param name="sender">
    /// The source converter controller
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
    {
      this.LimitToSuitableChannelCount();
    }

    /// <summary>
    /// Called when the Dante sample rate has changed
    /// </summary>
    /// <param name="sender">
    /// The sample rate status
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
    {
      this.LimitToSuitableChannelCount();
    }

    /// <summary>
    /// Called when the console sample rate has changed
    /// </summary>
    /// <param name="sender">
    /// The sample rate status
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
    {
      this.LimitToSuitableChannelCount();
    }

#pragma warning restore IDE1006 // Naming Styles
    #endregion

    #region Utils

    /// <summary>
    /// Traces each primary MADI port driver when a maximum number of channels is known
    /// </summary>
    public void LimitToSuitableChannelCount()
    {
      // Does nothing while no maximum is known, that is on a server or when a sample rate is
      // unknown.
      var maximumNumberOfChannels = this.MaximumMadiConnectorChannels;
      if (!maximumNumberOfChannels.HasValue)
      {
        return;
      }

      // This loop only traces each primary port driver; the maximum it computed is not applied to
      // any of them.
      foreach (var primaryMadiPortDriver in this.driver.PrimaryMadiPortDrivers)
      {
        this.driver.Trace.TraceEvent(
          TraceEventType.Information,
          0,
          "Imposing restricted channel count on {0}.",
          primaryMadiPortDriver);
      }
    }

    #endregion
  }
}
