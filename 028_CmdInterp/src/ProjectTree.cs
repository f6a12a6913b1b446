/*
 * Runs the interactive command interpreter as a singleton: it reads lines from the console or from
 * batch files, splits each into space-separated tokens, walks from the current level through any
 * named sub-levels, and calls the command it finds. The token list and read position are shared
 * state, so a command's action pulls its own arguments through the getter methods, each consuming
 * tokens after the command name, and tokens left unread are reported afterwards. Naming a level
 * moves the current level there, and Quit restores the level recorded in LastLevel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
  public class ProjectTree : PRIRORA.UtilsLib.Singleton<ProjectTree> {
    private const String batch_cmd = "BATCH";
    private const String priority_cmd = "PRIORITY";

    private TextWriter cmd_file;

    public readonly System.Diagnostics.TraceSource fontID = new System.Diagnostics.TraceSource ("PRIRORA.Interp");

    /// <summary>
    /// The root is built without Quit, since there is no level to go back to.
    /// </summary>
    private readonly DeploymentList root = new DeploymentList ("ROOT", "The root level", false);

    /// <summary>
    /// Prefix written before the prompt and before error messages; it is set through ReduceDomain
    /// or CheckAction.
    /// </summary>
    private string text = "";

    /// <summary>
    /// Tokens of the line being interpreted and the index of the next unread one; both are replaced
    /// by every call to Interpret, including the nested calls a batch file makes.
    /// </summary>
    private List<String> tokens;
    private int tok_index;
    private DeploymentList current;
    private bool running = true;

    public ProjectTree () {
      SaveConnection = root;
      ToggleTemplate (new CommandService (batch_cmd,
                                         "<file path> Load and run a batch file.",
                                         this.BatchCmd));
      ToggleTemplate (new CommandService (priority_cmd,
                                         "<Priority> Set the priority of the command interpreter",
                                         this.PriorityCmd));
    }
    ~ProjectTree () {
      fontID.Flush();
      fontID.Close();
    }
    public void BatchBuildPane () {
      try {
        ToggleTemplate (new CommandService ("EXIT",
                                                 "Exit the interpreter.",
                                                 this.ExitCmd));
      } catch (ArgumentException e) {
        throw new InvalidOperationException ("Exit command has already been added", e);
      }
    }

    public string ReduceDomain {
      get { return text; }
      set { text = value; }
    }
        
    public DeploymentList SaveConnection {
      get { return current; }
      internal set { current = value; }
    }

    public void CheckAction (String str) { ReduceDomain = str; }

    /// <summary>
    /// Once set, every non-empty line interpreted, from the console or a batch file, is also
    /// written to outfile.
    /// </summary>
    public void PublishProcess (TextWriter outfile) {
      cmd_file = outfile;
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Verbose, 0, "SetWriter called with {0}", outfile.ToString ());
    }

    public void ToggleTemplate (NetworkManager man) {
      root.EditImage (man);
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Information,
        0,
        "Command {0} has been added", man.Name);
    }

    /// <summary>
    /// Finds or creates a level directly under the root.
    /// </summary>
    public DeploymentList UpdateCommand (string name, string help = null) {
      return root.CheckView (name, help);
    }

    public void FindDrive (CommandService serv) {
      throw new NotSupportedException ("removal of commands is not supported yet");
    }

    /// <summary>
    /// Consumes every remaining token joined by single spaces, e.g. tokens a and b give "a b";
    /// repeated spaces in the input are lost because Interpret drops empty entries. Throws when no
    /// token is left.
    /// </summary>
    public String SortConfig () {
      if (tok_index < tokens.Count) {
        var rest_of_line = new StringBuilder ();

        while (tok_index < tokens.Count) {
          rest_of_line.Append (tokens[tok_index++]);
          if (tok_index < tokens.Count)
            rest_of_line.Append (' ');
        }

        var result = rest_of_line.ToString ();
        fontID.TraceEvent (System.Diagnostics.TraceEventType.Information,
                         0,
                         "RestOfLine returns \"{0}\"", result);
        return result;
      }

      fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Argument expected.");
      throw new ApplicationException ("Argument expected.");
    }

    /// <summary>
    /// Out-parameter form of the integer getter; result is 0 when the exception is thrown.
    /// Convert.ToInt32 throws on a non-numeric token, which Interpret prints as a system exception.
    /// </summary>
    public void TestPane (out int result) {
      if (tok_index < tokens.Count) {
          var arg = tokens[tok_index]; tok_index++;
        result = Convert.ToInt32 (arg);
        fontID.TraceInformation ("GetInt has set the out var to be {0}", result);
      } else {
        result = 0;
        fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Integer argument expected.");
        throw new PRIRORA.CmdInterp.InterpArgumentException ("Integer argument expected.");
      }
    }
    public int TestPane () {
      if (tok_index < tokens.Count) {
          var arg = tokens[tok_index]; tok_index++;
        var result = Convert.ToInt32 (arg);
        fontID.TraceInformation ("GetInt returns {0}", result);
        return result;
      }

      fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Integer argument expected.");
      throw new PRIRORA.CmdInterp.InterpArgumentException ("Integer argument expected.");
    }


    public double AttachFunction () {
      if (tok_index < tokens.Count) {
          var arg = tokens[tok_index]; tok_index++;
        var result = Convert.ToDouble (arg);
        fontID.TraceInformation ("GetDouble returns {0}", result);
        return result;
      }

      fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Double argument expected.");
      throw new PRIRORA.CmdInterp.InterpArgumentException ("Double argument expected.");
    }

    /// <summary>
    /// A token that begins with a double quote is joined to the following tokens by single spaces,
    /// up to one that ends with a quote, and the outer quotes are trimmed; e.g. tokens "my and
    /// file.txt" return my file.txt.
    /// </summary>
    public string ConnectDatabase () {
      if (tok_index < tokens.Count) {
        var arg = new StringBuilder (tokens[tok_index++]);

        if (tokens[tok_index - 1].StartsWith("\"")) {
          while (tok_index < tokens.Count) {
          arg.Append (' ');
          arg.Append (tokens[tok_index]);
            if (tokens[tok_index++].EndsWith (@"""")) break;
          }
        }

        fontID.TraceInformation ("GetToken returns {0}", arg.ToString ());
        return arg.ToString ().Trim ('"');
      }

      fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Argument expected.");
      throw new PRIRORA.CmdInterp.InterpArgumentException ("String argument expected.");
    }

    /// <summary>
    /// Accepts t, true, f or false in any letter case; anything else throws.
    /// </summary>
    public bool ClearConfig () {
      var arg = ConnectDatabase ().ToUpper ();
      if (arg == "T" || arg == "TRUE") return true;
      if (arg == "F" || arg == "FALSE") return false;
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
      throw new PRIRORA.CmdInterp.InterpArgumentException ("Boolean argument expected (t, true, f, false - something like that).");
    }

    /// <summary>
    /// True once every token of the line has been consumed; ShowHelp uses this to tell a bare Help
    /// from Help followed by a name.
    /// </summary>
    public bool ListDisk () { return tok_index >= tokens.Count; }

    /// <summary>
    /// The optional file runs first as a quoted BATCH line, so a path with spaces survives
    /// tokenizing. The loop ends at end of console input or once Running turns false; exceptions
    /// escaping Interpret are traced and rethrown only when ProcessUtil.AddPlugin is true.
    /// </summary>
    public void QuoteAssembly (String file = null) {
      try {
        if (!String.IsNullOrEmpty (file)) {
          Interpret (batch_cmd + " \"" + file + "\"");
        }

        while (Running) {
          PrintPrompt ();
          String line = Console.ReadLine ();
          if (line == null) break;
          Interpret (line);
        }
      }
      catch (Exception e) {
        fontID.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Unhandled exception: {0}", e);
        if (PRIRORA.UtilsLib.ProcessUtil.AddPlugin) throw;
      }
    }

    /// <summary>
    /// The loop stops after the current line finishes.
    /// </summary>
    public void AllocateAddin () {
      running = false;
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
    }

    private void Interpret (String str) {
      if (cmd_file != null && str.Length > 0)
        cmd_file.WriteLine (str);

      tokens = new List<String> (str.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
      // Token 0 is the command or level name, so argument reading starts at 1.
      tok_index = 1;
      var tok = tokens.Count > 0 ? tokens[0] : "";

      var found_command = false;

      try {
        var man = SaveConnection.ResolveMethod (tok);

        CommandService cmd;
        // Each level token moves SaveConnection into that level, records where it came from, and
        // resolves the next token there; e.g. "DB TABLES LIST x" enters DB, then TABLES, then runs
        // LIST with x as its argument. A line that names only a level leaves the interpreter at
        // that level.
        while ((cmd = man as CommandService) == null && man != null) {
          var dl = man as DeploymentList;
          if (dl != null) {
            dl.LastLevel = SaveConnection;
            SaveConnection = dl;
            // Marks that the line named something, so ending on a level or on an unknown token
            // inside one prints no "Could not find" message.
            found_command = true;
            if (tokens.Count > tok_index) {
              tok = tokens[tok_index++];
              man = SaveConnection.ResolveMethod (tok);
            } else man = null;
          } else {
            man = null;
            Console.WriteLine ("Unexpected error in command structure!");
          }
        }

        if (cmd != null) {
          // Exceptions from the action are printed rather than rethrown, so one bad line does not
          // end the loop.
          try {
            cmd.DeleteBuilder ();
            // Tokens the command did not consume are reported after it runs.
            if (tok_index < tokens.Count)
              Console.WriteLine ("{0} Unexpected argument{1}.", text, tokens.Count - tok_index > 1 ? "s" : "");
          }
          catch (PRIRORA.CmdInterp.InterpArgumentException e) { Console.WriteLine (e.Message); }
          catch (ApplicationException e) {
            Console.WriteLine ("{0} Application exception calling command:", text);
            Console.WriteLine ("{0}", e);
          }
          catch (Exception e) {
            Console.WriteLine ("{0} System exception calling command:", text);
            Console.WriteLine ("{0}", e);
          }
        } else {
          if (!found_command && str != "") {
          Console.WriteLine ("{0} Could not find command \"{1}\".", text, str);
            fontID.TraceEvent (System.Diagnostics.TraceEventType.Information,
                             0,
                             "Could not find command {0}.", str);
          }
        }
      }
      catch (KeyNotFoundException) {
        if (str != "") {
          Console.WriteLine ("{0} Failed finding command \"{1}\"!", text, str);
          fontID.TraceEvent (System.Diagnostics.TraceEventType.Information,
                           0,
                           "Failed finding command {0}!", str);
        }
      }
    }

    private void PrintPrompt () {
      Console.Write (text);
      var st = new Stack<DeploymentList> ();
      // With levels ROOT, DB and TABLES and TABLES current, the stack holds TABLES, DB, ROOT;
      // popping ROOT leaves DB then TABLES, so the prompt is the prefix followed by ".DB.TABLES:
      // ".
      for (DeploymentList dl = SaveConnection; dl != null; dl = dl.LastLevel) st.Push (dl);
      st.Pop ();
      foreach (DeploymentList dl in st) Console.Write ('.' + dl.Name);
      Console.Write (": ");
    }

    /// <summary>
    /// Lines starting with # are skipped. Running is checked before each line, so an EXIT inside
    /// the file stops it along with any remaining batch work. l_no counts lines so that an
    /// exception, which abandons the rest of the file, is reported with its line number.
    /// </summary>
    private void RunBatchFile (String strFile) {
      if (!Running) return;
      Console.WriteLine ("Running batch file \"{0}\":", strFile);

      var l_no = 1;
      try {
        using (var sr = File.OpenText (strFile)) {
          String line;
          while (Running && (line = sr.ReadLine ()) != null) {
            if (!line.StartsWith ("#")) Interpret (line);
            l_no++;
          }
        }
      }
      catch (FileNotFoundException e) {
        Console.WriteLine ("Encountered opening file {0}: {1}", strFile, e.Message);
      }
      catch (Exception e) {
        Console.WriteLine ("Encountered an error at line {0} of file {1}: {2}",
          l_no,
          strFile,
          e.Message);
      }
      Console.WriteLine ("Batch file run completed.");
    }

    /// <summary>
    /// Runs every file in the directory in the order GetFiles returns them, then recurses into each
    /// subdirectory.
    /// </summary>
    private void RunBatchDirectory (String dir) {
      if (!Running) return;
      var di = new DirectoryInfo (dir);
      foreach (var fi in di.GetFiles()) RunBatchFile (fi.FullName);
      foreach (var d in di.GetDirectories()) RunBatchDirectory (d.FullName);
    }

    private void BatchCmd () {
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Verbose, 0, "Batch command called.");
      
      string c = String.Empty;
      try {
        c = ConnectDatabase ();
      } catch (ApplicationException e) {
        Console.WriteLine ("Encountered an error with file path '{0}': {1}", c, e.Message);
        return;
      }
      // Quotes still left inside the path are removed before the file system is consulted;
      // GetAttributes throws for a missing path, and Interpret reports that.
      c = c.Replace (@"""", "");
      FileAttributes attr = System.IO.File.GetAttributes (c);
      bool isDir = (attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory;
      
      if (isDir) RunBatchDirectory (c);
      else RunBatchFile (c);
    }

    private void PriorityCmd () {
      var arg = ConnectDatabase ();
      // Enum.Parse is case-sensitive here, so the name must match a ThreadPriority member such as
      // Normal or Highest; a bad name throws, and Interpret reports it.
      var val = (ThreadPriority) Enum.Parse (typeof (ThreadPriority), arg);
      Thread.CurrentThread.Priority = val;
    }

    private void ExitCmd () {
      running = false;
      fontID.TraceEvent (System.Diagnostics.TraceEventType.Verbose, 0, "Quit command called.");
    }

    /// <summary>
    /// False after EXIT or AllocateAddin, and also whenever ProcessUtil.IncreaseLine is true.
    /// </summary>
    private bool Running { get { return running && !PRIRORA.UtilsLib.ProcessUtil.IncreaseLine; } }
  }
}
