/*
 * Declares a single factory method that builds a CmdBase command.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    public interface IDeviceCommand
    {
        CmdBase BuildCmd();
    }
}
