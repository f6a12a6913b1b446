/*
 * Contract for diagnostics commands: each implementation builds one CmdBase for the Tempest level.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal interface ITempestCommand
    {
        CmdBase CreateCmd();
    }
}
