using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;

using PRIRORA.DanteStageBox.Driver.Diagnostics;

using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Shows all devices (stage box IO and otherwise)
    /// </summary>
    [Export(typeof(ICommand))]
    internal class DeploymentServiceEditorSerializer : ICommand
    {
        /// <summary>Cmd token that invokes this cmd.</summary>
        public const string wrapperTokenAndcancelAvailable = "SHOWdevices";
        /// <summary>Name, from CmdBase.</summary>
        public const string nameInitializedAndcancelAvailable = "Shows all stage boxes.";

        /// <summary>Add my cmd to a supplied level</summary>
        /// <param name="level">Level to add to</param>
        public void AddToLevel(CmdLevel level)
        {
            // ShowDevices is bound here. The command token and description are the public
            // constants above.
            level.AddCmd(new Cmd(wrapperTokenAndcancelAvailable, nameInitializedAndcancelAvailable, ShowDevices));
        }

        private void ShowDevices(UserArgumentValues args)
        {
            // Lists every hosted device, stage box or not, one per line, using the device's
            // ToString.
            foreach (var device in DanteDevicesHost.Instance.HostedDevices)
            {
                Console.WriteLine(device);
            }
        }
    }
}
