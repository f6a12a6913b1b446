namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo.Diagnostics;

    /// <summary> Base command to be invoked by user.  Base provides common message factory. </summary>
    internal abstract class SymbolDictionary : Command
    {
        /// <summary> The <see cref="CmdBase"/> of the command instance. Cmd defined with common factory. </summary>
        public override CmdBase BuildCmd => throw new NotSupportedException();
    }
}
