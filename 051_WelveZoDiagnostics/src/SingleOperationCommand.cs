/*
 * Abstract base for commands built on Command whose BuildCmd is not supported; reading it throws
 * NotSupportedException.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;

namespace PRIRORA.WelveZo.Diagnostics
{
  internal abstract class SingleOperationCommand : Command
  {
    /// <summary>
    /// Does nothing.
    /// </summary>
    protected SingleOperationCommand()
    {
    }

    public override CmdBase BuildCmd
    {
      get { throw new NotSupportedException(); }
    }
  }

}
