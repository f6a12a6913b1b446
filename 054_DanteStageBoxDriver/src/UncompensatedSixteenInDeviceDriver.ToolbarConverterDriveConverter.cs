/*
 * Adds an AUTOGAIN command. Execute either stops the running programme or builds a new
 * AutomatedGainChangeProgramme and starts it. The new programme runs on the named stage boxes, or
 * on all hosted stage box drivers if no names are given, with any sweep duration, step count, low
 * gain and high gain switches applied. At most one programme is held in the programme field at a
 * time. Stopping disposes and clears it, so a later AUTOGAIN can start a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     A command that runs a programme of automatic gain change sweeps across stage box devices.
    /// </summary>
    [Export(typeof (ICommand))]
    internal sealed class AutoGainCommand : ICommand
    {
        /// <summary>
        /// Queried again on each access, so devices hosted after the command was added are
        /// included; OfType drops hosted devices that are not stage box drivers.
        /// </summary>
        private static IEnumerable<StageBoxDeviceDriver> StageBoxDevices
        {
            get
            {
                return DanteDevicesHost.Instance.HostedDevices.OfType<StageBoxDeviceDriver>();
            }
        }


        private const String CommandName = "AUTOGAIN";
        private const String CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

        private const String DevicesArgument = "Devices";
        private const String StopArgument = "Stop";
        private const String SweepDurationArgument = "Sweep duration ms";
        /// <summary>
        /// The value of this switch is applied as the programme's StepCount.
        /// </summary>
        private const String TxPeriodArgument = "TX period";
        private const String LowGainArgument = "Low gain";
        private const String HighGainArgument = "High gain";

        /// <summary>
        /// Null while no programme is underway; Execute refuses to start a second one while this is
        /// set.
        /// </summary>
        private AutomatedGainChangeProgramme programme;


        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(
                new Cmd(CommandName,
                    CommandDescription,
                    Execute,
                    new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                    new SwitchArgument('s', StopArgument, "Stops any programme currently running."),
                    new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                    new SwitchValueArgument('c', TxPeriodArgument, "Number of steps during a sweep."),
                    new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                    new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }

        private void Execute([NotNull] UserArgumentValues arguments)
        {
            // The stop switch takes priority, and any other switches given with it are ignored.
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }

            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            StageBoxDeviceDriver[] devices = GetDevices(arguments);
            // Null means names were given but none could be read; GetDevices has already printed
            // why.
            if (devices == null) return;
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return;
            }

            Console.WriteLine("Using devices: {0}", devices.Select(device => device.Name).AsString());

            // Built before the optional values are read, so each setter runs on a programme that
            // has not yet started. The SweepDuration setter throws if its timer is running.
            programme = new AutomatedGainChangeProgramme(devices);

            Int32 duration;
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out duration))
            {
                // The cast from Int32 would turn a negative value into a very large duration, so
                // negatives are refused first.
                if (duration < 0)
                {
                    Console.WriteLine("Sweep duration must not be negative.");
                    // Cleared so the next AUTOGAIN is not refused as already underway.
                    programme = null;
                    return;
                }
                programme.SweepDuration = (UInt32)duration;
            }

            Int32 steps;
            if (arguments.GetInt32ValueForArgument(TxPeriodArgument, out steps))
            {
                // Sets the timer interval to SweepDuration / StepCount: with a duration of 10000
                // ms and 500 steps, a step is taken every 20 ms.
                programme.StepCount = (UInt32)steps;
            }

            Double low;
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out low))
            {
                // Low gain is applied before high gain, and each setter keeps high at least 1
                // above low. For example, -l 3 -h 2 first raises high to 4, then setting high to 2
                // lowers low to 1.
                programme.LowGain = (Single)low;
            }

            Double high;
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out high))
            {
                programme.HighGain = (Single)high;
            }

            // Start sets the current gain to LowGain before starting the timer; its result is not
            // checked because the programme was just built and is not running.
            programme.Start();
        }

        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            // Stopped before disposal so the timer halts.
            programme.Stop();
            // Disposed here so the timer is released now rather than at garbage collection.
            programme.Dispose();
            programme = null;

            Console.WriteLine("Programme stopped.");
        }

        [CanBeNull]
        private StageBoxDeviceDriver[] GetDevices([NotNull] UserArgumentValues arguments)
        {
            String names;
            // Without a Devices argument every hosted stage box driver is used.
            if (!arguments.GetValueForArgument(DevicesArgument, out names)) return StageBoxDevices.ToArray();

            // Splits on commas and trims only spaces, so "A, B" gives "A" and "B".
            String[] deviceNames = names.Split(',').Select(name => name.Trim(' ')).ToArray();
            if (deviceNames.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", deviceNames.AsString());
            // Names with no matching device are dropped; if none match, Execute reports that no
            // devices were found. A name listed twice gives the same device twice.
            return deviceNames.Select(FindDevice).WhereNotNull().ToArray();
        }

        private StageBoxDeviceDriver FindDevice([NotNull] String name)
        {
            // Exact, case-sensitive name comparison; if several devices share a name, the first
            // one is used.
            return StageBoxDevices.FirstOrDefault(device => device.Name == name);
        }
    }
}
