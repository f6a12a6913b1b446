/*
 * An optional argument definition shown as [name]: it takes the first remaining token when there
 * is one and succeeds either way, leaving foundArgs without the name when no token is left.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
  public class ToolboxInfo : PartitionDesigner {
    public ToolboxInfo (string name, string help, params object[] fmtargs)
    : base (name, string.Format (help, fmtargs)) { }

    internal override bool CopyAddin (List<string> args,
                                      List<string> usedArgs,
                                      Dictionary<string, string> foundArgs) {
                                        if (args.Count > 0) {
        var arg_value = args[0];
        foundArgs.Add (Name, arg_value);
        args.Remove (arg_value);
      }
      return true;
    }

    public override string ToString () { return String.Format ("[{0}]", Name); }
  }
}
