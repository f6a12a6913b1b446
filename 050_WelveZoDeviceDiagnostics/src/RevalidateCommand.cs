/*
 * Defines the REVALIDATE console command, which is exported as a Command, for every RenraTroDevice
 * in the registry. The optional argument narrows the set to devices whose name contains the given
 * fragment, ignoring case. Each selected device gets a warning trace event and a console line,
 * then is invalidated and validated again. A failure in either step is reported, and validation is
 * skipped when invalidation fails.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RevalidateCommand: Command
    {
        #region constants
        /// <summary>
        /// The same constant declares the argument and looks up its value, so the two always match.
        /// </summary>
        private const String DeviceNameArgument = "device name";
        #endregion

        #region Command functions

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("REVALIDATE", "Revalidates device(s) by requesting a bulk status update.",
                               Revalidate,
                               new OptionalArgument(DeviceNameArgument, "Device name fragment to filter results by (case insensitive).")
                        );
            }	
        }

        void Revalidate(UserArgumentValues args)
        {
            string nameFilter;
            var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>();

            if (args.GetValueForArgument(DeviceNameArgument, out nameFilter))
            {
                // The match ignores case, so "mix" selects "Mixer-2". ToArray fixes the filtered
                // set before any device is touched.
                devices = devices.Where (d => d.Name.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            }

            foreach (var device in devices)
            {
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);
                var state = device.State;

                // Validate is attempted only after Invalidate succeeds, so at most one failure
                // message is printed per device.
                if (state.Invalidate() == false)
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                }
                else if (state.Validate(false) == false)
                {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
        #endregion
    }
}
