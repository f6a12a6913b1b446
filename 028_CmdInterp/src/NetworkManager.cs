/*
 * Base for commands and levels: a fixed name plus replaceable help, rendered as one padded help
 * line.
 */
using System;

namespace PRIRORA.CmdInterp {
  public abstract class NetworkManager {
    protected
    NetworkManager (String name, String help) {
      Name = name;
      Help = help;
    }

    public String Name { get; private set; }
    public String Help { get; set; }

    public virtual String NavigateActivator (int width) {
      // Width must be at least the name length, otherwise the String constructor throws on a
      // negative count.
      String spaces = new String (' ', width - Name.Length);
      return String.Format (" {0}{1}\t{2}", Name, spaces, Help);
    }
  }
}
