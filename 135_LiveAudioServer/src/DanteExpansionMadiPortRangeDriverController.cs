using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeContracts;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

// ReSharper disable once BaseListTypeInacessible
namespace LiveAudioServer
{
  /// <summary>
  /// A manager for the Live Dante Expansion card's MADI port connection settings as an IO device
  /// </summary>
  [Export(typeof(GlobalController))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteExpansionMadiPortRangeDriverController : BulkIOFamilyController
  {
    /// <summary>
    /// The Dante expansion MADI driver
    /// </summary>
    private readonly DanteExpansionMadiDriver parent;

    /// <summary>
    /// The Dante expansion sample-rate manager
    /// </summary>
    private readonly DanteExpansionSampleRateManager sampleRateStatusProvider;

    /// <summary>
    /// The console common resources provider
    /// </summary>
    private readonly IProvidesInteropMode consoleCommonResourceProvider;

    /// <summary>
    /// A manager for features related to MADI resources on the Live Dante expansion
    /// </summary>
    private readonly DanteExpansionMadiResourcesManager danteExpansionMadiResourcesManager;

    /// <summary>
    /// A manager for features related to the Live Dante Expansion card
    /// </summary>
    private readonly DanteExpansionCardManager danteExpansionCardManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="DanteExpansionMadiPortRangeDriverController"/> class
    /// </summary>
    /// <param name="parent">
    /// The Dante expansion MADI driver
    /// </param>
    /// <param name="consoleCommonResourceProvider">
    /// The console common resources provider
    /// </param>
    /// <param name="sampleRateStatusProvider">
    /// The Dante expansion sample-rate manager
    /// </param>
    /// <param name="danteExpansionMadiResourcesManager">
    /// A manager for features related to MADI resources on the Live Dante expansion
    /// </param>
    /// <param name="danteExpansionCardManager">
    /// A manager for features related to the Live Dante Expansion card
    /// </param>
    [ImportingConstructor]
    private DanteExpansionMadiPortRangeDriverController(
      DanteExpansionMadiDriver parent,
      IProvidesInteropMode consoleCommonResourceProvider,
      DanteExpansionSampleRateManager sampleRateStatusProvider,
      DanteExpansionMadiResourcesManager danteExpansionMadiResourcesManager,
      DanteExpansionCardManager danteExpansionCardManager)
      : base(
        parent.MadiResourcesProvider.MadiIoRange,
        DanteSampleRatePushHandler)
    {
      // The base class receives the MADI range of the parent and the Dante sample-rate status.
      this.parent = parent;
      this.consoleCommonResourceProvider = consoleCommonResourceProvider;
      this.sampleRateStatusProvider = sampleRateStatusProvider;
      this.danteExpansionMadiResourcesManager = danteExpansionMadiResourcesManager;
      this.danteExpansionCardManager = danteExpansionCardManager;
      // These subscriptions precede FinishInit, so fitted and active changes are handled from
      // construction onward.
      this.parent.IsActiveChanged += this.OnDanteCardIsActiveChanged;
      this.parent.IsFittedChanged += this.OnDanteCardIsFittedChanged;
    }

    /// <summary>
    /// Gets the Dante sample rate push handler
    /// </summary>
    private static SampleRateStatus DanteSampleRatePushHandler => AudioEngine.Instance.DanteSampleRatePushHandler;

    #region Overrides of GlobalController

    /// <summary>
    /// Finishes the initialization of the object
    /// </summary>
    /// <remarks>
    /// This method is <b>intended</b> to be called only by this object
    /// </remarks>
    protected override void FinishInit()
    {
      // Order matters: fitted status, then active status, then the connector status that reads
      // active state, then SRC, then the channel limit.
      base.FinishInit();
      AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += this.OnDanteIsFittedChanged;
      // Done after the base initialization so the resources manager sees a fully set-up
      // controller.
      this.danteExpansionMadiResourcesManager.Initialize();
      this.consoleCommonResourceProvider.InteropModeChanged += this.OnInteropModeChanged;
      this.UpdateDanteFittedStatus();
      this.UpdateHardwareActiveStatus();
      this.ModifyMaximumCardConnectorStatus();
      this.sampleRateStatusProvider.UpdateSrcStatus();
      this.danteExpansionCardManager.LimitToSuitableChannelCount();
    }

    #endregion
    #region Instance Properties

    /// <summary>
    /// Gets an indication as to whether or not Dante is fitted in the software
    /// </summary>
    private bool DanteIsFittedInTheSoftware
    {
      get
      {
        // Off a console Dante always counts as fitted; on a console, or when pretending to be one,
        // the push handler decides.
        return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole
                 || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
      }
    }

    /// <summary>
    /// Gets an indication as to whether or not the hardware should be active
    /// </summary>
    private bool HardwareShouldBeActive
    {
      get
      {
        // Interop mode keeps the hardware active even when the card is not fitted.
        return this.MadiPortRangeDriver.IsFitted || this.consoleCommonResourceProvider.InInteropMode;
      }
    }

    #endregion

    #region Overrides of BulkIOFamilyController

    /// <summary>
    /// Gets an indication of the regularity with which the parent updates its hardware
    /// </summary>
    /// <returns>
    /// An indication of the regularity with which the parent updates its hardware
    /// </returns>
    protected override AssignerRegularity Regularity => AssignerRegularity.UpdateHardwareWhenInMemoryChange;

    /// <summary>
    /// Gets the number of MADI ports per range
    /// </summary>
    /// <value>
    /// The number of MADI ports per range
    /// </value>
    public override int NumMadiPortsPerRange => 1;

    /// <summary>
    /// Gets the MADI port range controllers
    /// </summary>
    /// <param name="madiPortRangeDrivers">
    /// The MADI port range drivers for which to get the controllers
    /// </param>
    /// <returns>
    /// The MADI port range controllers corresponding to the given drivers
    /// </returns>
    protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
    {
      MadiPortRangeDriver[] drivers = madiPortRangeDrivers;
      // Each controller is created with null as its second argument.
      return drivers.Select(
        (MadiPortRangeDriver madiPortRangeDriver) =>
        new MadiPortRangeController(madiPortRangeDriver, null)).ToArray();
    }

    /// <summary>
    /// Gets the MADI port range drivers
    /// </summary>
    /// <returns>
    /// The MADI port range drivers
    /// </returns>
    protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
    {
      // Always exactly one range driver, which matches NumMadiPortsPerRange being 1.
      return new MadiPortRangeDriver[1] { this.MadiPortRangeDriver };
    }

    #endregion
    #region Instance Properties

    /// <summary>
    /// Gets the Dante expansion MADI port range driver
    /// </summary>
    private MadiPortRangeDriver MadiPortRangeDriver => this.parent;

    /// <summary>
    /// Gets the SolraLor status based on the driver's device status
    /// </summary>
    private PRIRORA.SolraLor.NetworkStatus NetworkStatusBasedOnDeviceStatus
    {
      get
      {
        // On a console, the driver must also be fitted
        bool isHardwareActive = this.MadiPortRangeDriver.IsActive;
        // Off a console an active driver alone is reported Good.
        bool containerOnAConsole = ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
        if (containerOnAConsole)
        {
          isHardwareActive &= this.MadiPortRangeDriver.IsFitted;
        }

        return isHardwareActive ? PRIRORA.SolraLor.NetworkStatus.Good : PRIRORA.SolraLor.NetworkStatus.Bad;
      }
    }

    #endregion
    #region Instance Methods and Event Handlers

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Called when the driver's is-active status changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnDanteCardIsActiveChanged(object sender, EventArgs e)
    {
      this.ModifyMaximumCardConnectorStatus();
    }

    /// <summary>
    /// Called when the driver's is-fitted status changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnDanteCardIsFittedChanged(object sender, EventArgs e)
    {
      // Active status is refreshed first because the connector status reads it.
      this.UpdateHardwareActiveStatus();
      this.ModifyMaximumCardConnectorStatus();
    }

    /// <summary>
    /// Called when the hardware's is-fitted status within the software changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnDanteIsFittedChanged(object sender, EventArgs e)
    {
      this.UpdateDanteFittedStatus();
      // The channel limit is re-evaluated here as well as when the sample rate or converter state
      // changes.
      this.danteExpansionCardManager.LimitToSuitableChannelCount();
    }

    /// <summary>
    /// Called when interop mode changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnInteropModeChanged(object sender, EventArgs e)
    {
      this.UpdateHardwareActiveStatus();
    }

#pragma warning restore IDE1006 // Naming Styles
    #endregion

    #region Utils

    /// <summary>
    /// Updates the subhost connection status based on whether Dante is fitted within the software
    /// </summary>
    private void UpdateDanteFittedStatus()
    {
      // Subhost connection 0 reflects software-level fitting, separate from the card's own active
      // state.
      this.SetConnectionStatus(0, this.DanteIsFittedInTheSoftware);
    }

    /// <summary>
    /// Updates the driver's is-active status based on whether it is fitted or in Interop mode
    /// </summary>
    private void UpdateHardwareActiveStatus()
    {
      this.parent.IsActive = this.HardwareShouldBeActive;
    }

    /// <summary>
    /// Modifies the status of the maximum card connector
    /// </summary>
    private void ModifyMaximumCardConnectorStatus()
    {
      var netHost = this.SubHost;
      // IsConnected follows active state only, while NetStatus also requires fitting on a console.
      netHost.IsConnected = this.parent.IsActive;
      netHost.NetStatus = this.NetworkStatusBasedOnDeviceStatus;
    }

    #endregion
  }
}
