/*
 * One interface exposes a command level; the other exposes a single command.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.Blacklight.GenericControl.Diagnostics {
    public interface IProvidesBlacklightCmdLevel {
        CmdLevel CmdLevel { get; }
    }

    public interface IBlacklightDiagnostic {
        CmdBase Cmd { get; }
    }
}
