/*
 * Adds a SHOWdevices command that prints every device held by the shared DevicesHost, one per
 * line, using each device's ToString.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
  [Export(typeof(ICommand))]
  internal class DevicesListCommand
    : ICommand
  {
    // Command names and usage text
    public const string CommandName = "SHOWdevices";
    public const string CommandHelp = "Shows all stage boxes.";

    private readonly IHostsDevices m_hostedDevices;

    /// <summary>
    /// The import asks for the Shared creation policy, so MEF supplies the shared host instance and
    /// not a private copy.
    /// </summary>
    [ImportingConstructor]
    internal DevicesListCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]PRIRORA.TempestDante.IODevice.DevicesHost hostedDevices)
    {
      m_hostedDevices = hostedDevices;
    }

    // Add all commands to this level
    public void AddToLevel(CmdLevel level)
    {
      level.AddCmd(new Cmd(CommandName, CommandHelp, DisplayDevicesCommand));
    }

    private void DisplayDevicesCommand(UserArgumentValues argValues)
    {
      // If the host holds no devices, nothing is printed.
      foreach (var device in m_hostedDevices.HostedDevices)
        System.Console.WriteLine(device);
    }

  }
}
