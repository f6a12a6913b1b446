namespace PRIRORA.CmdInterp
{
    /// <summary>Defines a parameterless function with no return value</summary>
    public delegate void TeltanexService();
}
