/*
 * Contract for diagnostic commands, each exposing its command definition through Cmd.
 */
namespace PRIRORA.DspIO.Diagnostics
{
    using PRIRORA.CmdInterp;

    public interface ICommand
    {
        CmdBase Cmd { get; }
    }
}
