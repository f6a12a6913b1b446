/*
 * Adds an AUTOGAIN console command that starts or stops a single automated gain sweep programme
 * over chosen stage box drivers. RunAutoGain handles the stop switch first and refuses to start a
 * second programme while the field holds one. It then resolves the target drivers from the
 * optional comma-separated Devices argument, builds the programme, applies any sweep options given
 * and starts it. StopProgramme stops and disposes the programme and clears the field, which lets a
 * later call start a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof (ICommand))]
    internal sealed class AutoGainCommand : ICommand
    {
        private const string Keyword = "AUTOGAIN";
        private const string Description = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const string DevicesArgument = "Devices";
        private const string StopArgument = "Stop";
        private const string SweepDurationArgument = "Sweep duration ms";
        private const string TxPeriodArgument = "TX period";
        private const string LowGainArgument = "Low gain";
        private const string HighGainArgument = "High gain";

        /// <summary>
        /// This is queried again on every access, so it reflects the devices hosted at that moment,
        /// and only hosted devices of type PluginProvider count.
        /// </summary>
        private IEnumerable<PluginProvider> StageBoxDrivers
        {
            get { return DevicesHost.Instance.HostedDevices.OfType<PluginProvider>(); }
        }

        public void AddToLevel(CmdLevel level)
        {

            // The single-letter switches are s, d, c, l and h; the c switch, labelled TX period,
            // is applied as the programme's step count.
            level.AddCmd(
                new Cmd(Keyword

                    , Description

                    , RunAutoGain
                    , new OptionalArgument(DevicesArgument,
                        "Names of Stagebox devices whose gains are to be automated.")
                    , new SwitchArgument('s', StopArgument,
                        "Stops any programme currently running.")
                    , new SwitchValueArgument('d', SweepDurationArgument,
                        "Duration, in ms, of each complete gain sweep.")
                    , new SwitchValueArgument('c', TxPeriodArgument,
                        "Number of steps during a sweep.")
                    , new SwitchValueArgument('l', LowGainArgument,
                        "Low gain, in dB, to start each sweep at.")
                    , new SwitchValueArgument('h', HighGainArgument,
                        "High gain, in dB, to sweep to and back down from.")));
        }

        private void RunAutoGain(UserArgumentValues args)
        {
            // The stop switch wins over every other argument, so giving it together with start
            // options only stops.
            if (args.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }

            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            PluginProvider[] drivers = GetStageBoxDrivers(args);

            // Null means name parsing failed or no name matched a driver.
            if (drivers == null)
            {
                return;
            }

            Console.WriteLine("Using devices: {0}",
                drivers.Select(stageBoxDriver => stageBoxDriver.Name).AsString(false, true, " "));

            // The programme is assigned before its options are applied, so the options are set on
            // a stopped programme, and its SweepDuration setter refuses changes only while
            // running.
            programme = new AutomatedGainChangeProgramme(drivers);

            int duration;

            if (args.GetInt32ValueForArgument(SweepDurationArgument, out duration) && duration >= 0)
            {
                // A negative value is ignored, so the cast to uint cannot wrap.
                programme.SweepDuration = (uint) duration;
            }

            int stepCount;

            if (args.GetInt32ValueForArgument(TxPeriodArgument, out stepCount) && stepCount >= 0)
            {
                programme.StepCount = (uint) stepCount;
            }

            double lowGain;

            // Low gain is applied before high gain, and each setter pushes the other bound to keep
            // them at least 1 apart, so on a conflict the high gain wins: -l 10 -h 5 first makes
            // high 11, then sets high to 5 and pulls low down to 4.
            if (args.GetDoubleValueForArgument(LowGainArgument, out lowGain))
            {
                programme.LowGain = (float) lowGain;
            }

            double highGain;

            if (args.GetDoubleValueForArgument(HighGainArgument, out highGain))
            {
                programme.HighGain = (float) highGain;
            }

            programme.Start();
        }

        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            // Stop is followed by Dispose, so the timer is released straight away.
            programme.Stop();

            programme.Dispose();

            programme = null;

            Console.WriteLine("Programme stopped.");
        }

        /// <summary>
        /// Holds the one programme underway; it is null whenever none is running, and only
        /// StopProgramme clears it.
        /// </summary>
        private AutomatedGainChangeProgramme programme;

        private PluginProvider[] GetStageBoxDrivers(UserArgumentValues args)
        {
            string deviceNames;

            if (!args.GetValueForArgument(DevicesArgument, out deviceNames))
            {
                // With no Devices argument every hosted driver is used; the array may be empty,
                // because only a null return stops the command.
                return StageBoxDrivers.ToArray();
            }

            // Names are separated by commas and trimmed of spaces; names that match no device are
            // dropped, and if none match, nothing is returned.
            string[] names = deviceNames.Split(',').Select(h => h.Trim(' ')).ToArray();

            if (names.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", names.AsString(false, true, " "));

            // Each name maps to at most one driver, but a name given twice yields the same driver
            // twice in the array.
            PluginProvider[] drivers = names.Select(FindStageBoxDriver).WhereNotNull().ToArray();

            if (drivers.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return drivers;
        }

        private PluginProvider FindStageBoxDriver(
            string name)
        {
            // Matching is exact and case-sensitive, and the first hosted driver with that name is
            // taken.
            return StageBoxDrivers.FirstOrDefault(stageBoxDriver => stageBoxDriver.Name == name);
        }
    }
}
