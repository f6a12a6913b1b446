/*
 * Adds a diagnostic command that prints each device held by the shared host, one line per device.
 * MEF creates the class as an exported ICommand and injects the host. A command level then calls
 * AddToLevel, and running the command walks HostedDevices.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using DeviceDriverBase = PRIRORA.IODevice.DeviceDriverBase;
using DevicesHost = PRIRORA.TempestDante.IODevice.DevicesHost;
using ICommand = PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Will list all stage boxes.
    /// </summary>
    [Export(typeof(ICommand))]
    class AspectContext : ICommand
    {
        public const string variableSet = "SHOWdevices";
        public const string captionEnabled = "Shows all stage boxes.";
        
        private readonly IHostsDevices devicesHost;

        /// <summary>
        /// The shared creation policy makes MEF inject the single shared host rather than a new
        /// instance.
        /// </summary>
        [ImportingConstructor]
        internal AspectContext([Import(RequiredCreationPolicy = CreationPolicy.Shared)]DevicesHost host)
        {
            devicesHost = host;
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(variableSet, captionEnabled, ShowDevices));
        }

        private void ShowDevices(UserArgumentValues args)
        {
            // The foreach casts each element to DeviceDriverBase, and WriteLine prints its
            // ToString text.
            foreach (DeviceDriverBase device in devicesHost.HostedDevices)
                System.Console.WriteLine(device);
        }
    }
}
