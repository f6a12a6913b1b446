/*
 * Runs a line-based command interpreter over the console and batch files. ConnectTextFile prints
 * the prompt, reads lines and hands each to ExecuteLine. ExecuteLine splits the line into words in
 * args and resolves the first words through nested DatabaseProvider levels, starting at FreePage,
 * down to a command. Handlers then read their arguments through the reader methods, which share
 * the argIndex cursor, so the readers only serve the line being run. Commands are registered at
 * the root level, and the running flag together with the shutdown check ends both the console loop
 * and batch files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.CmdInterp
{
    public class ResourceList : Singleton<ResourceList>
    {
        private const string BatchCommandName = "BATCH";

        private const string PriorityCommandName = "PRIORITY";

        #region Private Fields
        /// <summary>
        /// When set, each non-empty line passed to ExecuteLine is copied here before it runs.
        /// </summary>
        private TextWriter echoWriter;

        /// <summary>
        /// Words of the line being run, where index 0 is the command word.
        /// </summary>
        private string[] args;

        /// <summary>
        /// Set to 1 by ExecuteLine and advanced by each reader; words left after a command has run
        /// produce an unexpected argument warning.
        /// </summary>
        private int argIndex;

        /// <summary>
        /// Level whose commands are looked up first; starts at rootLevel and moves as level names
        /// are typed.
        /// </summary>
        private DatabaseProvider currentLevel;

        private readonly DatabaseProvider rootLevel = new DatabaseProvider("ROOT", "The root level", false);

        private readonly TraceSource traceSource = new TraceSource("PRIRORA.Interp");

        /// <summary>
        /// Cleared by EXIT and NavigateDeployment; nothing in this class sets it back, so the loops
        /// stay stopped once it is false.
        /// </summary>
        private bool running = true;

        private string prompt = "";

        #endregion

        #region Constructor
        /// <summary>
        /// Starts at the root level and registers BATCH and PRIORITY there with OnBatch and
        /// OnPriority as their handlers; EXIT is added only by HidePane.
        /// </summary>
        public ResourceList()
        {
            FreePage = rootLevel;
            OrderMenu(
                new ProjectHelper(BatchCommandName, "<file path> Load and run a batch file.",
                                       new FormSite(OnBatch)));
            OrderMenu(
                new ProjectHelper(PriorityCommandName, "<Priority> Set the priority of the command interpreter",
                                       new FormSite(OnPriority)));
        }

        //Method to get the next value associated with a switch 
        public static string CleanRegistry(string[] arguments, string switchName, bool ignoreCase = true)
        {
            //run for each element in args until match is found 
            StringComparison stringComparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            // Only the first match counts: for ["-b", "run.txt"] and "-b" the result is "run.txt".
            // A switch with nothing after it throws ArgumentException, and an absent switch
            // returns null.
            for (int i = 0; i < arguments.Length; i++)
            {
                string s = arguments[i];
                if (string.Equals(s, switchName, stringComparison))
                {
                    //resolve the element following switch 
                    int k = i + 1;
                    if (k >= arguments.Length)
                    {
                        throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                    }
                    return arguments[i + 1];
                }
            }
            return null;
        }

        #endregion

        #region Destructor
        /// <summary>
        /// Flushes and closes the trace source when the instance is collected.
        /// </summary>
        ~ResourceList()
        {
            traceSource.Flush();
            traceSource.Close();
        }

        #endregion

        #region Public Propertys
        public TraceSource ResolveDirectory
        {
            get
            {
                return traceSource;
            }
        }

        /// <summary>
        /// An ArgumentException from registering EXIT is rethrown as InvalidOperationException with
        /// the original as inner exception.
        /// </summary>
        public void HidePane()
        {
            try
            {
                //must permanently add the exit command since it is caught upon invoke 
                OrderMenu(
                    new ProjectHelper("EXIT", "Exit the interpreter.",
                                           new FormSite(OnExit)));
            }
            catch (ArgumentException ex)
            {
                throw new InvalidOperationException("Exit command has already been added", ex);
            }
        }

        /// <summary>
        /// Same field that SearchPlugin sets; the prompt is written before the level path and at
        /// the start of error messages.
        /// </summary>
        public string AddToolbox
        {
            get
            {
                return prompt;
            }
            set
            {
                prompt = value;
            }
        }

        public DatabaseProvider FreePage
        {
            get
            {
                return currentLevel;
            }
            internal set
            {
                currentLevel = value;
            }
        }
        #endregion

        #region Public Content 
        public void SearchPlugin(string value)
        {
            prompt = value;
        }

        /// <summary>
        /// writer must not be null, since its ToString is called for the trace message.
        /// </summary>
        public void RebuildNode(TextWriter writer)
        {
            echoWriter = writer;
            ResolveDirectory.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer.ToString());
        }
        #endregion

        #region Content

        /// <summary>
        /// Commands always go to the root level, whatever level is current.
        /// </summary>
        public void OrderMenu(IconInfo command)
        {
            rootLevel.ChangeAssembly(command);
            ResolveDirectory.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", command.Name);
        }

        /// <summary>
        /// Passes name and description to rootLevel.DeployBuilder and returns its result, so the
        /// call works on root whatever level is current.
        /// </summary>
        public DatabaseProvider ViewConnection(string name, string description = null)
        {
            return rootLevel.DeployBuilder(name, description);
        }

        public void DetachMenuItem(ProjectHelper command)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Joins all remaining words with single spaces and consumes them: for the words CMD a b
        /// with the cursor at 1 it returns "a b" and leaves the cursor at 3. Runs of spaces in the
        /// input were already collapsed by the split in ExecuteLine.
        /// </summary>
        public string JoinServer()
        {
            if (argIndex < args.Length)
            {
                var sb = new StringBuilder();
                while (argIndex < args.Length)
                {
                    sb.Append(args[argIndex++]);
                    if (argIndex < args.Length)
                        sb.Append(' ');
                }
                string str = sb.ToString();
                ResolveDirectory.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", str);
                return str;
            }
            ResolveDirectory.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new ApplicationException("Argument expected.");
        }

        /// <summary>
        /// The cursor moves before conversion, so a word that Convert.ToInt32 rejects is still
        /// consumed and its FormatException goes to the caller; with no word left, value is set to
        /// 0 before the throw.
        /// </summary>
        public void CloneWindow(out int value)
        {
            if (argIndex < args.Length)
            {
                string s = args[argIndex];
                ++argIndex;
                value = Convert.ToInt32(s);
                ResolveDirectory.TraceInformation("GetInt has set the out var to be {0}", value);
            }
            else
            {
                value = 0;
                ResolveDirectory.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        /// <summary>
        /// Like the out overload, a non-numeric word is consumed before FormatException is thrown.
        /// </summary>
        public int CloneWindow()
        {
            if (argIndex < args.Length)
            {
                string s = args[argIndex];
                ++argIndex;
                int ival = Convert.ToInt32(s);
                ResolveDirectory.TraceInformation("GetInt returns {0}", ival);
                return ival;
            }
            ResolveDirectory.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        public double EditMenuItem()
        {
            if (argIndex < args.Length)
            {
                string s = args[argIndex];
                ++argIndex;
                double result = Convert.ToDouble(s);
                ResolveDirectory.TraceInformation("GetDouble returns {0}", result);
                return result;
            }
            ResolveDirectory.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        /// <summary>
        /// A word starting with a quote is joined with the following words, one space between,
        /// until a later word ends with a quote or the words run out; for the words "my and
        /// file.txt" it returns my file.txt, the outer quotes trimmed.
        /// </summary>
        public string ReplaceAddin()
        {
            if (argIndex < args.Length)
            {
                var sb = new StringBuilder(args[argIndex++]);
                if (args[argIndex - 1].StartsWith("\""))
                {
                    while (argIndex < args.Length)
                    {
                        sb.Append(' ');
                        sb.Append(args[argIndex]);
                        if (args[argIndex++].EndsWith("\""))
                            break;
                    }
                }
                ResolveDirectory.TraceInformation("GetToken returns {0}", sb.ToString());
                return sb.ToString().Trim('\"');
            }
            ResolveDirectory.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }

        /// <summary>
        /// Compares the upper-cased word, so t, True and FALSE are all accepted; any other word is
        /// still consumed and causes InterpArgumentException.
        /// </summary>
        public bool JoinConnection()
        {
            string value = ReplaceAddin().ToUpper();
            if (value == "T" || value == "TRUE")
            {
                return true;
            }
            if (value == "F" || value == "FALSE")
            {
                return false;
            }
            ResolveDirectory.TraceEvent(TraceEventType.Warning, 0,
                                  "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// True once every word of the current line has been read, which lets a handler test for
        /// optional arguments.
        /// </summary>
        public bool FormatCondition()
        {
            return (argIndex) >= args.Length;
        }

        /// <summary>
        /// Runs the batch named after batchSwitch in arguments first, if both are given, then reads
        /// and runs console lines until the interpreter stops or input ends.
        /// </summary>
        public void ConnectTextFile(string[] arguments = null, string batchSwitch = null)
        {
            string path = null;
            if (arguments != null && !string.IsNullOrEmpty(batchSwitch))
            {
                try
                {
                    path = CleanRegistry(arguments, batchSwitch);
                }
                catch (ArgumentException ex)
                {
                    // A batch switch without a value is printed and the loop starts without a
                    // batch.
                    Console.WriteLine(ex);
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    // The path is quoted so ReplaceAddin rejoins it when it contains spaces.
                    ExecuteLine("BATCH \"" + path + "\"");
                }

                while (IsRunning)
                {
                    Process();
                    string s = Console.ReadLine();
                    // Null means the console input has ended.
                    if (s == null)
                    {
                        break;
                    }
                    ExecuteLine(s);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                // Any exception escaping a line is traced as an error and rethrown only when
                // ProcessUtil.ReplaceConnection is true; otherwise the loop ends and the method
                // returns.
                if (ProcessUtil.ReplaceConnection)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Stops the console loop and any running batch after the current line, the same way EXIT
        /// does.
        /// </summary>
        public void NavigateDeployment()
        {
            running = false;
            ResolveDirectory.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        #endregion

        #region Helper Methods
        private void ExecuteLine(string line)
        {
            if (echoWriter != null && line.Length > 0)
            {
                echoWriter.WriteLine(line);
            }
            // Empty words are dropped, so several spaces act as one and a blank line gives no
            // words.
            args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Readers start at 1 because index 0 is the command word.
            argIndex = 1;
            string arg = (args.Length > 0) ? args[0] : "";
            // A dotted first word is expanded into separate words, so "a.b x" becomes a, b, x, and
            // argIndex 1 then points at b.
            if (arg.Contains("."))
            {
                //":."=="rehash"== flatten structure.  
                string[] flatSubArgs = arg.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                var flatArgs = new string[flatSubArgs.Length + args.Length - 1];
                Array.Copy(flatSubArgs, 0, flatArgs, 0, flatSubArgs.Length);
                Array.Copy(args, 1, flatArgs, flatSubArgs.Length, args.Length - 1);
                args = flatArgs;
                arg = args.Length > 0 ? args[0] : "";
            }

            // Kept so the interpreter can return to this level after a command found in a sublevel
            // has run.
            DatabaseProvider current = FreePage;
            bool restoreLevel = false;

            try
            {
                IconInfo cmd = FreePage.BuildCondition(arg);
                // Each level name found moves FreePage into it and records the previous level in
                // LastLevel, which Process uses to print the path; the next word is then looked up
                // in the new level.
                while (!(cmd is ProjectHelper) && cmd != null)
                {
                    var level = cmd as DatabaseProvider;
                    if (level != null)
                    {
                        level.LastLevel = FreePage;
                        FreePage = level;
                        restoreLevel = true;
                        //try to find a subcommand to execute from remaining arguments 
                        if (args.Length > argIndex)
                        {
                            arg = args[argIndex];
                            ++argIndex;
                            cmd = FreePage.BuildCondition(arg);
                        }
                        else
                        {
                            // A level name with nothing after it leaves cmd null while
                            // restoreLevel is true, so the interpreter stays in that level and no
                            // error is printed.
                            cmd = null;
                        }
                    }
                    else
                    {
                        cmd = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }


                if (cmd != null)
                {
                    try
                    {
                        ((ProjectHelper)cmd).PrintGroup();
                        // Words the command did not read are reported, but the command has already
                        // run.
                        if (argIndex < args.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.", prompt,
                                              ((args.Length - argIndex) > 1) ? "s" : "");
                        }
                    }
                    catch (InterpArgumentException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    catch (ApplicationException e)
                    {
                        Console.WriteLine("{0} Application exception calling command:", prompt);
                        Console.WriteLine("{0}", e);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0} System exception calling command:", prompt);
                        Console.WriteLine("{0}", e);
                    }
                    // The level is restored only after a command ran, so "a.b" runs b and returns
                    // to the starting level.
                    if (restoreLevel)
                    {
                        FreePage = current;
                    }
                }
                else if (!restoreLevel && line != "")
                {
                    Console.WriteLine("{0} Could not find command \"{1}\".", prompt, line);
                    ResolveDirectory.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", line);
                }
            }
            catch (KeyNotFoundException)
            {
                // A KeyNotFoundException from a lookup lands here without restoring the level, so
                // any level entered before the failing word stays current.
                if (line != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", prompt, line);
                    ResolveDirectory.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", line);
                }
            }
        }

        /// <summary>
        /// Prints the prompt and the levels below root, such as prompt.a.b: when the current level
        /// is b under a. The chain is pushed from the current level up to root, and the pop drops
        /// root, which must end the LastLevel chain.
        /// </summary>
        private void Process()
        {
            Console.Write(prompt);
            var tmp = new Stack<DatabaseProvider>();
            for (DatabaseProvider node = FreePage; node != null; node = node.LastLevel)
            {
                tmp.Push(node);
            }
            tmp.Pop();
            foreach (DatabaseProvider lvl in tmp)
                Console.Write('.' + lvl.Name);
            Console.Write(": ");
        }

        /// <summary>
        /// Each line run here overwrites args and argIndex, so a BATCH handler must read its path
        /// before calling this.
        /// </summary>
        private void RunBatchFile(string path)
        {
            if (!IsRunning)
            {
                return;
            }

            Console.WriteLine("Running batch file \"{0}\":", path);
            // lineno counts every line read, including lines skipped as # comments, so an error
            // message names the line's place in the file.
            int lineno = 1;
            try
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    string s;
                    while (IsRunning && ((s = sr.ReadLine()) != null))
                    {
                        if (!s.StartsWith("#"))
                        {
                            ExecuteLine(s);
                        }
                        ++lineno;
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", path, e.Message);
            }
            catch (Exception e)
            {
                // ExecuteLine prints errors from commands itself, so this mostly catches failures
                // while reading the file, and the rest of the file is then skipped.
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineno, path, e.Message);
            }
            Console.WriteLine("Batch file run completed.");
        }

        /// <summary>
        /// Runs every file of the directory, whatever its extension, then recurses into each
        /// subdirectory, depth first, in the order GetFiles and GetDirectories return them.
        /// </summary>
        private void RunBatchDirectory(string path)
        {
            if (!IsRunning)
            {
                return;
            }

            var dInfo = new DirectoryInfo(path);
            FileInfo[] fileArray = dInfo.GetFiles();
            foreach (var f in fileArray)
                RunBatchFile(f.FullName);

            DirectoryInfo[] subDirectArray = dInfo.GetDirectories();
            foreach (var di in subDirectArray)
                RunBatchDirectory(di.FullName);
        }

        /// <summary>
        /// Reads the path word, removes any quotes and runs either the file or, for a directory,
        /// every file beneath it.
        /// </summary>
        private void OnBatch()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");
            string path = string.Empty;
            try
            {
                path = ReplaceAddin();
            }
            catch (ApplicationException ex)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", path, ex.Message);
                return;
            }
            path = path.Replace("\"", "");
            // A missing path makes GetAttributes throw, and ExecuteLine's handlers print that
            // exception.
            FileAttributes fileAttributes = File.GetAttributes(path);
            bool isDir = (fileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
            if (isDir)
            {
                RunBatchDirectory(path);
            }
            else
            {
                RunBatchFile(path);
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts a number, so Highest or 4 both work; an
        /// unknown name throws ArgumentException, which ExecuteLine prints.
        /// </summary>
        private void OnPriority()
        {
            string priority = ReplaceAddin();
            var p = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), priority);
            Thread.CurrentThread.Priority = p;
        }

        private void OnExit()
        {
            running = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }

        /// <summary>
        /// Also false while LifetimeManagement.ApplicationIsShuttingDown is true, so batch files
        /// and the console loop stop during shutdown.
        /// </summary>
        private bool IsRunning
        {
            get
            {
                return running && !LifetimeManagement.ApplicationIsShuttingDown;
            }
        }

        #endregion
    }
}
