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
    /// Provides Dante Stage Box HW Devices gain change emulator commands!
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class AutoGainCommand : ICommand
    {
        /// <summary>
        /// 'AUTOGAIN'
        /// </summary>
        private const string CommandName = "AUTOGAIN";

        /// <summary>
        /// The command description.
        /// </summary>
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

        /// <summary>
        /// 'Devices'
        /// </summary>
        private const string DevicesArgument = "Devices";

        /// <summary>
        /// 'Stop'
        /// </summary>
        private const string StopArgument = "Stop";

        /// <summary>
        /// 'Sweep duration ms'
        /// </summary>
        private const string SweepDurationArgument = "Sweep duration ms";

        /// <summary>
        /// 'TX period'
        /// </summary>
        private const string TxPeriodArgument = "TX period";

        /// <summary>
        /// 'Low gain'
        /// </summary>
        private const string LowGainArgument = "Low gain";

        /// <summary>
        /// 'High gain'
        /// </summary>
        private const string HighGainArgument = "High gain";

        /// <summary>
        /// This is the dante hosted device
        /// </summary>
        [Import]
        private DevicesHost devicesHost;

        /// <summary>
        /// The programme currently underway
        /// </summary>
        private AutomatedGainChangeProgramme programme;

        /// <summary>
        /// Gets the dante stage box devices.
        /// </summary>
        private IEnumerable<NodeStream> StageBoxDevices
        {
            // Reads the host's devices again on every access, so each command sees the devices
            // present at that moment.
            get { return this.devicesHost.HostedDevices.OfType<NodeStream>(); }
        }

        public void AddToLevel(CmdLevel level)
        {
            // The switch 'c' sets the number of steps per sweep, despite the "TX period" name it
            // uses.
            level.AddCmd(new Cmd(CommandName, CommandDescription, this.RunAutoGain, new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."), new SwitchArgument('s', StopArgument, "Stops any programme currently running."), new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."), new SwitchValueArgument('c', TxPeriodArgument, "Number of steps during a sweep."), new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."), new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }

        /// <summary>
        /// Starts or stops the automatic gain change programme.
        /// </summary>
        private void RunAutoGain(UserArgumentValues control)
        {
            if (control.ArgumentIsPresent(StopArgument))
            {
                if (this.programme == null)
                {
                    Console.WriteLine("No programme underway.");
                    return;
                }

                // Stop does not dispose the programme, so it is disposed here to release its
                // timer.
                this.programme.Stop();
                this.programme.Dispose();
                this.programme = null;
                Console.WriteLine("Programme stopped.");
            }
            else
            {
                if (this.programme != null)
                {
                    Console.WriteLine("Programme already underway.");
                    return;
                }

                var hostedDevices = this.GetDevicesToUse(control);
                // Null means no device names could be parsed or none matched a device.
                if (hostedDevices == null)
                {
                    return;
                }

                Console.WriteLine("Using devices: {0}", hostedDevices.Select(device => device.Name).AsString(false, true, " "));
                this.programme = new AutomatedGainChangeProgramme(hostedDevices);
                int sweepDurationMs;
                if (control.GetInt32ValueForArgument(SweepDurationArgument, out sweepDurationMs) && sweepDurationMs >= 0)
                {
                    // A negative input is ignored, so the cast to uint cannot wrap.
                    this.programme.SweepDurationMs = (uint)sweepDurationMs;
                }

                int txPeriodMs;
                if (control.GetInt32ValueForArgument(TxPeriodArgument, out txPeriodMs) && txPeriodMs >= 0)
                {
                    this.programme.StepsPerSweep = (uint)txPeriodMs;
                }

                double lowGain;
                if (control.GetDoubleValueForArgument(LowGainArgument, out lowGain))
                {
                    // Low is applied before high, so when the two conflict, high wins and low is
                    // moved to keep the 1 dB gap.
                    this.programme.LowGain = (float)lowGain;
                }

                double highGain;
                if (control.GetDoubleValueForArgument(HighGainArgument, out highGain))
                {
                    this.programme.HighGain = (float)highGain;
                }

                // Start is called after every setting is applied, because SweepDurationMs throws
                // once the timer is running.
                this.programme.Start();
            }
        }

        /// <summary>
        /// Gets the devices named by the user, or all stage box devices if none are named.
        /// </summary>
        /// <param name="userArguments">
        /// The user arguments.
        /// </param>
        /// <returns>
        /// The <see cref="NodeStream"/>.
        /// </returns>
        private NodeStream[] GetDevicesToUse(UserArgumentValues userArguments)
        {
            string inputDeviceNames;
            if (!userArguments.GetValueForArgument(DevicesArgument, out inputDeviceNames))
            {
                return this.StageBoxDevices.ToArray();
            }

            // Split always returns at least one element, so the empty check below cannot fire. An
            // empty input gives one empty name, which matches no device.
            var inputDevicesToUse = inputDeviceNames.Split(',').Select(deviceName => deviceName.Trim(' ')).ToArray();
            if (inputDevicesToUse.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", inputDevicesToUse.AsString(false, true, " "));

            // Unknown names are dropped; if none match, nothing is returned. A name given twice
            // selects the same device twice.
            var devices = inputDevicesToUse.Select(this.FindDeviceByName).WhereNotNull().ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return devices;
        }

        /// <summary>
        /// Gets a dante stage box device which has a specified label.
        /// </summary>
        /// <param name="deviceName">
        /// Name of the device.
        /// </param>
        /// <returns>
        /// A NodeStream if found otherwise <c>null</c>
        /// </returns>
        private NodeStream FindDeviceByName(string deviceName)
        {
            // An exact, case-sensitive match on the name; if several devices share a name, the
            // first one wins.
            return this.StageBoxDevices.FirstOrDefault(device => device.Name == deviceName);
        }
    }
}
