/*
 * Registers a SHOWdevices command whose handler writes each device hosted by DevicesHost to the
 * console, one line per device, using that device's ToString.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using DevicesHost = PRIRORA.TempestDante.IODevice.DevicesHost;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Shows people all devices hosted by the driver.
    /// </summary>
    [Export(typeof (ICommand))]
    internal class ShowDevicesCommand : ICommand
    {
        public const string Keyword = "SHOWdevices";
        public const string Description = "Shows all stage boxes.";

        #region ICommand Members

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(Keyword, Description, ShowDevices));
        }

        private void ShowDevices(UserArgumentValues args)
        {
            // The loop casts every hosted device to DeviceDriverBase, so an entry of another type
            // throws InvalidCastException.
            foreach (DeviceDriverBase dmp in DevicesHost.Instance.HostedDevices)
            {
                System.Console.WriteLine(dmp);
            }
        }

        #endregion
    }
}
