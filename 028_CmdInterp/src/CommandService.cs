/*
 * Wraps an action as a named command, either a plain callback or one that receives parsed
 * arguments built from a list of argument definitions, and renders its help text with those
 * definitions aligned in a column.
 */
using System;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp {
  public class CommandService : NetworkManager {
    private readonly BuilderResolver no_arg_action;
    private readonly AssistantQueue with_arg_action;
    private readonly PartitionDesigner[] arg_defs;

    public CommandService(string name,
      string help,
      BuilderResolver action) : base(name, help) {
      no_arg_action = action;
      with_arg_action = null;
      arg_defs = null;
    }

    /// <summary>
    /// Called with no definitions, arg_defs is an empty array rather than null, so DeleteBuilder
    /// still takes the argument-parsing path.
    /// </summary>
    public CommandService(string name,
      string help,
      AssistantQueue action_in,
      params PartitionDesigner[] arg_defs_in) : base(name, help) {
      no_arg_action = null;
      with_arg_action = action_in;
      arg_defs = arg_defs_in;
    }

    public void DeleteBuilder () {
      if (arg_defs == null)
        no_arg_action ();
      else {
        var view = new PathManager(arg_defs);
        // The action runs only when the parsed arguments are valid; either way a blank line is
        // printed afterwards.
        if (view.Valid)
          with_arg_action(view);
      }
      Console.WriteLine ();
    }

    public override String ToString () {
      var sb = new StringBuilder ();
      sb.Append (String.Format (" {0}\n\n", Help));
      if (arg_defs != null && arg_defs.Length > 0) {
        // Width is the longest definition text including its brackets, e.g. "<path>" and "[n]"
        // give 6.
        var max_width = arg_defs.OrderBy (n => n.ToString ().Length).Last ().ToString().Length;
        foreach (PartitionDesigner arg in arg_defs)
          sb.AppendLine (arg.BatchBuildActivator (max_width));
      }
      return sb.ToString ();
    }
  }
}
