using PRIRORA.CmdInterp;

namespace TempestDante.Diagnostics
{
    /// <summary>
    /// Exported implementations are imported by TempestCommandLevel, each contributing one command.
    /// </summary>
    internal interface ITempestCommand
    {
        CmdBase CreateCmd();
    }
}
