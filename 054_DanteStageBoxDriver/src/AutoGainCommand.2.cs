namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteStageBox.Driver.Diagnostics;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides the stagebox command that runs automated gain change programmes.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class AutoGainCommand : ICommand
    {
        /// <summary>
        /// The name of the command
        /// </summary>
        private const string CommandName = "AUTOGAIN";

        /// <summary>
        /// The description
        /// </summary>
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

        /// <summary>
        /// The names of the devices
        /// </summary>
        private const string DevicesArgument = "Devices";

        /// <summary>
        /// The stop switch
        /// </summary>
        private const string StopArgument = "Stop";

        /// <summary>
        /// The sweep duration period in milliseconds
        /// </summary>
        private const string SweepDurationArgument = "Sweep duration ms";

        /// <summary>
        /// The number of steps
        /// </summary>
        private const string StepCountArgument = "TX period";

        /// <summary>
        /// The low gain
        /// </summary>
        private const string LowGainArgument = "Low gain";

        /// <summary>
        /// The high gain
        /// </summary>
        private const string HighGainArgument = "High gain";

        /// <summary>
        /// The gain sweep sequencer
        /// </summary>
        private AutomatedGainChangeProgramme programme;

        /// <summary>
        /// Gets all the available devices.
        /// </summary>
        private IEnumerable<NodeSiteDatabaseEditor> AvailableDevices
        {
            get
            {
                // Only hosted devices of this type can be swept; other hosted drivers are ignored.
                return DevicesHost.Instance.HostedDevices.OfType<NodeSiteDatabaseEditor>();
            }
        }

        /// <summary>
        /// Adds any commands provided by this instance to the given command level.
        /// </summary>
        /// <param name="level">A <see cref="CmdLevel"/></param>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(
                             CommandName,
                             CommandDescription, 
                             this.Execute,
                             new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                             new SwitchArgument('s', StopArgument, "Stops any programme currently running."),
                             new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                             new SwitchValueArgument('c', StepCountArgument, "Number of steps during a sweep."),
                             new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                             new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        private void Execute(UserArgumentValues arguments)
        {
            // When the stop switch is given, every other argument is ignored.
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                this.StopProgramme();
                return;
            }

            // Only one programme runs per command instance, and Execute never disposes it.
            if (this.programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            var devices = this.GetDevices(arguments);

            // A null result means no names could be read or none matched a device.
            if (devices == null)
            {
                return;
            }

            // Dante networking sometimes gets device names mixed up so
            // display the name for the user's information.
            Console.WriteLine("Using devices: {0}", 
                              devices.Select(device => device.Name).AsString(false, true, " "));

            // Settings are applied one by one after construction, and each setter enforces its own
            // rules.
            this.programme = new AutomatedGainChangeProgramme(devices);

            int duration;
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out duration))
            {
                // A negative value is refused here, since it would wrap around to a very large
                // unsigned duration when cast.
                if (duration < 0)
                {
                    Console.WriteLine("Sweep duration must not be negative.");
                    this.programme = null;
                    return;
                }

                this.programme.SweepDuration = (uint)duration;
            }

            int count;
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out count))
            {
                // The step count is set before the gains, so the gains below recompute the
                // increment with the new count. A negative count is refused, since it would wrap.
                if (count < 0)
                {
                    Console.WriteLine("Step count must not be negative.");
                    this.programme = null;
                    return;
                }

                this.programme.StepCount = (uint)count;
            }

            double low;
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out low))
            {
                this.programme.LowGain = (float)low;
            }

            double high;
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out high))
            {
                // The high gain is applied last, so when the two gains given are less than 1 apart
                // the high gain is kept and the low gain moves.
                this.programme.HighGain = (float)high;
            }

            this.programme.Start();
        }

        /// <summary>
        /// Stops the programme.
        /// </summary>
        private void StopProgramme()
        {
            if (this.programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            this.programme.Stop();
            // The programme is disposed, and dropping the reference allows a new programme to
            // start.
            this.programme.Dispose();
            this.programme = null;
            Console.WriteLine("Programme stopped.");
        }

        /// <summary>
        /// Gets the devices named in the arguments, or all devices if none are named.
        /// </summary>
        private NodeSiteDatabaseEditor[] GetDevices(UserArgumentValues arguments)
        {
            string names;
            if (!arguments.GetValueForArgument(DevicesArgument, out names))
            {
                // When no names are given, every available device is used.
                return this.AvailableDevices.ToArray();
            }

            // NOTE: Dante networking sometimes adds a space after device names in
            // Dante domain manager.
            var splitNames = names.Split(',').Select(item => item.Trim(' ')).ToArray();
            // String.Split always returns at least one element, so this branch is never taken; an
            // empty name list gives one empty name.
            if (splitNames.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", splitNames.AsString(false, true, " "));

            var devices = splitNames.Select(this.FindDevice).WhereNotNull().ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return devices;
        }

        /// <summary>
        /// Finds the device with the given name.
        /// </summary>
        private NodeSiteDatabaseEditor FindDevice(string name)
        {
            return
                this.AvailableDevices.FirstOrDefault(device => device.Name == name);
        }
    }
}
