/*
 * Base for argument definitions: CopyAddin moves values from args into foundArgs keyed by Name and
 * returns false on a usage error, while BatchBuildActivator renders one aligned help line.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
  public abstract class PartitionDesigner {
    internal abstract bool CopyAddin (List<String> args,
                                      List<String> usedArgs,
                                      Dictionary<String, String> foundArgs);

    protected PartitionDesigner (String name, String help) {
      Name = name;
      Help = help;
    }

    public String Name { get; private set; }
    public String Help { get; private set; }

    public override String ToString () { return Name; }

    public virtual String BatchBuildActivator (int width) {
      // Uses the subclass's ToString, so any brackets count toward the padding width.
      String bracketed_name = ToString ();
      String spaces = new String (' ', width - bracketed_name.Length);
      return String.Format (" {0}{1}\t{2}", bracketed_name, spaces, Help);
    }
  }
}
