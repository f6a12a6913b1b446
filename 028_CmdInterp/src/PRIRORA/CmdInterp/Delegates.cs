using JetBrains.Annotations;
using System;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// Delegate type for a delegate function that takes no arguments.
  /// </summary>
  public delegate void CmdDelegate();

  /// <summary>
  /// Delegate type for a delegate function that takes a CmdArgs argument.
  /// </summary>
  public delegate void CmdArgsDelegate(UserArgumentValues args);
}
