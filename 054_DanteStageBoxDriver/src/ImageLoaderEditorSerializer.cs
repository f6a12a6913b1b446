using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;

using DanteStageBox.Driver;

using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Add commands to control this DLL through the console.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class ImageLoaderEditorSerializer : ICommand
    {
        #region Private Fields

        /// <summary>Cmd token that invokes this cmd.</summary>
        private const string CmdToken = "AUTOGAIN";
        /// <summary>Name, from CmdBase.</summary>
        private const string CmdName = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        /// <summary>Switch arg's token that names Diag Service device names.</summary>
        private const string DevicesArg = "Devices";
        /// <summary>Switch arg's token for the stop cmd.</summary>
        private const string StopArg = "Stop";
        /// <summary>Switch ararg token for duration.</summary>
        private const string DurationArg = "Sweep duration ms";
        /// <summary>Switch arg token for the number of chages in a sweep.</summary>
        private const string StepsArg = "TX period";
        /// <summary>Switch arg token for minimum gain.</summary>
        private const string LowGainArg = "Low gain";
        /// <summary>Switch arg token for maximum gain.</summary>
        private const string HighGainArg = "High gain";
        /// <summary>Programme currently under way, if any.</summary>
        private BuilderEditorSerializer programme;

        #endregion

        #region ICommand Members
        /// <summary> Add my cmd to a supplied level </summary>
        /// <param name="level"> Level to add to</param>
        public void AddToLevel(CmdLevel level)
        {
            // The single-letter switches are s, d, c, l and h. Devices is an optional positional
            // argument.
            level.AddCmd(new Cmd(CmdToken, CmdName, this.Execute,
                new OptionalArgument(DevicesArg, "Names of Stagebox devices whose gains are to be automated."),
                new SwitchArgument('s', StopArg, "Stops any programme currently running."),
                new SwitchValueArgument('d', DurationArg, "Duration, in ms, of each complete gain sweep."),
                new SwitchValueArgument('c', StepsArg, "Number of steps during a sweep."),
                new SwitchValueArgument('l', LowGainArg, "Low gain, in dB, to start each sweep at."),
                new SwitchValueArgument('h', HighGainArg, "High gain, in dB, to sweep to and back down from.")
            ));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the preamps from the list of devices.
        /// </summary>
        private IEnumerable<ContextFactoryEditorSerializer> StageBoxes =>
            DanteDevicesHost.Instance.HostedDevices.OfType<ContextFactoryEditorSerializer>();
        /// <summary>
        /// Handle the command invokation.
        /// </summary>
        /// <param name="args">Parsed command line arguments.</param>
        private void Execute(UserArgumentValues args)
        {
            // Stop takes priority, and any other arguments given with it are ignored.
            if (args.ArgumentIsPresent(StopArg))
            {
                this.Stop();
                return;
            }

            // Only one programme runs at a time. Stop must be used before starting another.
            if (this.programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            var devices = this.GetDevices(args);
            if (devices == null)
            {
                return;
            }

            Console.WriteLine("Using devices: {0}", devices.Select(device => device.Name)
                .AsString(false, true, " "));

            // Created before the options are applied. Each setter that is given an option
            // overrides a default.
            this.programme = new BuilderEditorSerializer(devices);

            int duration;
            if (args.GetInt32ValueForArgument(DurationArg, out duration) && duration >= 0)
            {
                this.programme.AllocateEditor = (uint)duration;
            }
            int steps;
            if (args.GetInt32ValueForArgument(StepsArg, out steps) && steps >= 0)
            {
                this.programme.LoadAssistant = (uint)steps;
            }
            double low;
            // Low is applied before high, so the high setter has the last word. For example, -l 5
            // -h 3 ends with low 2 and high 3.
            if (args.GetDoubleValueForArgument(LowGainArg, out low))
            {
                this.programme.SelectProject = (float)low;
            }
            double high;
            if (args.GetDoubleValueForArgument(HighGainArg, out high))
            {
                this.programme.QuoteTreeNode = (float)high;
            }

            // The programme is kept in this field until Stop clears it.
            this.programme.OrderAssistant();
        }
        /// <summary>
        /// Stop a programme which is currently under way.
        /// </summary>
        private void Stop()
        {
            if (this.programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }
            this.programme.CloseRegistry();
            this.programme.Dispose();
            this.programme = null;
            Console.WriteLine("Programme stopped.");
        }
        private ContextFactoryEditorSerializer[] GetDevices(UserArgumentValues args)
        {
            string names;
            if (!args.GetValueForArgument(DevicesArg, out names))
            {
                // With no device names given, every hosted stage box is used.
                return this.StageBoxes.ToArray();
            }

            // Names are separated by commas, and spaces around each name are trimmed.
            var deviceNames = names.Split(',')
                .Select(s => s.Trim(' '))
                .ToArray();

            if (deviceNames.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", deviceNames.AsString(false, true, " "));

            // Names that match no stage box are dropped; if none match, nothing is returned.
            var devices = deviceNames.Select(this.FindDevice)
                .WhereNotNull()
                .ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }

            return devices;
        }
        private ContextFactoryEditorSerializer FindDevice(string name)
        {
            // Matching is exact and case sensitive. When names are duplicated, the first device
            // found wins.
            return this.StageBoxes.FirstOrDefault(device => device.Name == name);
        }
        #endregion
    }
}
