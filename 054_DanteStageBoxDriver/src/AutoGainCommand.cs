/*
 * Provides the AUTOGAIN console command, which either stops the current gain programme or builds a
 * new one over chosen stage boxes and starts it. AddToLevel registers RunAutoGain as the handler.
 * RunAutoGain resolves devices through GetDevices and FindDevice, then creates an
 * AutomatedGainChangeProgramme with its defaults. It then applies any switch values that parse and
 * calls Start. The single programme field is the shared state: at most one programme exists, and
 * only the stop switch disposes it and clears the field so another can start.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;

using CmdLevel = PRIRORA.CmdInterp.CmdLevel;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdArgsDelegate = PRIRORA.CmdInterp.CmdArgsDelegate;
using Argument = PRIRORA.CmdInterp.Argument;
using UserArgumentValues = PRIRORA.CmdInterp.UserArgumentValues;
using OptionalArgument = PRIRORA.CmdInterp.OptionalArgument;
using SwitchArgument = PRIRORA.CmdInterp.SwitchArgument;
using SwitchValueArgument = PRIRORA.CmdInterp.SwitchValueArgument;

using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Exported as an ICommand so StageBoxCommandLevel, which imports these, adds it to the
    /// STAGEbox level.
    /// </summary>
    [Export(typeof (PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal sealed class AutoGainCommand : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand
    {
        /// <summary>
        /// These argument names are both the registration keys and the lookup keys in RunAutoGain,
        /// so a change must keep both uses in step.
        /// </summary>
        private const string CommandName = "AUTOGAIN";
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const string DevicesArgument = "Devices";
        private const string StopArgument = "Stop";
        private const string SweepDurationArgument = "Sweep duration ms";
        private const string StepCountArgument = "TX period";
        private const string LowGainArgument = "Low gain";
        private const string HighGainArgument = "High gain";
        public AutoGainCommand()
        {
        }

        /// <summary>
        /// Null whenever no programme is held; RunAutoGain refuses to start a second one until this
        /// is cleared.
        /// </summary>
        private AutomatedGainChangeProgramme programme;

        /// <summary>
        /// Re-queried on every access, so it reflects whatever boxes are hosted at that moment, and
        /// only hosted devices of this type count as stage boxes.
        /// </summary>
        private IEnumerable<ConditionServiceDirectoryManager> StageBoxes
        {
            get
            {
                return
                    DanteDevicesHost.Instance.HostedDevices.OfType<ConditionServiceDirectoryManager>();
            }
        }

        /// <summary>
        /// The handler is bound here, so every argument name passed to UserArgumentValues in
        /// RunAutoGain must match one registered in this list.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(
                new Cmd(
                    CommandName,
                    CommandDescription,
                    new CmdArgsDelegate(RunAutoGain),
                    new Argument[]
                            {
                                new OptionalArgument(
                                    DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                                new SwitchArgument(
                                    's', StopArgument, "Stops any programme currently running."),
                                new SwitchValueArgument(
                                    'd', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                                new SwitchValueArgument(
                                    'c', StepCountArgument, "Number of steps during a sweep."),
                                new SwitchValueArgument(
                                    'l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                                new SwitchValueArgument(
                                    'h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")
                            }));
        }

        private void RunAutoGain(UserArgumentValues arguments)
        {
            // Stop takes priority, so any other switches given with it are ignored.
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

            var devices = GetDevices(arguments);
            // Null means the names given could not be parsed or none matched a hosted box.
            if (devices == null)
            {
                return;
            }

            Console.WriteLine("Using devices: {0}", devices.Select(device => device.Name).AsString(false, true, " "));
            programme = new AutomatedGainChangeProgramme(devices);

            int duration;
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out duration) && duration >= 0)
            {
                // A negative duration is ignored, so the cast to uint cannot wrap.
                programme.SweepDuration = (uint) duration;
            }

            int steps;
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out steps) && steps >= 0)
            {
                programme.StepCount = (uint) steps;
            }

            // Low gain is applied before high gain, and each setter keeps the two at least 1 dB
            // apart. For example, -l 10 -h 5 first makes the range 10..11, and then the high value
            // moves low down, ending at 4..5.
            double low;
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out low))
            {
                programme.LowGain =
                (float) low;
            }

            double high;
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out high))
            {
                programme.HighGain = (float) high;
            }
            // Start runs last so the timer interval and step size already reflect every override.
            programme.Start();
        }

        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            programme.Stop();
            // The programme is stopped and disposed, so its timer is released here.
            programme.Dispose();
            programme = null;
            Console.WriteLine("Programme stopped.");
        }

        /// <summary>
        /// Returns every hosted stage box when no names are given, and that array may be empty.
        /// Returns null when names were given but nothing could be resolved.
        /// </summary>
        private ConditionServiceDirectoryManager[] GetDevices(UserArgumentValues arguments)
        {
            string value;
            if (!arguments.GetValueForArgument(DevicesArgument, out value))
            {
                return StageBoxes.ToArray();
            }

            // Only spaces are trimmed, so "A , B" yields "A" and "B", while tabs around a name
            // stay and stop it from matching.
            var names = value.Split(',').Select(name => name.Trim(' ')).ToArray();
            if (names.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", names.AsString(false, true, " "));
            // Names with no matching hosted box are dropped; if none match, nothing is returned.
            var devices = names.Select(FindDevice).WhereNotNull().ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return devices;
        }

        /// <summary>
        /// Matching uses exact, case-sensitive string equality and takes the first hosted box with
        /// that name. A name given twice resolves to the same box twice.
        /// </summary>
        private ConditionServiceDirectoryManager FindDevice(string name)
        {
            return StageBoxes.FirstOrDefault(device => device.Name == name);
        }
    }
}
