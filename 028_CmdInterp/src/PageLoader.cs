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
    /// <summary>
    /// This class supports the use of the command interpreter loop for testing
    /// your own program.
    /// </summary>
    /// <remarks>The "BATCH" and "PRIORITY" commands are always included.
    /// </remarks>
	public class PageLoader : Singleton<PageLoader>
    {
        private const string BATCH_NAME = "BATCH";
        private const string PRIORITY_NAME = "PRIORITY";
        private readonly TraceSource traceSource = new TraceSource("PRIRORA.Interp", SourceLevels.Warning);
        private readonly ConnectionStream rootCommand = new ConnectionStream("ROOT", "The root level", false);
        private ConnectionStream orientationCommand;
        private TextWriter writer;
        private string[] words;
        private int theNextWord;
        private bool batching = true;
        private int commandFailureTally;
        private string prompt = "";

        /// <summary>
        /// The constructor of the PageLoader class.
        /// </summary>
        public PageLoader()
        {
            DetachCommand = rootCommand;
            SplitQueue(new DeploymentSerializer(BATCH_NAME, "<file path> Load and run a batch file.",
                              new BitmapScope(BatchAction)));
            SplitQueue(new DeploymentSerializer(PRIORITY_NAME, "<Priority> Set the priority of the command interpreter",
                              new BitmapScope(SetPriorityAction)));
        }

        /// <summary>
        /// This is the function that will do the argument list searching for switch arguments.
        /// </summary>
        /// <param name="args">The argument list to search.</param>
        /// <param name="switchName">The switch to search for.</param>
        /// <param name="ignoreCase">Whether the switch is matched ignoring case.</param>
        /// <returns>Returns the argument following the switch, or null if the switch is not found.</returns>
        public static string ReplaceDialog(string[] args, string switchName, bool ignoreCase = true)
        {
            StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            for (int i = 0; i < args.Length; i++)
            {
                // Only the first occurrence of the switch is used. The value is the very next
                // argument, even if that argument looks like another switch.
                if (String.Equals(args[i], switchName, comparison))
                {
                    int p = i + 1;
                    if (p >= args.Length)
                        throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                    return args[p];
                }
            }
            return null;
        }

        /// <summary>
        /// Close the logs when done.
        /// </summary>
        ~PageLoader()
        {
            traceSource.Flush();
            traceSource.Close();
        }

        /// <summary>
        /// The trace source that receives trace events from the command interpreter.
        /// </summary>
        public TraceSource CopyDomain
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Adds the EXIT command to the command interpreter.
        /// </summary>
        public void ResolvePage()
        {
            try
            {
                SplitQueue(new DeploymentSerializer("EXIT", "Exit the interpreter.", new BitmapScope(QuitAction)));
            }
            catch (ArgumentException aex)
            {
                // Adding a name that already exists throws ArgumentException here, so calling this
                // twice becomes InvalidOperationException.
                throw new InvalidOperationException("Exit command has already been added", aex);
            }
        }

        /// <summary>
        /// This is the "application name" that each prompt begins with.
        /// Useful to lend context, error checking and automatic help for the program invoking the 
        /// command interpreter. The default is "".
        /// </summary>
        public string CleanProject
        {
            get { return prompt; }
            set { prompt = value; }
        }

        /// <summary>
        /// The command level the interpreter is currently at.
        /// </summary>
        public ConnectionStream DetachCommand
        {
            get { return orientationCommand; }
            internal set { orientationCommand = value; }
        }

        /// <summary>
        /// Set this prompt to provide context and error checking. Default is "".
        /// </summary>
        /// <param name="s">The prompt (a.k.a. application name).</param>
        public void UpdateMenuItem(string s)
        {
            prompt = s;
        }

        /// <summary>
        /// Set this after construction to get trace and log output from the command interpreter.
        /// </summary>
        /// <param name="writer">The log file destination.</param>
        public void FreeDatabase(TextWriter writer)
        {
            this.writer = writer;
            // The writer must not be null, because ToString is called on it. Once set, every
            // non-empty line that is run, including batch lines, is echoed to it.
            traceSource.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer.ToString());
        }

        /// <summary>
        /// A meta-operation on command trees. This lets you append command structures to the
        /// already-created command interpreter root command.
        /// </summary>
        /// <param name="c">A command handle pointing to the command you want to add.</param>
        public void SplitQueue(StubList c)
        {
            rootCommand.BatchBuildNetwork(c);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", c.Name);
        }

        /// <summary>
        /// Access particular subtrees by name.
        /// </summary>
        /// <param name="node">The name of the subtree</param>
        /// <param name="category">The help category of the subtree</param>
        /// <returns>Returns the ConnectionStream node</returns>
        public ConnectionStream HidePage(string node, string category = null)
        {
            return rootCommand.PublishActivator(node, category);
        }

        /// <summary>
        /// Remove a command tree you do not want (or that is removed from your application).
        /// </summary>
        /// <param name="c">The command handle pointing to the command you wish to remove.</param>
        public void ListXmlFile(DeploymentSerializer c)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Return the part of the parse command line left over. This is useful when you 
        /// do not know exactly how many arguments a particular command will have.
        /// </summary>
        /// <returns>Returns the rest of the command line.</returns>
        public string EnableRegistry()
        {
            // Taking the rest of the line uses up every remaining word, so nothing can be parsed
            // after it. The words are rejoined with single spaces, so the original spacing is not
            // kept.
            if (theNextWord < words.Length)
            {
                StringBuilder sb = new StringBuilder();
                while (theNextWord < words.Length)
                {
                    sb.Append(words[theNextWord++]);
                    if (theNextWord < words.Length)
                        sb.Append(' ');
                }
                string str = sb.ToString();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", str);
                return str;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new ApplicationException("Argument expected.");
        }

        /// <summary>
        /// Parse in an integer argument from the command line.
        /// </summary>
        /// <param name="i">The integer you get from the command line.</param>
        public void QuoteOptions(out int i)
        {
            if (theNextWord < words.Length)
            {
                string s = words[theNextWord++];
                // Convert.ToInt32 throws FormatException or OverflowException on bad text. The
                // cursor has already moved past the word when that happens.
                i = Convert.ToInt32(s);
                traceSource.TraceInformation("GetInt has set the out var to be {0}", i);
                return;
            }
            // The out value must be set before throwing. Callers that catch the exception see
            // zero.
            i = 0;
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// Parse in an integer argument from the command line.
        /// </summary>
        /// <returns>The integer obtained from the command line.</returns>
        public int QuoteOptions()
        {
            int i;
            if (theNextWord < words.Length)
            {
                string s = words[theNextWord++];
                i = Convert.ToInt32(s);
                traceSource.TraceInformation("GetInt returns {0}", i);
                return i;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        ///<summary>
        /// Parse in a double argument from the command line.
        /// </summary>
        /// <returns>The double obtained from the command line.</returns>
        public double Search()
        {
            if (theNextWord < words.Length)
            {
                string s = words[theNextWord++];
                double x = Convert.ToDouble(s);
                traceSource.TraceInformation("GetDouble returns {0}", x);
                return x;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        ///<summary>
        /// Parse in a string that potentially needs to be surrounded by quotation marks.
        /// </summary>
        /// <returns>The string obtained from the command line.</returns>
        public string DisposeActivity()
        {
            if (theNextWord < words.Length)
            {
                StringBuilder sb = new StringBuilder(words[theNextWord++]);
                // An argument that starts with a quote takes the following words until one ends
                // with a quote. For example, the words "a b" and c" join back to "a b c". If no
                // closing quote is found, the rest of the line is taken. The quote characters are
                // trimmed only at the two ends.
                if (words[theNextWord - 1].StartsWith("\""))
                {
                    while (theNextWord < words.Length)
                    {
                        sb.Append(' ');
                        sb.Append(words[theNextWord++]);
                        if (words[theNextWord - 1].EndsWith("\""))
                            break;
                    }
                }
                traceSource.TraceInformation("GetToken returns {0}", sb.ToString());
                return sb.ToString().Trim('"');
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }

        ///<summary>
        /// Parse in a boolean argument from the command line.
        /// </summary>
        /// <returns>The boolean obtained from the command line.</returns>
        public bool SortTemplate()
        {
            // This reuses the string parser, so a quoted "true" is also accepted. Matching is done
            // on the upper-cased form, so "t", "True" and "FALSE" all match.
            string s = DisposeActivity().ToUpper();
            if (s == "T" || s == "TRUE")
                return true;
            if (s == "F" || s == "FALSE")
                return false;
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        ///<summary>
        /// Test whether any parameters are left on the command line after the current parameter parse.
        /// </summary>
        /// <returns>Returns true if no parameters are left.</returns>
        public bool RemoveDirectory()
        {
            return theNextWord >= words.Length;
        }

        ///<summary>
        /// Runs the interactive command loop, first running the batch file named in the arguments, if any.
        /// </summary>
        /// <param name="argvars">The array of arguments to the loop.</param>
        /// <param name="switchname">The switch whose value names the batch file to run first.</param>
        public void CheckMemory(string[] argvars = null, string switchname = null)
        {


            string loadFile = null;

            // get the "load" option value from start arguments, if it's there.
            if (argvars != null && !String.IsNullOrEmpty(switchname))
            {
                try
                {
                    // A switch given as the last argument with no value throws here. The error is
                    // printed and start-up goes on without a batch file.
                    loadFile = ReplaceDialog(argvars, switchname);
                }
                catch (ArgumentException ae)
                {
                    Console.WriteLine(ae);
                }
            }

            try
            {
                if (!String.IsNullOrEmpty(loadFile))
                {
                    // The batch file from the start arguments is run through the normal command
                    // path, quoted so that a path containing spaces survives the split.
                    ReadCommandLine("BATCH \"" + loadFile + "\"");
                }
                while (Batching)
                {
                    DisplayPrompt();
                    string input = Console.ReadLine();
                    // A null input means the input stream has ended, for example redirected input
                    // reaching its end, so the loop ends instead of spinning.
                    if (null == input)
                        break;
                    ReadCommandLine(input);
                    // An empty line still goes through ReadCommandLine, and then an extra blank
                    // line is written so the output stays separated.
                    if (string.IsNullOrEmpty(input))
                        Console.Out.Write(Console.Out.NewLine);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                // The exception is rethrown only when ProcessUtil.ViewQueue is set. Otherwise it
                // is logged and the loop ends.
                if (ProcessUtil.ViewQueue)
                    throw;
            }

        }

        ///<summary>
        /// This command exits the command loop when called.
        /// </summary>
        public void ViewMemory()
        {
            batching = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        /// <summary>
        /// This method actually does the parsing and invocation of the commands.
        ///</summary>
        /// <param name="line">The command line to parse and execute.</param>
        private void ReadCommandLine(string line)
        {
            if (null != writer && line.Length > 0)
                writer.WriteLine(line);

            // Splitting on single spaces with empty entries dropped means runs of spaces count as
            // one separator, and quoted strings are broken into several words that DisposeActivity
            // later rejoins. An empty or all-space line gives an empty array and an empty command
            // name.
            words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Word zero is the command name, so argument parsing always starts at index one. Every
            // parsing method advances this shared cursor, so arguments must be read in the order
            // they were typed.
            theNextWord = 1;
            string c = (words.Length > 0) ? words[0] : "";

            // A dotted first word such as "A.B.C x" is expanded in place to "A B C x", so a
            // submenu path can be typed in one token. The dotted parts take the place of word zero
            // and the remaining words follow them.
            if (c.Contains(".")) // handle slashed command lines here
            {
                string[] v = c.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // The new array holds every dotted part plus every word after the first. For
                // example, "A.B x y" gives three parts and four words, so the new array has 3 + 4
                // - 1 = 6 slots. When the word is only dots, the part count is zero, and the array
                // is one shorter than the original.
                string[] newwords = new string[v.Length + words.Length - 1];
                Array.Copy(v, 0, newwords, 0, v.Length);
                Array.Copy(words, 1, newwords, v.Length, words.Length - 1);
                words = newwords;
                // When the word was only dots, the array can now be empty, and the command name
                // falls back to the empty string.
                c = (null != words) && words.Length > 0 ? words[0] : "";
            }

            // The level is saved before the submenu walk. A command reached through a submenu path
            // runs once, and the prompt then goes back to the level it was typed at.
            ConnectionStream stratingCommand = DetachCommand;
            bool newPath = false;
            try
            {
                StubList cmd = DetachCommand.BuildAspect(c);
                DeploymentSerializer com = cmd as DeploymentSerializer;
                // Each submenu name moves down one level and takes the next word as a name at that
                // level. The walk stops at a runnable command, at a name that is not found, or
                // when the words run out. If the words run out on a submenu, the interpreter stays
                // at that submenu, because the level is only restored after a command has run.
                while (null == com && null != cmd)
                {
                    ConnectionStream commandHandle = cmd as ConnectionStream;
                    if (commandHandle != null)
                    {
                        // Linking back to the current level is what lets DisplayPrompt rebuild the
                        // full dotted path from the current level up to the root.
                        commandHandle.LastLevel = DetachCommand; // reset to previous level
                        DetachCommand = commandHandle; // go to the new submenu
                        newPath = true; // a new path, so need to reset at the end
                        if (words.Length > theNextWord)
                        {
                            c = words[theNextWord++];
                            cmd = DetachCommand.BuildAspect(c);
                            com = cmd as DeploymentSerializer;
                        }
                        else
                        {
                            cmd = null;
                        }
                    }
                    else
                    {
                        cmd = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    };
                }
                if (null != com)
                {
                    try
                    {
                        com.SelectForm(); // do whatever command does
                        // Any words the command did not take are reported, not silently dropped.
                        // The suffix "s" is added when two or more are left over.
                        if (theNextWord < words.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.", prompt,
                                              words.Length - theNextWord > 1 ? "s" : "");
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
                    // The level is reset only after a command has actually run. Entering a submenu
                    // without a command leaves the interpreter in that submenu.
                    if (newPath) // since we changed the path, now we need to reset
                        DetachCommand = stratingCommand;
                }
                else if (!newPath && line != "")
                {
                    Console.WriteLine("{0} Could not find command \"{1}\".", prompt, line);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", line);
                }
            }
            catch (KeyNotFoundException)
            {
                if (line != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", prompt, line);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", line);
                }
            }
        }

        private void DisplayPrompt()
        {
            Console.Write(prompt); // application
            Stack<ConnectionStream> s = new Stack<ConnectionStream>();
            // build a stack of commands to this one
            for (ConnectionStream cm = DetachCommand; null != cm; cm = cm.LastLevel)
                s.Push(cm);

            // Pop off the application:
            s.Pop();

            // Then display all the rest
            foreach (ConnectionStream cm in s)
                Console.Write(".{0}", cm.Name);

            Console.Write(": ");
        }

        ///////////////////////// Some Built-In Commands ///////////////////////////

        /// <summary>
        /// Perform batch file processing.
        /// </summary>
        private void BatchAction()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");

            string filepath = string.Empty;
            try
            {
                filepath = DisposeActivity(); // filepath is parameter
            }
            catch (ApplicationException aee)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", filepath, aee.Message);
                return;
            }
            // Every quote is removed, including quotes inside the path. GetAttributes throws if
            // the path does not exist, so a missing path goes to the caller's exception handlers
            // rather than to OrderAction's FileNotFoundException message.
            filepath = filepath.Replace("\"", "");

            // A folder runs every file in it and then every subfolder, recursively. Files run in
            // the order GetFiles returns them.
            if ((File.GetAttributes(filepath) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                ListAction(filepath);
                return;
            }

            OrderAction(filepath);

        }

        private void SetPriorityAction()
        {
            string p = DisposeActivity();
            // Enum.Parse is case-sensitive and also accepts a number. A name that does not match
            // throws ArgumentException, which ReadCommandLine reports as a system exception.
            ThreadPriority tp = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), p);

            Thread.CurrentThread.Priority = tp;
        }

        private void QuitAction()
        {
            batching = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }

        private void OrderAction(string filepath)
        {
            // Batching is checked before each file and each line, so EXIT inside a batch file
            // stops all nested and remaining batch processing as well.
            if (!Batching)
                return;

            Console.WriteLine("Running batch file \"{0}\":", filepath);
            int lineNumber = 1;
            try
            {
                using (StreamReader sr = File.OpenText(filepath))
                {
                    string line;
                    while (Batching && (line = sr.ReadLine()) != null)
                    {
                        // Lines that start with "#" are skipped, but they are still counted, so
                        // the line number in error messages matches the file.
                        if (!line.StartsWith("#")) // comment
                            ReadCommandLine(line);
                        ++lineNumber;
                    }
                }
            }
            catch (FileNotFoundException fnfe)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", filepath, fnfe.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineNumber, filepath, e.Message);
            }
            Console.WriteLine("Batch file run completed.");
        }

        private void ListAction(string folder)
        {
            if (!Batching)
                return;

            DirectoryInfo dirInfo = new DirectoryInfo(folder);
            FileInfo[] files = dirInfo.GetFiles();
            foreach (FileInfo file in files)
            {
                OrderAction(file.FullName);
            }
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            // recurse:
            foreach (DirectoryInfo dir in dirs)
            {
                ListAction(dir.FullName);
            }
        }

        private bool Batching
        {
            // The loop also ends when the application is shutting down, even if EXIT was never
            // given.
            get { return batching && !LifetimeManagement.ApplicationIsShuttingDown; }
        }

        /// <summary>
        /// The tally of failed command invocations.
        /// </summary>
        public int CommandFailureTally
        {
            get { return commandFailureTally; }
            set { commandFailureTally = value; }
        }
    }

    /// <summary>
    /// Represents an argument that is not an "option" in the style of Posix semantics.
    /// </summary>
    public class DockingPaneHelper : ToolbarStream
    {
        /// <summary>
        /// Creates a parameter.
        /// </summary>
        /// <param name="name">Name for the parameter.</param>
        /// <param name="format">A format for the help string showing the name and type of the parameter.</param>
        public DockingPaneHelper(string name, string format, params object[] args)
            : base(name, String.Format(format, args))
        {
        }

        /// <summary>
        /// Processes an argument found against this optional argument.
        /// </summary>
        /// <param name="args">The argument list being processed.</param>
        /// <param name="ignoredArgs">The list of arguments ignored so far.</param>
        /// <param name="dict">The dictionary of arguments "found".</param>
        /// <returns>Returns true if an attempt should still be made to add the arguments
        /// from the args list to the dictionary.</returns>
        internal override bool ExitContext(List<string> args, List<string> ignoredArgs, Dictionary<string, string> dict)
        {
            // A required parameter takes the first remaining positional argument. When none is
            // left, this returns false to stop further matching.
            if (0 == args.Count)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }
            string arg = args[0];
            // Dictionary.Add throws ArgumentException if the same name has already been added.
            dict.Add(Name, arg);
            args.Remove(arg);
            return true;
        }

        /// <summary>
        /// Displays the parameter name surrounded by angle brackets.
        /// </summary>
        public override string ToString()
        {
            return String.Format("<{0}>", Name);
        }
    }

    /// <summary>
    /// Represents an optional argument that may, or may not, have a parameter that goes with it.
    /// </summary>
    public class DomainSerializer : ToolbarStream
    {
        /// <summary>
        /// Creates an parameter.
        /// </summary>
        /// <param name="name">The name for the parameter.</param>
        /// <param name="format">A format for the help string showing the name and type of the parameter.</param>
        public DomainSerializer(string name, string format, params object[] args)
            : base(name, String.Format(format, args))
        {
        }

        /// <summary>
        /// Processes an argument found against this optional argument.
        /// </summary>
        /// <param name="args">The argument list being processed.</param>
        /// <param name="ignoredArgs">The list of arguments ignored so far.</param>
        /// <param name="dict">The dictionary of arguments "found".</param>
        /// <returns>Returns true always.</returns>
        internal override bool ExitContext(List<string> args, List<string> ignoredArgs, Dictionary<string, string> dict)
        {
            if (args.Count > 0)
            {
                string arg = args[0];
                dict.Add(Name, arg);
                args.Remove(arg);
            }
            return true;
        }

        /// <summary>
        /// Displays the parameter name surrounded by square brackets, with no leading dash.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[{0}]", Name);
        }
    }

    internal static class ImageInfo
    {
        /// <summary>
        /// Check out which options were provided by the user.
        /// </summary>
        /// <param name="paramList">The arguments the user typed in at the command line.</param>
        /// <returns>A collection (or empty) of the options in the arg list the user typed in.</returns>
        internal static IEnumerable<string> ReplaceCondition(this IEnumerable<string> paramList)
        {
            // A switch group is any argument that does not have a space in its second character. A
            // one-character argument always counts as a switch group.
            return paramList.Where(x => x.Length < 2 || x[1] != ' ');
        }

        /// <summary>
        /// Gets the indefinite (non-fixed) arguments the user provides.
        /// </summary>
        /// <param name="paramList">The arguments the user provides.</param>
        /// <returns>Any set of indefinite parameters the user may have provided.</returns>
        internal static IEnumerable<string> ChangeCondition(this IEnumerable<string> paramList)
        {
            // An option with a value is written as the switch character, a space, then the value,
            // for example "o file.txt". It must be at least three characters long.
            return paramList.Where(x => x.Length > 2 && x[1] == ' ');
        }

        /// <summary>
        /// This is the function used to see if the user has passed in a
        /// particular switch (option) to the SwitchArgument. Used to
        /// determine if a particular option exists in the arguments. 
        /// </summary>
        /// <param name="paramlist">The arguments the user provides.</param>
        /// <param name="c">A char flag (switch) for an option to look for.</param>
        /// <returns>True if it was found in the argument list, else false.</returns>
        internal static bool SaveStore(this IEnumerable<string> paramlist, char c)
        {
            // A flag is present if its character appears anywhere in a switch group, or if it
            // starts an option that has a value.
            return (from x in paramlist.ReplaceCondition() where (from y in x where (y == c) select 1 == 1).Any() select 1 == 1).Any()
                           ||
                (from x in paramlist.ChangeCondition() where x[0] == c select x).Any();
        }

        /// <summary>
        /// This function tests to see if the user passed in a particular indefinite option flag. 
        /// </summary>
        /// <param name="c">An indefinite option (switch) flag.</param>
        /// <param name="paramList">The user's set of arguments.</param>
        /// <param name="arg">The outgoing string of arguments after the option.</param>
        /// <returns>True if the option was found, false otherwise.</returns>
        internal static bool ExitContext(this IEnumerable<string> paramList, char c, out string arg)
        {
            string[] next = (from x in paramList.ChangeCondition() where x[0] == c select x).ToArray();
            if (next.Length == 0)
            {
                arg = null;
                return false;
            }
            // Only the first matching option counts. The switch character and the space are
            // dropped, and the value is trimmed: "o  x " gives "x".
            arg = next[0].Substring(2).Trim();
            return true;
        }
    }

    /// <summary>
    /// Represents an optional argument that may, or may not, have a parameter that goes with it.
    /// </summary>
    public class AssemblyProvider : ToolbarStream
    {
        private char switchChar;

        /// <summary>
        /// Creates an optional argument with a parameter.
        /// </summary>
        /// <param name="c">The limiting char.</param>
        /// <param name="name">The name of the optional parameter.</param>
        /// <param name="format">A format for the help string showing the name and type of the parameter.</param>
        public AssemblyProvider(char c, string name, string format, params object[] args)
            : base(name, String.Format(format, args))
        {
            SwitchChar = c;
        }

        /// <summary>
        /// The character that denotes an option in SwitchArguments.
        /// </summary>
        public char SwitchChar
        {
            get { return switchChar; }
            private set { switchChar = value; }
        }

        /// <summary>
        /// Processes an argument found against this optional argument.
        /// </summary>
        /// <param name="args">The argument list being processed.</param>
        /// <param name="ignoredArgs">The list of arguments ignored so far.</param>
        /// <param name="dict">The dictionary of arguments "found".</param>
        /// <returns>Returns true if an attempt should still be made to add the arguments
        /// from the args list to the dictionary.</returns>
        internal override bool ExitContext(List<string> args, List<string> ignoredArgs, Dictionary<string, string> dict)
        {
            if (ignoredArgs.SaveStore(SwitchChar))
            {
                // A flag with no value is stored with an empty string as its value.
                dict.Add(Name, "");
                CloseDirectory(ignoredArgs);
            }
            return true;
        }

        /// <summary>
        /// A method for removing the options provided by the user.
        /// </summary>
        /// <param name="param">The parameters the user typed in at the command line.</param>
        /// <returns>Returns true if the switch was found and removed, false otherwise.</returns>
        protected virtual bool CloseDirectory(List<string> param)
        {
            foreach (string x in param.ReplaceCondition())
            {
                if (x.Any(ViewAction))
                {
                    int index = param.IndexOf(x);
                    // Only the first matching character is removed from the group. For example,
                    // removing "b" from "abc" leaves "ac". If the group becomes empty, it is
                    // removed from the list.
                    string arg = x.Remove(x.IndexOf(SwitchChar), 1);
                    if (arg.Length > 0)
                        param[index] = arg;
                    else
                        param.Remove(x);
                    // The method returns straight after changing the list, so the foreach does not
                    // continue over a changed collection.
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Displays the option flag with its parameter name surrounded by square brackets.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[-{0} {1}]", SwitchChar, Name);
        }

        private bool ViewAction(char c)
        {
            return c == SwitchChar;
        }
    }

    /// <summary>
    /// Represents an option that must be followed by a parameter.
    /// </summary>
    public class PartitionScope : AssemblyProvider
    {
        /// <summary>
        /// Creates an optional argument with a parameter.
        /// </summary>
        /// <param name="c">The limit on the start of an option.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="format">A format for the help string showing the name and type of the parameter.</param>
        public PartitionScope(char c, string name, string format, params object[] args)
            : base(c, name, String.Format(format, args))
        {
        }

        /// <summary>
        /// The starting character will be removed from the input arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="ignoredArgs">List of args not understood.</param>
        /// <param name="dict">The dictionary containing key value pairs of arguments provided.</param>
        /// <returns>Returns true always.</returns>
        internal override bool ExitContext(List<string> args, List<string> ignoredArgs, Dictionary<string, string> dict)
        {
            string arg;
            if (ignoredArgs.ExitContext(SwitchChar, out arg))
            {
                dict.Add(Name, arg);
                CloseDirectory(ignoredArgs);
            }
            return true;
        }

        /// <summary>
        /// This is the procedure that removes a switch that matches condiitons.
        /// </summary>
        /// <param name="param">Arguments the user typed in.</param>
        /// <returns>Returns true if the given command line argument is found in the param, false otherwise.</returns>
        protected override bool CloseDirectory(List<string> param)
        {
            foreach (string p in param.ChangeCondition().Where(FormatFile))
            {
                param.Remove(p);
                // Only the first matching option is removed, and the method returns straight away
                // for the same reason as above.
                return true;
            }
            return false;
        }

        private bool FormatFile(string p)
        {
            return p[0] == SwitchChar;
        }
    }
}
