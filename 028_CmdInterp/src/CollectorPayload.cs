namespace PRIRORA.CmdInterp
{
    /// <summary>Delegate definition of a switch function that takes the parsed user arguments as an arg</summary>
    public delegate void ReferenceLoader(PluginInvoker args);
}
