/*
 * A mandatory argument definition shown as <name>: it takes the first remaining token as its value
 * and prints a usage error when none is left.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
  public class PackageInfo : PartitionDesigner {
    public PackageInfo (string name, string help, params object[] fmtargs)
    : base (name, string.Format (help, fmtargs)) { }

    internal override bool CopyAddin (List<string> args,
                                      List<string> usedArgs,
                                      Dictionary<string, string> foundArgs) {
      if (args.Count == 0) {
        System.Console.WriteLine (
          " Usage error: no value provided for mandatory argument '{0}'", Name);

        return false;
      }

      var arg_value = args[0];
      foundArgs.Add (Name, arg_value);
      // Remove deletes the first equal entry, which is args[0] itself.
      args.Remove (arg_value);
      return true;
    }

    public override string ToString () { return string.Format ("<{0}>", Name); }
  }
}
