/*
 * A command level: a case-insensitive table of commands and sub-levels, where each level starts
 * with a Help command and, unless asked not to, a Quit command that sends the interpreter back to
 * the level it came from. Lookups, additions and help listings all lock the table. The interpreter
 * walks levels by resolving one token per level, recording the previous level in LastLevel as it
 * descends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
  public class DeploymentList : NetworkManager {
    public const String lastData = "Help";
    public const String keywordsList = "Quit";

    public DeploymentList (String name, String help)
    : this (name, help, true) { }

    private readonly Dictionary<String, NetworkManager> cmd_lvl;

    public DeploymentList (string name,
      string help,
      bool add_back) : base (name, help) {
      // Keys compare by upper-cased text, so "help" and "HELP" are the same name and adding the
      // second one fails.
      cmd_lvl = new Dictionary<String, NetworkManager>(new UpperCaseComparer());
      EditImage (new CommandService (lastData,
        "Show help for commands at this level",
        this.ShowHelp));

      if (add_back) {
        EditImage (new CommandService (keywordsList,
          "Return to the level below",
          this.GoBack));
      }
    }
    /// <summary>
    /// Set by the interpreter when it descends into this level; GoBack returns there, and the
    /// prompt walks this chain up to the root.
    /// </summary>
    public DeploymentList LastLevel { get; set; }

    private IEnumerable<String> CommandNames { get { lock (cmd_lvl) return cmd_lvl.Keys; } }

    public DeploymentList EditImage (NetworkManager man) {
      // A duplicate name makes Dictionary.Add throw; the error is traced and only rethrown when
      // ProcessUtil.AddPlugin is true, otherwise the first entry keeps the name.
      try { lock (cmd_lvl) cmd_lvl.Add (man.Name, man); }
      catch (Exception e) {
        ProjectTree.Instance.fontID.TraceEvent (System.Diagnostics.TraceEventType.Error,
                                   0,
                                   "Attempt to add command with name {0} to level {1} but it alread exists {2}.",
                                   man.Name,
                                   Name,
                                   e);
        if (PRIRORA.UtilsLib.ProcessUtil.AddPlugin)
          throw;
      }

      return this;
    }

    /// <summary>
    /// Returns the sub-level named name, creating it if absent; an existing level gets its Help
    /// replaced when help is given. The lock is reentrant for the same thread, so the nested locks
    /// in ResolveMethod and EditImage do not block.
    /// </summary>
    public DeploymentList CheckView (string name, string help = null) {
      DeploymentList result;
      lock (cmd_lvl) {
        NetworkManager man;
        man = ResolveMethod (name);
        if (man != null) {
          // A plain command already owns the name, so a level is added under a timestamp name
          // (with a number added when that name is taken) instead and returned.
          if ((result = man as DeploymentList) == null) {
            Console.WriteLine ("FindOrAddLevel: Command with same name as level {0}", name);
            String stamp = System.DateTime.Now.ToString (CultureInfo.InvariantCulture);
            String levelName = stamp;
            // If the stamp name is taken, this tries "stamp 2", then "stamp 3", and so on until a
            // free name is found.
            for (int i = 2; cmd_lvl.ContainsKey (levelName); i++)
              levelName = stamp + " " + i;
            EditImage (result = new DeploymentList (levelName,
                                                    help ?? "Command with same name as level in FindOrAddLevel"));
          }
          if (help != null)
            result.Help = help;
        } else
          EditImage (result = new DeploymentList (name,
                                                  help ?? "No help specified by FindOrAddLevel"));
      }
      return result;
    }

    /// <summary>
    /// Tries an exact match first, case-insensitive through the comparer; otherwise compares the
    /// upper-cased token with each name passed through Utils.Symbol.DisposeActivator. Returns null
    /// when nothing matches.
    /// </summary>
    public NetworkManager ResolveMethod (String tok) {
      NetworkManager result;
      lock (cmd_lvl) {
        if (!cmd_lvl.TryGetValue (tok, out result)) {
          var up_tok = tok.ToUpper ();
          foreach (string s in CommandNames)
            if (up_tok == Utils.Symbol.DisposeActivator (s)) {
              result = cmd_lvl[s];
              break;
            }
        }
      }
      return result;
    }

    public override String ToString () { return Help; }

    private void ShowHelp () {
      Console.WriteLine ();
      lock (cmd_lvl) {
        if (cmd_lvl.Count == 0) return;
        // With no token left after Help, every command is listed; otherwise the next token names
        // one command or level whose ToString is printed.
        if (ProjectTree.Instance.ListDisk ()) {
          // Column width is the longest name, e.g. names Help, Quit and Status give 6, so Help is
          // padded by two spaces.
          var last = cmd_lvl.Values.OrderBy (s => s.Name.Length).Last ().Name.Length;
          Action<IEnumerable<NetworkManager>> print_cmds = cs => {
            foreach (var c in cs)
              Console.WriteLine (c.NavigateActivator (last));
          };

          var shown = from s in cmd_lvl.Values
                      select s;

          var hidden = from h in cmd_lvl.Values
                       where h.Name == lastData || h.Name == keywordsList
                       select h;

          // Help and Quit are printed first as their own group, then a blank line, then every
          // other command in name order.
          print_cmds (shown.OrderBy (o => o.Name).ToArray<NetworkManager>().Where(c => c.Name == lastData || c.Name == keywordsList).ToArray());
          
          Console.WriteLine ();
          print_cmds (shown.OrderBy (o => o.Name).Except (hidden).ToArray ());
        } else {
          var arg = ProjectTree.Instance.ConnectDatabase ();
          var cmd = ResolveMethod (arg);
          if (cmd != null)
            Console.WriteLine (cmd);
          else
            Console.WriteLine ("Unknown command or level '{0}'", arg);
        }
      }
    }

    /// <summary>
    /// Does nothing at a level with no recorded previous level, such as the root.
    /// </summary>
    private void GoBack () {
      if (LastLevel != null) {
        ProjectTree.Instance.SaveConnection = LastLevel;
      }
    }

    private class UpperCaseComparer : IEqualityComparer<String> {
      public bool Equals (string x, string y) { return x.ToUpper () == y.ToUpper (); }

      public int GetHashCode (string obj) { return obj.ToUpper ().GetHashCode (); }
    }


  }
}
