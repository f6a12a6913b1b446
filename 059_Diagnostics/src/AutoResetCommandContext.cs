/*
 * Builds an interpreter command that switches an AutoResetter on or off and sets its interval,
 * then prints a summary of its state. The constructor registers Execute as the handler, with an
 * optional mode argument and a 'd' switch for the duration. Execute applies the mode first and the
 * duration second, and prints the summary only if both are valid. An invalid mode returns before
 * the duration is read, so a duration given with a bad mode is never applied.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;

namespace PRIRORA.Diagnostics
{
internal sealed class AutoResetCommandContext
{
    private const string ModeArgumentName = "mode";
    private const string ModeValues = "\"on\" or \"off\"";
    private const string DurationArgumentName = "duration";
    private readonly AutoResetter autoResetter;
    private Cmd cmd;
    public AutoResetCommandContext(AutoResetter autoResetter)
    {
      this.autoResetter = autoResetter;
      Cmd = new Cmd("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
        Execute,
        new OptionalArgument(ModeArgumentName,
                             "Set the profiler reset mode to {0}.", ModeValues),
        new SwitchValueArgument('d', DurationArgumentName, "Set the duration (in seconds) between auto-resets."));
    }
    public Cmd Cmd
    {
      get
      {
        return cmd;
      }
      private set
      {
        cmd = value;
      }
    }
    /// <summary>
    /// With no arguments, neither branch runs and only the summary is printed.
    /// </summary>
    private void Execute(UserArgumentValues arguments)
    {
      if (arguments.GetValueForArgument(ModeArgumentName, out string modeString))
      {
        // Lower-casing lets "ON", "On" and "on" all match the same case.
        switch (modeString.ToLower())
        {
        case "on":
          autoResetter.Enabled = true;
          break;
        case "off":
          autoResetter.Enabled = false;
          break;
        // Any other word is rejected, and the duration and summary are then skipped.
        default:
          Console.WriteLine(@"Invalid mode ""{0}""; enter {1}",
                            modeString, ModeValues);
          return;
        }
      }
      // Example: "-d 30" sets the interval to TimeSpan.FromSeconds(30), which is shown as
      // 00:00:30.
      if (arguments.GetInt32ValueForArgument(DurationArgumentName, out int duration))
      {
        // Negative or zero seconds are rejected before they reach the timer's interval.
        if (duration <= 0)
        {
          Console.WriteLine("Invalid duration; must be greater than or equal to 1s.");
          return;
        }
        autoResetter.Interval = TimeSpan.FromSeconds(duration);
      }
      // Reached after any valid change, so the user sees the values that now apply.
      PrintSummary();
    }
    private void PrintSummary()
    {
      Console.WriteLine("Auto-resetting is {0}.",
                        autoResetter.Enabled ? "enabled" : "disabled");
      Console.WriteLine("Auto-reset duration is {0}.", autoResetter.Interval);
      // The time until the next reset is shown only while enabled.
      if (autoResetter.Enabled)
      {
        Console.WriteLine("Next auto-reset is in {0}.", autoResetter.TimeUntilReset);
      }
    }
}
}
