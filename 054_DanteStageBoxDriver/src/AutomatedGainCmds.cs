using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteStageBox.Driver
{
  /// <summary>
  /// Console command AUTOGAIN, which starts or stops one gain sweep programme across stage boxes.
  /// </summary>
  [Export(typeof(ICommand))]
  internal sealed class AutomatedGainCmds
    : ICommand
  {
    // Command names and usage text
    private const string CommandName = "AUTOGAIN";
    private const string CommandHelp = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
    private const string DeviceNamesArgName = "Devices";
    private const string StopArgName = "Stop";
    private const string SweepDurationArgName = "Sweep duration ms";
    private const string StepArgName = "TX period";
    private const string LowGainArgName = "Low gain";
    private const string HighGainArgName = "High gain";

    [Import]
    private PRIRORA.TempestDante.IODevice.DevicesHost m_hostedDevices;
    private AutomatedGainSweeper m_sweeper;

    private IEnumerable<StageBoxDeviceDriver> AllStageboxDrivers
    {
      get { return m_hostedDevices.HostedDevices.OfType<StageBoxDeviceDriver>(); }
    }

    // Add all commands to this level
    public void AddToLevel(CmdLevel level)
    {
      level.AddCmd(new Cmd(CommandName, CommandHelp, SetCommandParametersAndCallMainLevel,
                           new OptionalArgument(DeviceNamesArgName,
                                                "Names of Stagebox devices whose gains are to be automated."),
                           new SwitchArgument('s', StopArgName, "Stops any programme currently running."),
                           new SwitchValueArgument('d', SweepDurationArgName, "Duration, in ms, of each complete gain sweep."),
                           new SwitchValueArgument('c', StepArgName, "Number of steps during a sweep."),
                           new SwitchValueArgument('l', LowGainArgName, "Low gain, in dB, to start each sweep at."),
                           new SwitchValueArgument('h', HighGainArgName, "High gain, in dB, to sweep to and back down from.")));
    }

    private void SetCommandParametersAndCallMainLevel(UserArgumentValues argValues)
    {
      // The stop switch is handled before anything else, so other arguments given with it are
      // ignored.
      if (argValues.ArgumentIsPresent(StopArgName))
      {
        StopSweepProgramme();
        return;
      }

      // Only one programme can run at a time; a new one needs a stop first.
      if (m_sweeper != null)
      {
        Console.WriteLine("Programme already underway.");
        return;
      }

      var targetDrivers = GetDriversFromArgs(argValues);
      if (targetDrivers == null)
        return;

      Console.WriteLine("Using devices: {0}", targetDrivers.Select(d => d.Name).AsString(false, true));

      // The sweeper is stored only once its settings are applied and it has started, so a
      // failing setter does not block later starts.
      var sweeper = new AutomatedGainSweeper(targetDrivers);

      int intValue;
      // Durations are parsed as integer milliseconds, and a negative value is rejected when cast
      // to uint.
      if (argValues.GetInt32ValueForArgument(SweepDurationArgName, out intValue))
        sweeper.SweepDurationMs = checked((uint)intValue);

      if (argValues.GetInt32ValueForArgument(StepArgName, out intValue))
        sweeper.NumStepsPerSweep = checked((uint)intValue);

      double doubleValue;
      // The low gain is applied before the high gain, so the high value wins when the 1 dB spacing
      // rule adjusts the other limit.
      if (argValues.GetDoubleValueForArgument(LowGainArgName, out doubleValue))
        sweeper.MinGain = (float)doubleValue;

      if (argValues.GetDoubleValueForArgument(HighGainArgName, out doubleValue))
        sweeper.MaxGain = (float)doubleValue;

      sweeper.StartSweepProgramme();
      m_sweeper = sweeper;
    }


    private void StopSweepProgramme()
    {
      if (m_sweeper == null)
      {
        Console.WriteLine("No programme underway.");
        return;
      }

      // Stopping does not dispose the sweeper, so it is disposed here before the reference is
      // dropped.
      m_sweeper.StopSweepProgramme();
      m_sweeper.Dispose();
      m_sweeper = null;
      Console.WriteLine("Programme stopped.");
    }

    private StageBoxDeviceDriver[] GetDriversFromArgs(UserArgumentValues argValues)
    {
      string argDriverNames;
      if (!argValues.GetValueForArgument(DeviceNamesArgName, out argDriverNames))
      {
        // With no names given, every hosted stage box is used.
        return this.AllStageboxDrivers.ToArray();
      }

      // If driver name contains one or more commas then assume this is a comma-separated list of names
      var names = argDriverNames.Split(',')
                                .Select(n => n.Trim(new[] { ' ' })).ToArray();

      // Split always returns at least one element, so an empty argument gives one empty name, not
      // zero names.
      if (names.Length == 0)
      {
        Console.WriteLine("Unable to determine any device names.");
        return null;
      }

      Console.WriteLine("Using device names: {0}", names.AsString(false, true));
      // Names that match no driver are dropped; if none match, nothing is returned.
      var drivers = names
        .Select(ReturnDriverWithThisName)
        .WhereNotNull()
        .ToArray();
      if (drivers.Length == 0)
      {
        Console.WriteLine("No matching Stagebox devices found.");
        return null;
      }

      return drivers;
    }

    private StageBoxDeviceDriver ReturnDriverWithThisName(string deviceName)
    {
      // Matching is exact and case sensitive; the first match wins.
      return this.AllStageboxDrivers.FirstOrDefault(d => d.Name == deviceName);
    }
  }
}
