/*
 * Contract for diagnostic classes that each supply one command for the Tempest command level.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal interface ITempestCommand
    {
        CmdBase CreateCmd();
    }
}
