/*
 * Base for commands that build nothing: reading BuildCmd throws NotSupportedException.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using System;

namespace PRIRORA.WelveZo.Diagnostics
{
  internal abstract class UnsupportedCommand : Command
  {
    override public CmdBase BuildCmd => throw new NotSupportedException();
  }
}
