/*
 * Base for command components whose ICommand.Cmd always throws NotSupportedException.
 */
namespace LiveDanteExpansion.DualDomain
{
  using PRIRORA.Diagnostics;

  internal abstract class LdeCommandBase : ICommand
  {
    protected LdeCommandBase() {}
    PRIRORA.CmdInterp.CmdBase ICommand.Cmd { get { throw new System.NotSupportedException(); } }
  }
}
