namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Defines a method signature for an Action without any
    /// parameters.
    /// </summary>
    /// <remarks>Deliegte are not replaced with Action or Func 100% of the time.
    /// They add clarity to mandated code.</remarks>
    public delegate void ActionTree();
}
