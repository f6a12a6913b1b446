namespace PRIRORA.DspIO.Diagnostics
{
    using CmdInterp;

    /// <summary>
    /// Exported implementations expose one interpreter command each.
    /// </summary>
    public interface ICommand
    {
        CmdBase Cmd { get; }
    }
}
