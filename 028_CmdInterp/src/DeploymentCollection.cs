using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// DeploymentCollection is a Singleton class
    /// </summary>
    public class DeploymentCollection : Singleton<DeploymentCollection>
    {
        #region constructor

        /// <summary>
        /// Registers BATCH and PRIORITY on the root level and starts with the root as the current
        /// level, so the first typed token is resolved from the root.
        /// </summary>
        public DeploymentCollection()
        {
            EditTextFile = previousCategory;
            ReplaceToolbox(new PaneEventArgs(nameCollection, "<file path> Load and run a batch file.", Generate));
            ReplaceToolbox(new PaneEventArgs(activeLine, "<Priority> Set the priority of the command interpreter", ChangeClient));
        }

        #region static FindDatabase method

        /// <summary>
        /// Find the value in a string array following a particular enirance, e.g. the command inteprtter's -I arg
        /// </summary>
        /// <param name="args">The arg list.</param>
        /// <param name="argsSwitch">The arg switch, e.g. -I</param>
        /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">
        /// Invalid arguments: switch value should follow switch sequence
        /// </exception>
        public static string FindDatabase(string[] args, string argsSwitch, bool ignoreCase = true)
        {
            // Matching uses the current culture, so with ignoreCase true "-i" finds "-I" as well.
            StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            for (int nextIndex = 0; nextIndex < args.Length; nextIndex++)
                if (string.Equals(args[nextIndex], argsSwitch, comparison))
                {
                    // The switch value is the next array element, so "-I" as the last element has
                    // no value and throws instead of returning null.
                    int switchValueIndex = nextIndex+1;
                    if (switchValueIndex >= args.Length)
                        throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                    return args[switchValueIndex];
                }

            // Null means the switch is absent, which differs from the ArgumentException thrown for
            // a switch without a value.
            return null;
        }

        #endregion

        /// <summary>
        /// Flushes the trace source when the finalizer runs so that buffered listener output is not
        /// lost.
        /// </summary>
        ~DeploymentCollection()
        {
            
            connectionTable.Flush();
            connectionTable.Close();
        }

        #endregion

        #region publics

        /// <summary>
        /// gets the command interpreter's trace source
        /// </summary>
        public TraceSource ConnectStream => connectionTable;
        
        public void ExtractTextFile()
        {
            try
            {
                // Adding EXIT a second time is expected to raise ArgumentException, which is
                // rethrown with a clearer message and the original kept as inner exception.
                ReplaceToolbox(new PaneEventArgs("EXIT", "Exit the interpreter.", ToggleTextFile));
            }
            catch (ArgumentException exc)
            {
                throw new InvalidOperationException("Exit command has already been added", exc);
            }
        }

        #region properties

        public string ViewContext
	    {
		    get { return rootWrapper; }
            set { rootWrapper = value;  }
	    }

        #region tree/switch matching
        /// <summary>
        /// Gets or sets the edit text file.
        /// </summary>
        /// <value>
        /// The edit text file.
        /// </value>
        public TreeNodeInfo EditTextFile
        {
            get { return propStorePosition; }
            internal set { propStorePosition = value; }
        }
        #endregion
        #endregion
        #region methods

        /// <summary>
        /// Adds a command prompt as context.
        /// </summary>
        /// <param name="commandPrompt">The command prompt.</param>
        public void QuoteCommand(string commandPrompt)
        {
            // The prompt text is printed before every console prompt and prefixed to the
            // interpreter's error lines.
            rootWrapper = commandPrompt;
        }
        public void PublishQueue(TextWriter writer)
        {
            // Once a writer is set, every non-empty line executed, typed or from a batch file, is
            // echoed to it.
            uriLength = writer;
            connectionTable.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer.ToString());
        }
        public void ReplaceToolbox(NetworkScope command)
        {
            // Commands are always added to the root level, not to the current level.
            previousCategory.OrderAspect(command);
            connectionTable.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", command.Name);
        }
        /// <summary>
        /// Adds a sub node to the root level.
        /// </summary>
        /// <param name="switchName">The node name.</param>
        /// <param name="description">The node description.</param>
        /// <returns>The newly added node</returns>
        public TreeNodeInfo ToggleOutline(string switchName, string description=null)
        {
            return previousCategory.SplitEditor(switchName, description);
        }

        public void PrintTextFile(PaneEventArgs docfile)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }
        public string CloseToolbox()
        {
        // previousManager indexes the next unread token; all remaining tokens are consumed and
        // joined with single spaces, e.g. tokens "a","b","c" with index 1 give "b c".
        if (idToken.Length > previousManager)
        {
            var sb=new StringBuilder();
            while (idToken.Length>previousManager)
                {
                    sb.Append(idToken[previousManager]);
                    previousManager++;
                    if (idToken.Length > previousManager)
                        sb.Append(' ');
                }
                var str=sb.ToString();
                connectionTable.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", str);
               return str;
           }
           connectionTable.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
           // Thrown as ApplicationException rather than InterpArgumentException, so the caller
           // reports it as an application exception with a full trace.
           throw new ApplicationException("Argument expected.");
        }

        /// <summary>
        /// Gets the int from the current token and returns it.
        /// 
        /// </summary>
        /// <exception cref="InterpArgumentException">Integer argument expected.</exception>
        public void EditXmlFile(out int arg)
        {
            if (idToken.Length > previousManager)
            {
                string v = idToken[previousManager];
                previousManager++;
                // Convert.ToInt32 throws FormatException or OverflowException on bad text; the
                // token has already been consumed by then.
                arg = Convert.ToInt32(v);
                connectionTable.TraceInformation("GetInt has set the out var to be {0}", arg);
                return;
            }
            arg = 0;
            connectionTable.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// Gets the int from the current token and returns it.
        /// 
        /// </summary>
        /// <exception cref="InterpArgumentException">Integer argument expected.</exception>
        public int EditXmlFile()
        {
            if (idToken.Length > previousManager)
            {
                string v = idToken[previousManager];
                previousManager++;
                int value = Convert.ToInt32(v);
                connectionTable.TraceInformation("GetInt returns {0}", value);
                return value;
            }
            connectionTable.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// Gets the double from the current token and returns it.
        /// 
        /// </summary>
        /// <exception cref="InterpArgumentException">Double argument expected.</exception>
        public double OrderConnection()
        {
            if (idToken.Length > previousManager)
            {
                string v = idToken[previousManager];
                previousManager++;
                // Parsing uses the current culture, so the decimal separator depends on the
                // machine settings.
                double value = Convert.ToDouble(v);
                connectionTable.TraceInformation("GetDouble returns {0}", value);
                return value;
            }
            connectionTable.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        /// <summary>
        /// Gets the string from the current token and returns it.
        /// 
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InterpArgumentException">String argument expected.</exception>
        public string JoinAspect()
        {
            if (idToken.Length > previousManager)
            {
                var str=new StringBuilder(idToken[previousManager]);
                previousManager++;
                // A token opening with a quote swallows the following tokens until one ends with a
                // quote, e.g. "\"my", "file\"" gives my file; with no closing quote the rest of
                // the line is taken.
                if (idToken[previousManager-1].StartsWith("\""))
                    while (idToken.Length > previousManager)
                    {
                        str.Append(' ');
                        str.Append(idToken[previousManager]);
                        previousManager++;
                        if (idToken[previousManager-1].EndsWith("\""))
                            break;
                    }

                connectionTable.TraceInformation("GetToken returns {0}", str);
                // Only outer quotes are trimmed, and repeated spaces inside quotes collapse to one
                // because empty tokens were removed on splitting.
                return str.ToString().Trim('"');
            }
            connectionTable.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }

        /// <summary>
        /// Gets the boolean from the current token and returns it.
        /// 
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InterpArgumentException">Boolean argument expected (t, true, f, false - something like that).</exception>
        public bool PrintBookmark()
        {
            // Case-insensitive, so "t", "True" and "FALSE" are all accepted; anything else throws
            // after the token is consumed.
            string arg = JoinAspect().ToUpper();
            if (arg == "T" || arg == "TRUE")
            {
                return true;
            }
            if (arg == "F" || arg == "FALSE")
            {
                return false;
            }
            connectionTable.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// Are all the args used?
        /// </summary>
        /// <returns>true if there are no more args.</returns>
        public bool BuildBitmap()
        {
             return (idToken.Length <= previousManager);
        }
        public void AddMethod(string[] userArgs = null, string argsSwitch = null)
        {
            //Get the args from the -I switch
            string utilsArgs = null;
            // A missing switch value is only written to the console; the loop still runs without a
            // startup batch file.
            if (userArgs != null && !string.IsNullOrEmpty(argsSwitch))
                try
                {
                    utilsArgs = FindDatabase(userArgs, argsSwitch);
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine(ex);
                }

            // Now do the actual loop
            try
            {
                // If user passed the -I switch, run the batch file specified
                if (!string.IsNullOrEmpty(utilsArgs))
                    GenerateDockingPane($"BATCH \"{utilsArgs}\"");
                // The loop ends on EXIT, on ReplaceAddin, on application shutdown, or when console
                // input ends.
                while (PublishCondition)
                {
                    EnableContext();
                    //read next command from console
                    string cmd = Console.ReadLine();
                    //cancel in case of null
                    if (cmd == null)
                        break;

                    GenerateDockingPane(cmd);
                }
            }
            catch (Exception exc)
            {
                connectionTable.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exc);
                // Exceptions are traced and swallowed unless ProcessUtil.EnablePath is set, in
                // which case they are rethrown.
                if (ProcessUtil.EnablePath) throw;
            }
        }

        /// <summary>
        /// Stops the command interpreter loop.
        /// </summary>
        public void ReplaceAddin()
        {
            // Only clears the flag; the loop stops after the current command returns.
            lastId = false;
            connectionTable.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }
        #endregion
        #endregion

        #region implementation
        /// <summary>
        /// takes a string from user input or command line and executes it as a command.
        /// it does so by repeatedly taking the next token as a whole, and if a command is
        /// registered that has the same full name it is executed, and the next token is
        /// taken for the next command. if a command is not found, the last token is torn
        /// into pieces by the '.' and each is compared to the existing commands.
        /// </summary>
        /// <param name="source"></param>
        private void GenerateDockingPane(string source)
        {
            //if writer is set
            if (uriLength != null && source.Length > 0)
            {
                //write the line that was sent
                uriLength.WriteLine(source);
            }

            //split string to tokens
            idToken = source.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            //init token pointer
            previousManager = 1;
            //if there are tokens get the first one, else empty string
            var currentToken = idToken.Length > 0 ? idToken[0] : "";

            // A dotted first token such as "a.b" is expanded into "a","b" ahead of the remaining
            // arguments, so dotted paths and space separated paths resolve alike.
            if (currentToken.Contains("."))
            {
                var newTokens = currentToken.Split(new []{'.'}, StringSplitOptions.RemoveEmptyEntries);
                //copy all new tokens to a big token array
                var finalTokens = new string[newTokens.Length + idToken.Length - 1];
                Array.Copy(newTokens, 0, finalTokens, 0, newTokens.Length);
                Array.Copy(idToken, 1, finalTokens, newTokens.Length, idToken.Length - 1);
                idToken = finalTokens;
                currentToken = idToken.Length > 0 ? idToken[0] : "";
            }

            //retain current node
            var current = EditTextFile;
            // Records whether resolution descended into a sub level; if no command follows, the
            // new level stays current, which is how a bare level name changes level.
            bool isAnotherNodeCurrent = false;
            try
            {
                // TogglePackage may throw KeyNotFoundException for an unknown name, caught below.
                object currentItem = EditTextFile.TogglePackage(currentToken);
                var command = currentItem as PaneEventArgs;
                while (command == null && currentItem != null)
                {
                    var cur = currentItem as TreeNodeInfo;
                    if (cur != null)
                    {
                        //new node has been found
                        cur.LastLevel = EditTextFile;
                        // Each sub level links back to the one it was entered from so the prompt
                        // can print the full dotted path.
                        EditTextFile = cur;
                        isAnotherNodeCurrent = true;
                        //get next token, search for sub nodes
                        if (idToken.Length > previousManager)
                        {
                            currentToken = idToken[previousManager];
                            previousManager++;
                            currentItem = EditTextFile.TogglePackage(currentToken);
                            command = currentItem as PaneEventArgs;
                        }
                        else
                            currentItem = null;
                    }
                    else
                    {
                        currentItem = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }

                if (command != null)
                {
                    try
                    {
                        command.UpdateTreeNode();

                        // Leftover tokens are reported but the command has already run.
                        if (previousManager < idToken.Length)
                            Console.WriteLine("{0} Unexpected argument{1}.", rootWrapper, idToken.Length - previousManager > 1 ? "s" : "");
                    }
                    catch (InterpArgumentException exc)
                    {
                        //help will be printed
                        Console.WriteLine(exc.Message);
                    }
                    catch (ApplicationException exc)
                    {
                        Console.WriteLine("{0} Application exception calling command:", rootWrapper);
                        Console.WriteLine("{0}", exc);
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine("{0} System exception calling command:", rootWrapper);
                        Console.WriteLine("{0}", exc);
                    }


                    // A one-line path such as "a b cmd" runs the command and then returns to the
                    // level that was current before.
                    if (isAnotherNodeCurrent)
                    {
                        //reset nodes
                        EditTextFile = current;
                    }
                }
                else if (!isAnotherNodeCurrent && source!="")
                {
                    Console.WriteLine("{0} Could not find command \"{1}\".", rootWrapper, source);
                    connectionTable.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", source);
                }
            }
            catch (KeyNotFoundException)
            {
                // Empty lines are silently ignored.
                if (source!="")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", rootWrapper, source);
                    connectionTable.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", source);
                }
            }
        }
        private void EnableContext()
        {
            Console.Write(rootWrapper);
            //get reverse stack
            var names = new Stack<TreeNodeInfo>();
            // Walks from the current level back to the root, so the stack pops root first, giving
            // the order root, a, b for the prompt.
            for (TreeNodeInfo node = EditTextFile; node != null; node = node.LastLevel)
                names.Push(node);
            //the first is the root, remove it
            names.Pop();
            //now print the stack nodes
            foreach (var node in names)
                Console.Write("." + node.Name);
            Console.Write(": ");
        }
        private void DisableProcess(string argPath)
        {
            // Checked first so nested batch runs stop at once after EXIT or shutdown.
            if (!PublishCondition) return;

            Console.WriteLine("Running batch file \"{0}\":", argPath);
            int i = 1;
            try
            {
                using (var sr = File.OpenText(argPath))
                {
                    while (PublishCondition)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                            break;
                        // Lines starting with # are comments, but still count toward the line
                        // number reported on error.
                        if (!line.StartsWith("#"))
                            GenerateDockingPane(line);
                        i++;
                    }
                }
            }
            catch (FileNotFoundException exc)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", argPath, exc.Message);
            }
            catch (Exception exc)
            {
                // Any error stops the rest of the file, but the message still carries the failing
                // line number.
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", i, argPath, exc.Message);
            }
            Console.WriteLine("Batch file run completed.");
        }


        private void BatchBuildAddin(string argPath)
        {
            if (!PublishCondition) return;

            // Files run before subfolders, both in the order the file system returns; every file
            // is run whatever its extension.
            var di = new DirectoryInfo(argPath);
            foreach (var fi in di.GetFiles())
            {
                DisableProcess(fi.FullName);
            }
            foreach (var subdi in di.GetDirectories())
            {
                BatchBuildAddin(subdi.FullName);
            }
        }
        /// <summary>
        /// "Handles" the BATCH command
        /// </summary>
        private void Generate()
        {
            connectionTable.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");
            /* Get passed arg 
             * Could be either:
             *  <path of a batch file>
             *  <path to batch files>: will try to batch all batch files in the folder, and itrate subdirs.
            */
            string filter = string.Empty;
            try
            {
                filter = JoinAspect();
            }
            catch (ApplicationException exc)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", filter, exc.Message);
                return;
            }
            // All quotes are removed, including any left by JoinAspect when there is no closing
            // quote.
            filter = filter.Replace("\"", "");
            // GetAttributes throws for a missing path, and that exception reaches the command
            // handler and is printed there.
            if ((File.GetAttributes(filter) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                BatchBuildAddin(filter);
            }
            else
            {
                DisableProcess(filter);
            }
        }

        private void ChangeClient()
        {
            string argPriority = JoinAspect();
            // Enum.Parse is case-sensitive here, so the name must match exactly, e.g.
            // "AboveNormal"; a number string is also accepted.
            var priority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), argPriority);
            Thread.CurrentThread.Priority = priority;
        }

        private void ToggleTextFile()
        {
            lastId = false;
            connectionTable.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }
        #endregion

        #region internals
        private TextWriter uriLength;
        private string[] idToken;
        private int previousManager;
        private TreeNodeInfo propStorePosition;
        /// <summary>
        /// Only warnings and errors pass by default; the verbose and information traces need a
        /// configured higher level.
        /// </summary>
        private readonly TraceSource connectionTable = new TraceSource("PRIRORA.Interp", SourceLevels.Warning);

        private readonly TreeNodeInfo previousCategory = new TreeNodeInfo("ROOT", "The root level", false);
        #endregion

        #region Fields

        private const string nameCollection = "BATCH";
        private const string activeLine = "PRIORITY";
        private int rootUserData;
        private bool lastId = true;
        private string rootWrapper = "";

        /// <summary>
        /// Shared by the console loop and batch runs so both stop on EXIT or application shutdown.
        /// </summary>
        private bool PublishCondition => lastId && !LifetimeManagement.ApplicationIsShuttingDown;

        /// <summary>
        /// Gets or sets the command failure tally.
        /// </summary>
        /// <value>The command failure tally.</value>
        public int CommandFailureTally
        {
            get { return rootUserData; }
            set { rootUserData = value; }
        }

        #endregion
    }
}
