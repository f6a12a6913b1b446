/*
 * Abstract base for console IO commands; reading Cmd through the interface always throws.
 */
#region ' Headers '

using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;

#endregion

namespace PRIRORA.ConsoleIO
{
  internal abstract class PaneDictionary : IConsoleIOCommand
  {
    protected PaneDictionary() {}

    CmdBase IConsoleIOCommand.Cmd { get { throw new System.NotSupportedException(); } }
  }
}
