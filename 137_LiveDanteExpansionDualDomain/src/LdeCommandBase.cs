/*
 * Abstract ICommand base whose explicitly implemented Cmd getter throws NotSupportedException
 * every time it is read.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

namespace LiveDanteExpansion.DualDomain {
  abstract class LdeCommandBase : ICommand {
    protected LdeCommandBase() {  }

    CmdBase ICommand.Cmd {
      get { throw new NotSupportedException(); }
    }
  }
}
