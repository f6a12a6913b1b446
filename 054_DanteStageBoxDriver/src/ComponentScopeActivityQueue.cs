/*
 * Adds an AUTOGAIN console command that starts or stops a single automatic gain sweep programme
 * across hosted stageboxes. A run resolves the target devices from a comma-separated name list, or
 * takes every hosted stagebox when none is given, builds the programme, applies any duration, step
 * and gain switches, then starts it. The programme is kept in a field, so only one runs at a time;
 * the stop switch stops and disposes it and clears the field, allowing a new run.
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
    [Export(typeof(PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal sealed class ComponentScopeActivityQueue : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private const string CommandName = "AUTOGAIN";

        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

        private const string DevicesArgument = "Devices";

        private const string StopArgument = "Stop";

        private const string SweepDurationArgument = "Sweep duration ms";

        private const string StepCountArgument = "TX period";

        private const string LowGainArgument = "Low gain";

        private const string HighGainArgument = "High gain";

        /// <summary>
        /// Null whenever no programme is underway; set by a run and cleared only by the stop
        /// switch.
        /// </summary>
        private ResourceTableActivityQueue programme;

        /// <summary>
        /// Re-queried on each use, so devices added to or removed from the host are seen by later
        /// runs and lookups.
        /// </summary>
        private System.Collections.Generic.IEnumerable<DiskAttributeActivityQueue> HostedStageboxes => ((PRIRORA.IODevice.DevicesHost)DanteDevicesHost.Instance).HostedDevices.OfType<DiskAttributeActivityQueue>();

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandName, CommandDescription, RunCommand, new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."), new SwitchArgument('s', StopArgument, "Stops any programme currently running."), new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."), new SwitchValueArgument('c', StepCountArgument, "Number of steps during a sweep."), new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."), new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }

        private void RunCommand(UserArgumentValues arguments)
        {
            // The stop switch takes precedence: any other arguments given with it are ignored.
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }
            if (programme != null)
            {
                System.Console.WriteLine("Programme already underway.");
                return;
            }
            // A null result means the device names could not be parsed or none matched a
            // stagebox.
            DiskAttributeActivityQueue[] array = GetDevices(arguments);
            if (array == null)
            {
                return;
            }
            System.Console.WriteLine("Using devices: {0}", array.Select((DiskAttributeActivityQueue device) => device.Name).AsString());
            programme = new ResourceTableActivityQueue(array);
            // A negative value is ignored, so the cast to uint cannot wrap.
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out var duration) && duration >= 0)
            {
                programme.SweepDuration = (uint)duration;
            }
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out var steps) && steps >= 0)
            {
                programme.StepCount = (uint)steps;
            }
            // Low gain is applied before high gain, and each setter keeps high at least 1 dB above
            // low, so a conflicting pair resolves in favour of high: with low 10 and high 5, low
            // first lifts high to 11, then high 5 pulls low down to 4.
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out var gain))
            {
                programme.LowGain = (float)gain;
            }
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out gain))
            {
                programme.HighGain = (float)gain;
            }
            // Switches that are absent leave the programme's defaults in place: 10000 ms, 500
            // steps, 0 to 1 dB.
            programme.Start();
        }

        private void StopProgramme()
        {
            if (programme == null)
            {
                System.Console.WriteLine("No programme underway.");
                return;
            }
            // The programme is stopped and disposed, so its timer is released here.
            programme.Stop();
            programme.Dispose();
            programme = null;
            System.Console.WriteLine("Programme stopped.");
        }

        private DiskAttributeActivityQueue[] GetDevices(UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument(DevicesArgument, out var value))
            {
                // Without a device list every hosted stagebox is used, which may be an empty array
                // rather than null.
                return HostedStageboxes.ToArray();
            }
            // Names are split on commas and only spaces are trimmed, so "A, B ,C" gives A, B and
            // C.
            string[] array = (from name in value.Split(',')
                              select name.Trim(' ')).ToArray();
            if (array.Length == 0)
            {
                System.Console.WriteLine("Unable to determine any device names.");
                return null;
            }
            System.Console.WriteLine("Using device names: {0}", array.AsString());
            // Names that match no hosted stagebox are dropped; if none match, nothing is returned.
            DiskAttributeActivityQueue[] devices = (from name in array
                    select FindDevice(name)).WhereNotNull().ToArray();
            if (devices.Length == 0)
            {
                System.Console.WriteLine("No matching devices found.");
                return null;
            }
            return devices;
        }

        /// <summary>
        /// Returns the first hosted stagebox whose name matches exactly, case included, or null;
        /// repeating a name in the list yields the same device twice.
        /// </summary>
        private DiskAttributeActivityQueue FindDevice(string name)
        {
            return HostedStageboxes.FirstOrDefault(delegate (DiskAttributeActivityQueue device)
            {
                return ((PRIRORA.IODevice.DeviceDriverBase)device).Name == name;
            });
        }
    }
}
