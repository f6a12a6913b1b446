/*
 * Provides a console command that starts or stops a gain sweep programme on hosted Stagebox
 * devices. It is exported through MEF as a command and receives the DevicesHost by import.
 * AddToLevel registers the command and its arguments, so the interpreter calls OnAutoGainCommand.
 * That handler either stops the stored programme, or resolves the devices, builds a
 * GainSweepProgramme, copies any supplied settings onto it and starts it. Only one programme is
 * held at a time, in the programme field, until the stop switch clears it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(ICommand))]
    internal sealed class AutoGainCommand : ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private const string CommandName = "AUTOGAIN";
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const string DevicesArgument = "Devices";
        private const string StopArgument = "Stop";
        private const string SweepDurationArgument = "Sweep duration ms";
        private const string StepCountArgument = "TX period";
        private const string LowGainArgument = "Low gain";
        private const string HighGainArgument = "High gain";

        [Import]
        private DevicesHost devicesHost;

        /// <summary>
        /// Holds the one active programme; null means none is running, which OnAutoGainCommand and
        /// StopProgramme both test before acting.
        /// </summary>
        private GainSweepProgramme programme;

        /// <summary>
        /// Read from the host again on every access, so each lookup sees the devices hosted at that
        /// moment.
        /// </summary>
        private IEnumerable<EditorConverter> StageBoxDevices
        {
            get
            {
                return devicesHost.HostedDevices.OfType<EditorConverter>();
            }
        }

        public void AddToLevel(CmdLevel level)
        {
            CmdLevel commandLevel = level;
            string name = CommandName;
            string description = CommandDescription;
            CmdArgsDelegate associate = OnAutoGainCommand;
            // The switches d, c, l and h carry values, while s is a bare flag; Devices has no
            // switch letter and may be left out.
            Argument[] args = new Argument[]
            {
                new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                new SwitchArgument('s', StopArgument, "Stops any programme currently running."),
                new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                new SwitchValueArgument('c', StepCountArgument, "Number of steps during a sweep."),
                new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")
            };
            commandLevel.AddCmd(new Cmd(name, description, associate, args));
        }

        private void OnAutoGainCommand(UserArgumentValues arguments)
        {
            // Stop is checked first, so a stop request ignores every other argument given with it.
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }
            // A second start is refused rather than replacing the stored programme, whose timer
            // would otherwise keep firing unreferenced.
            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }
            EditorConverter[] devices = ResolveDevices(arguments);
            // Null means names were given but none could be parsed or none matched a device.
            if (devices == null)
            {
                return;
            }
            Console.WriteLine("Using devices: {0}", devices.Select((EditorConverter dev) => dev.Name).AsString(false, true, " "));
            // Settings are applied after construction and before Start, because the SweepDuration
            // setter throws once the timer is enabled.
            programme = new GainSweepProgramme(devices);
            int sweepDuration;
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out sweepDuration) && sweepDuration >= 0)
            {
                // A negative integer is ignored, so the cast to uint cannot wrap.
                programme.SweepDuration = (uint)sweepDuration;
            }
            int stepCount;
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out stepCount) && stepCount >= 0)
            {
                programme.StepCount = (uint)stepCount;
            }
            double minValue;
            // Low gain is set before high gain, and each setter keeps the two at least 1 dB apart,
            // so on a conflict the high value wins: low 10 then high 5 first moves high to 11,
            // then moves low to 4.
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out minValue))
            {
                programme.LowGain = (float)minValue;
            }
            double maxValue;
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out maxValue))
            {
                programme.HighGain = (float)maxValue;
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
            // The programme is stopped and disposed, so its timer is released here.
            programme.Stop();
            programme.Dispose();
            programme = null;
            Console.WriteLine("Programme stopped.");
        }

        private EditorConverter[] ResolveDevices(UserArgumentValues arguments)
        {
            string deviceList;
            if (!arguments.GetValueForArgument(DevicesArgument, out deviceList))
            {
                // Without a Devices argument every hosted Stagebox is used; this array can be
                // empty, and the programme then still starts with no devices.
                return StageBoxDevices.ToArray<EditorConverter>();
            }
            // Splits on commas and trims only spaces, so "A, B" gives A and B, while other
            // whitespace such as tabs stays part of a name.
            string[] names = (from name in deviceList.Split(new char[]
            {
                ','
            })
            select name.Trim(new char[]
            {
                ' '
            })).ToArray<string>();
            if (names.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }
            Console.WriteLine("Using device names: {0}", names.AsString(false, true, " "));
            // Names that match no hosted device are dropped; if none match, nothing is returned.
            // The comparison is exact and case sensitive.
            EditorConverter[] matched = (from name in names
            select this.FindDevice(name)).WhereNotNull<EditorConverter>().ToArray<EditorConverter>();
            if (matched.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }
            return matched;
        }

        private EditorConverter FindDevice(string name)
        {
            // When several hosted devices share a name the first one found is used, and a name
            // repeated in the list yields that device twice.
            return StageBoxDevices.FirstOrDefault((EditorConverter d) => d.Name == name);
        }
    }
}
