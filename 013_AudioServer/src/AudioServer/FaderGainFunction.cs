/*
 * Defines the VCA fader gain as a real-valued function with knob input, offset snapshot storage
 * and VCA master/slave grouping, and forwards each hardware update to its DirectoryInvoker, which
 * rewrites the DSP gain and the low-gain flag. All instances share one group lockout set to the
 * -50 dB threshold by the static constructor.
 */
using PRIRORA.NetworkTypes;
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;

using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
  /// <summary>
  /// A Real VCA fader gain.
  /// </summary>
  class FaderGainFunction : RealGenericFunction
  {
    /// <summary>
    /// Group lockout and low gain threshold, -50dB.
    /// </summary>
    public const double firstFilter = -50d;

    private readonly DirectoryInvoker fader;

    private static readonly string[] legends = new string[]
                                               {"Fade", "Fader", "Fader Gain"};

    /// <summary>
    /// One lockout shared by every gain function's grouping, so any change to it affects all faders
    /// together.
    /// </summary>
    private static readonly MasterLevelGroupLockout groupLockout = new MasterLevelGroupLockout();

    static FaderGainFunction()
    {
      groupLockout.SetMasterLockoutLevel(firstFilter);

      // With the option, the lockout is passed to the centre section; without it, the lockout is
      // simply made active.
      if (Options.Options.HasGroupLockoutOption)
      {
        TempestCentreSection.EarlyAccess.DeployCommand.ExtractNetwork(groupLockout);
      }
      else
      {
        groupLockout.SetMasterLockoutActive(true);
      }
    }

    public FaderGainFunction(string name,
                AssignerRegularity regularity, int regular, int index, RealValueEventArgs defaultValue,
                DirectoryInvoker owner, bool enableGroupModes)
                :base(defaultValue,
                      -10000d,
                      10d,
                      -85d,
                      double.NaN,
                      false)
    {
      // isSlave is true only on broadcast-family systems; elsewhere it stays false even for a
      // slave regularity.
      bool isSlave = Options.Options.IsBroadcastFamily &&
                     AssignerRegularityHelper.IsSlaveRegularity(regularity);

      RealVcaMasterSlaveGenericGrouping grouping;
                             
      SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                   DisplayAs.DisplayAsGain, legends, this),
                   new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                   grouping =
                   new RealVcaMasterSlaveGenericGrouping(this,
                                                         isSlave,
                                                         groupLockout));

      // Registering the grouping for servo mode or auto-null needs both the option and
      // enableGroupModes from the fader.
      if (Options.Options.HasFaderGroupingServoModeOption
          && enableGroupModes)
      {
        TempestCentreSection.EarlyAccess.BatchBuildEmulator.SortIcon(grouping);
      }

      if (Options.Options.HasVcaGroupAutoNullOption
          && enableGroupModes)
      {
        TempestCentreSection.EarlyAccess.ReplacePage.ReduceTemplate(grouping);
      }

      fader = owner;
    }

    /// <summary>
    /// Update the hardware (in this case just touch the control
    /// surface object that does the updating).
    /// </summary>
    protected override void UpdateHardware()
    {
      DirectoryInvoker.nameToken.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "FaderGainFunction: Update Hardware called with value {0}", CurrentRealValue);
      
      // ChangeAssistant pushes the new gain to the DSP and refreshes the low-gain flag.
      fader.ChangeAssistant();
    }

  }
}
