/*
 * Registers an AUTOGAIN console command that starts or stops one gain-sweep programme over the
 * analogue stageboxes hosted by DanteDevicesHost. AddToLevel wires Execute into a command level.
 * Execute either stops the current programme, or resolves the target devices, builds an
 * AutomatedGainChangeProgramme, copies any supplied switch values into it and starts it. The
 * programme field is the only shared state: it is null when idle, and while it is set a new start
 * is refused until the stop switch disposes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(Diagnostics.ICommand))] // Export attribute is not inherited
    internal sealed class AutomatedGainChangeCommand : DanteStageBox.Driver.Diagnostics.ICommand
    {
        #region Command line strings

        /// <summary>
        /// command line string
        /// </summary>
        private const string CommandString = "AUTOGAIN";

        private const string CommandHelp = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

        private const string DevicesArg = "Devices";

        private const string StopArg = "Stop";

        private const string SweepDurationArg = "Sweep duration ms";

        private const string TxPeriodArg = "TX period";

        private const string LowGainArg = "Low gain";

        private const string HighGainArg = "High gain";

        #endregion Command line strings

        public AutomatedGainChangeCommand()
        { }

        /// <summary>
        /// Get all the <see cref="AnalogueStageBoxDriverBase"/>s
        /// </summary>
        private IEnumerable<AnalogueStageBoxDriverBase> Stageboxes =>
                        DanteDevicesHost.Instance.HostedDevices.OfType<AnalogueStageBoxDriverBase>();

        public void AddToLevel(CmdLevel level)
        {
            // Devices takes a comma-separated list. A switch left out keeps the programme's own
            // default: a 10 s sweep, 500 steps and gains from 0 to 1.
            level.AddCmd(new Cmd(CommandString, CommandHelp,
                Execute,
                new OptionalArgument(DevicesArg, "Names of Stagebox devices whose gains are to be automated."),
                new SwitchArgument('s', StopArg, "Stops any programme currently running."),
                new SwitchValueArgument('d', SweepDurationArg, "Duration, in ms, of each complete gain sweep."),
                new SwitchValueArgument('c', TxPeriodArg, "Number of steps during a sweep."),
                new SwitchValueArgument('l', LowGainArg, "Low gain, in dB, to start each sweep at."),
                new SwitchValueArgument('h', HighGainArg, "High gain, in dB, to sweep to and back down from.")
            ));
        }

        /// <param name="argVals">Argument values provided by the user.</param>
        private void Execute(UserArgumentValues argVals)
        {
            // The stop switch is checked first, so any other arguments given with it are ignored.
            if (argVals.ArgumentIsPresent(StopArg))
            {
                StopProgramme();
                return;
            }

            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            // A null result means no devices could be resolved and the reason has already been
            // printed. An empty array, which comes from no Devices argument and no hosted
            // stageboxes, still goes ahead.
            var stageboxesToControl = GetStageboxesToControl(argVals);
            if (stageboxesToControl == null)
            {
                return;
            }

            Console.WriteLine("Using devices: {0}", stageboxesToControl.Select(sb => sb.Name).AsString(false, true, " "));
            programme = new AutomatedGainChangeProgramme(stageboxesToControl);

            if (argVals.GetInt32ValueForArgument(SweepDurationArg, out int sweepDurationMs))
            {
                // A negative int would become a huge uint here, so negatives are refused first.
                if (sweepDurationMs < 0)
                {
                    Console.WriteLine("Sweep duration must not be negative.");
                    programme = null;
                    return;
                }

                programme.SweepDurationMs = (uint)sweepDurationMs;
            }

            if (argVals.GetInt32ValueForArgument(TxPeriodArg, out int txPeriod))
            {
                programme.TxPeriod = (uint)txPeriod;
            }

            // Low gain is applied before high gain, and each setter keeps high at least 1 above
            // low, so the later value wins a conflict. For example, low 10 lifts high to 11, then
            // high 5 pulls low down to 4, giving a 4 to 5 sweep.
            if (argVals.GetDoubleValueForArgument(LowGainArg, out double lowGain))
            {
                programme.LowGain = (float)lowGain;
            }

            if (argVals.GetDoubleValueForArgument(HighGainArg, out double highGain))
            {
                programme.HighGain = (float)highGain;
            }

            // Start resets the current gain to the low value and starts the timer. The sweep then
            // runs on timer ticks, so Execute returns at once.
            programme.Start();
        }

        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            // The programme is disposed, which releases its timer.
            programme.Stop();
            programme.Dispose();
            programme = null;
            Console.WriteLine("Programme stopped.");
        }

        /// <summary>
        /// Returns every hosted analogue stagebox when no Devices argument is given, and otherwise
        /// the named ones.
        /// </summary>
        private AnalogueStageBoxDriverBase[]? GetStageboxesToControl(UserArgumentValues argVals)
        {
            if (!argVals.GetValueForArgument(DevicesArg, out string stageboxCsv))
            {
                return Stageboxes.ToArray();
            }

            // Names are split on commas and only spaces are trimmed, so "SB1, SB2" yields SB1 and
            // SB2. A name given twice yields that device twice.
            string[] stageboxNames = stageboxCsv.Split(',').Select(s => s.Trim(' ')).ToArray();
            if (stageboxNames.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", stageboxNames.AsString(false, true, " "));

            // Names matching no hosted stagebox are silently dropped; if none match, nothing is
            // returned.
            var matchedStageboxes = stageboxNames.Select(FindStagebox).WhereNotNull().ToArray();
            if (matchedStageboxes.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return matchedStageboxes;
        }

        /// <summary>
        /// Matches on exact, case-sensitive Name equality and returns the first hosted stagebox
        /// with that name, or null. The host list is queried afresh on each call.
        /// </summary>
        private AnalogueStageBoxDriverBase? FindStagebox(string deviceName)
        {
            return Stageboxes.FirstOrDefault(sb => sb.Name == deviceName);
        }

        private AutomatedGainChangeProgramme? programme;
    }
}
