using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UtilsLib;
using BulkGenericControl = PRIRORA.BulkIO.GenericControl;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Console global controller for the FX Loop.
  /// </summary>
  [Export(typeof(BulkGenericControl.GlobalController))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public sealed class GlobalFxLoopController : BulkIOFamilyController
  {
    /// <summary>
    /// The assignable item's title.
    /// </summary>
    private const string c_deviceControllerTitle = "FX Loop";

    /// <summary>
    /// The assignable item's short name.
    /// </summary>
    private const string c_deviceControllerShortName = "FX";

    /// <summary>
    /// SubHost that this DeviceManager is part of.
    /// </summary>
    private const SubHostID c_deviceManagerSubHostId = SubHostID.EffectsLoop;

    /// <summary>
    /// The madi port indices for a set of madi connectors that comprise a Madi Port Range.
    /// </summary>
    /// <remarks>Note, the order of these values must match a similar collection in the <see cref="AudioEngine"/>.</remarks>
    private static readonly int[] s_madiConnectorIndices = AudioEngineLib.AudioEngine.FxLoopMadiConnectorIndices.ToArray();

    /// <summary>
    /// The lock status indices for a set of madi connectors that comprise a Madi Port Range.
    /// </summary>
    /// <remarks>Note, the order of these values must match a similar collection in the <see cref="AudioEngine"/>.</remarks>
    private static readonly int[] s_lockStatusIndices = AudioEngineLib.AudioEngine.FxLoopLockStatusIndices.ToArray();

    /// <summary>
    ///  The redundancy status indices for a set of madi connectors that comprise a Madi Port Range.
    /// </summary>
    /// <remarks>Note, the order of these values must match a similar collection in the <see cref="AudioEngine"/>.</remarks>
    private static readonly int[] s_redundancyStatusIndices = AudioEngineLib.AudioEngine.FxLoopRedundancyStatusIndices.ToArray();

    /// <summary>
    /// Whether this is the root controller.
    /// </summary>
    private const bool c_isRootController = true;

    /// <summary>
    /// The device's title.
    /// </summary>
    /// <remarks>
    /// Can be replaced at run time by the title of the sub host's labeller.
    /// </remarks>
    private readonly string m_deviceControllerTitle = c_deviceControllerTitle;

    /// <summary>
    /// The console global controller's short name.
    /// </summary>
    /// <remarks>
    /// Can be replaced at run time by the short name of the sub host's labeller.
    /// </remarks>
    private readonly string m_deviceControllerShortName = c_deviceControllerShortName;

    /// <summary>
    /// Ctor.
    /// </summary>
    public GlobalFxLoopController()
      : base(
        new MadiIoRange(s_madiConnectorIndices, s_lockStatusIndices, s_redundancyStatusIndices,
                        ConsoleSampleRateStatus.Instance, BulkIO.TdmScheme.Block), SubHostLookup.Instance)
    {
      {
        // If no labeller is registered for the effects-loop sub host, the title and short name
        // stay "FX Loop" and "FX".
        var subHostLabeller =
          Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(c_deviceManagerSubHostId);
        if (subHostLabeller != null)
        {
          m_deviceControllerTitle = subHostLabeller.Title;
          m_deviceControllerShortName = subHostLabeller.ShortName;
        }
      }

      // Only consoles with an optional FX loop watch the fitted switch; on other consoles
      // FinishInit marks the connection as always present.
      if (Options.Options.HasOptionalFxLoop)
      {
        // The control is bound to the local "LocalIoFitted" network function, so a card fitted or
        // removed reaches OnFxLoopCardFittedChanged through DisplayChanged.
        var eventAssignerControl =
          new EventAssignerControl(new ControlId(
                                     "FxLoopCardFittedFunction", AssignerRegularity.PerConsole, 0, 0));
        eventAssignerControl.DisplayChanged += OnFxLoopCardFittedChanged;
        Assigner.TheAssigner.AssignById(
          eventAssignerControl,
          new NetworkFunctionId(
            "LocalIoFitted", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
      }
    }

    #region Overridden heirarchy methods

    /// <summary>
    /// Fixed at PerEffectsLoop whatever the console's regularity, and passed to every range driver this
    /// controller creates.
    /// </summary>
    protected override AssignerRegularity Regularity
    {
      get { return AssignerRegularity.PerEffectsLoop; }
    }

    #endregion

    /// <summary>
    /// The method connected to a back plate switch.
    /// </summary>
    /// <param name="sender">An object representing the device's state changed by the back plate switch.</param>
    /// <param name="e">A <see cref="BoolValueEventArgs"/> wrapped bool representing the current state
    /// of the back plate switch, which means a fx loop card may or may not be fitted.</param>
    private void OnFxLoopCardFittedChanged(object sender, ValueEventArgs e)
    {
      // Only a bool payload is acted on; any other argument type is reported as a failure and
      // leaves both the connection status and the domain unchanged.
      var boolValue = e as BoolValueEventArgs;
      if (boolValue != null)
      {
        // The status is set on range index 0 only; the sub host domain's connected flag is then
        // kept in step with it.
        SetConnectionStatus(0, boolValue.BoolValue);
        var domain = GetSubHostDomain();
        if (domain != null)
        {
          domain.IsConnected = boolValue.BoolValue;
        }
        else
        {
          PriroraAssert.Fail(string.Format("Could not get the SubHost Domain for {0}", SubHostID.EffectsLoop));
        }
      }
      else
      {
        PriroraAssert.Fail(String.Format("Invalid args received: {0}", e));
      }
    }

    /// <summary>
    /// Returns the <see cref="Domain"/> containing the description for the SubHost of this controller.
    /// </summary>
    /// <returns>The Domain, or null if the SubHost does not have a Domain.</returns>
    private Domain GetSubHostDomain()
    {
      var localHost   = ((Domain)Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost);
      // The effects-loop sub host domain sits under the local host's id, with the sub host id as
      // the second part of the address.
      var subHostAddress = new Address(localHost.Address.HostID, (ushort) SubHostID.EffectsLoop);
      return NetManager.Instance.Domains.GetDomain(subHostAddress);
    }

    /// <summary>
    /// Called to complete initialization.
    /// </summary>
    /// <remarks>
    /// Inheriting classes implement this method to add any further initialization specific to
    /// the derived class.
    /// </remarks>
    protected override void FinishInit()
    {
      base.FinishInit();
      // Without the optional FX loop there is no fitted switch, so range 0 is treated as connected
      // once initialisation has finished.
      if (!Options.Options.HasOptionalFxLoop)
      {
        SetConnectionStatus(0, true);
      }
    }

    /// <summary>
    /// The number of madi ports per madi port range.
    /// </summary>
    public override int NumMadiPortsPerRange
    {
      get
      {
        // One port per configured connector index; the length is set by the AudioEngine
        // collection.
        return s_madiConnectorIndices.Length;
      }
    }

    /// <summary>
    /// Returns the source of external port drivers.
    /// </summary>
    protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
    {
      // Creates one driver per range index, and each driver uses the labeller-derived title and
      // short name.
      return RangeIndices.Select(CreateMadiPortRangeDriver).ToArray<MadiPortRangeDriver>();
    }

    /// <summary>
    /// Returns the external port controllers for the given madi port range drivers.
    /// </summary>
    protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
    {
      return madiPortRangeDrivers.Select(r => new MadiPortRangeController(r, null)).ToArray();
    }

    /// <summary>
    /// Creates a device that supports a fx loop.
    /// </summary>
    private FxLoopMadiPortRangeDriver CreateMadiPortRangeDriver(int rangeIndex)
    {
      FxLoopMadiPortRangeDriver device = new FxLoopMadiPortRangeDriver(
        m_deviceControllerTitle, rangeIndex, GetMadiConnectors(rangeIndex), Regularity, m_deviceControllerShortName) { IsActive = true };
      return device;
    }
  }
}
