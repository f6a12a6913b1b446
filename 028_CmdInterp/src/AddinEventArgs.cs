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
    /// Register commands.
    /// 
    /// RegisterPartition(...) reads input text lines until BuildAssembly or the EXIT command is called,
    /// looking for and processing commands.
    /// 
    /// Add commands by calling the ClearDockingPane method,
    /// giving it a RegistrySite object
    /// to represent that command in the parse tree.
    /// 
    /// A RegistrySite is an abstract concept: It includes the name of the command
    /// and the processing associated with the command.
    /// </summary>
    public class AddinEventArgs : PRIRORA.UtilsLib.Singleton<AddinEventArgs>
    {
        /// <summary>
        /// Only Warning and above are traced by default, so the Verbose and Information events
        /// below stay silent unless the source level is raised in configuration.
        /// </summary>
        private readonly System.Diagnostics.TraceSource _traceSource =
            new System.Diagnostics.TraceSource("PRIRORA.Interp", SourceLevels.Warning);

        /// <summary>
        /// A TraceSource object for tracing execution of the main loop.
        /// </summary>
        public TraceSource FormatTeltanex
        {
            get { return _traceSource; }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~AddinEventArgs()
        {
            // Runs on the finalizer thread, so the trace listeners must tolerate being flushed and
            // closed from a thread other than the one that traced.
            _traceSource.Flush();
            _traceSource.Close();
        }

        public EmulatorProvider CopyDrive { get; internal set; }

        /// <summary>
        /// The root node of the tree constituting the grammar of commands
        /// this AddinEventArgs recognizes,
        /// together with what do do when one of those commands is found.
        /// </summary>
        private readonly EmulatorProvider _tree = new EmulatorProvider("ROOT", "The root level", false);

        /// <summary>
        /// Controls looping in RegisterPartition.
        /// </summary>
        private bool _continue = true;

        private string _name = "";

        /// <summary>
        /// This AddinEventArgs name (or title) for error message reporting.
        /// </summary>
        public string FormatImage
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The number of actions that returned false.
        /// </summary>
        public int CommandFailureTally { get; set; }

        /// <summary>
        /// Optional writer for logging.
        /// </summary>
        private TextWriter _writer;

        /// <summary>
        /// Arguments of the command currently being executed.
        /// </summary>
        private string[] _argument;

        /// <summary>
        /// Position of next argument to read.
        /// </summary>
        private int _argPos;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AddinEventArgs()
        {
            // CopyDrive starts at the root and moves to a sub-level while a command inside that
            // level runs; ProcessLine puts it back afterwards.
            CopyDrive = _tree;

            // BATCH and PRIORITY are registered here, but EXIT is not; a caller must call LoadPane
            // to make the interpreter quittable by command.
            ClearDockingPane(new PartitionTree(COMMAND_BATCH, "<file path> Load and run a batch file.",
                new ActionTree(BatchCommand)));
            ClearDockingPane(new PartitionTree(COMMAND_PRIORITY, "<Priority> Set the priority of the command interpreter",
                new ActionTree(SetPriorityCommand)));
        }

        /// <summary>
        /// Find the named option in the args, get its value, and returns it.
        /// Throws ArgumentException if the value is missing.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="option"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static string AttachView(string[] args, string option, bool ignoreCase = true)
        {
            // Matching uses the current culture, so a switch such as "-f" matches "-F" only when
            // ignoreCase is true.
            var stringComparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

            for (var i = 0; i < args.Length; ++i)
            {
                // Only the first occurrence of the option is used; later repeats are ignored.
                if (!string.Equals(args[i], option, stringComparison)) continue;
                var valueIndex = i + 1;

                // A switch given as the last argument has no value, so this throws rather than
                // returning null, which is kept for "switch absent".
                if (valueIndex >= args.Length)
                {
                    throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                }

                return args[valueIndex];
            }

            return null;
        }

        /// <summary>
        /// Set the name used in the prompt and in messages.
        /// </summary>
        /// <param name="name"></param>
        public void RegisterPage(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Specify where error messages should be written.
        /// </summary>
        /// <param name="writer"></param>
        public void SelectBuilder(TextWriter writer)
        {
            _writer = writer;
            _traceSource.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer.ToString());
        }

        /// <summary>
        /// Add an action to the list of actions for this AddinEventArgs.
        /// </summary>
        /// <param name="addition"></param>
        /// <exception cref="ApplicationException"></exception>
        public void ClearDockingPane(RegistrySite addition)
        {
            _tree.RebuildDialog(addition);
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", addition.Name);
        }

        public EmulatorProvider FormatDockingPane(string toCreate, string toActivate = null)
        {
            return _tree.GenerateActivator(toCreate, toActivate);
        }

        /// <summary>
        /// Remove the given addition from the AddinEventArgs.
        /// </summary>
        /// <param name="removal"></param>
        /// <exception cref="ApplicationException"></exception>
        public void UpdateLine(PartitionTree removal)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Get the rest of the command line, all on one line with one space between arguments.
        /// </summary>
        /// <returns></returns>
        public string DisposeProject()
        {
            // Unlike the other readers, this throws ApplicationException, not
            // InterpArgumentException, so ProcessLine reports it as an application exception with
            // a stack trace.
            if (_argPos >= _argument.Length)
            {
                _traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new ApplicationException("Argument expected.");
            }

            var result = new StringBuilder();

            // Joins the remaining tokens with single spaces; runs of spaces in the typed line are
            // already lost by the split in ProcessLine, so "a   b" comes back as "a b".
            while (_argPos < _argument.Length)
            {
                result.Append(_argument[_argPos++]);
                if (_argPos < _argument.Length)
                    result.Append(' ');
            }

            var toReturn = result.ToString();
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", toReturn);
            return toReturn;
        }

        /// <summary>
        /// Get the next argument and return it as an int.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="InterpArgumentException">If there are no more arguments or the
        ///     next argument is not an int.</exception>
        public void OrderStore(out int value)
        {
            // The position advances before conversion, so a token that fails Convert.ToInt32 is
            // still consumed, and the FormatException is reported by ProcessLine as a system
            // exception.
            if (_argPos < _argument.Length)
            {
                var arg = _argument[_argPos];

                ++_argPos;
                value = Convert.ToInt32(arg);

                _traceSource.TraceInformation("GetInt has set the out var to be {0}", value);
                return;
            }

            value = 0;
            _traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        public int OrderStore()
        {
            if (_argPos < _argument.Length)
            {
                var arg = _argument[_argPos];

                ++_argPos;
                var toReturn = Convert.ToInt32(arg);

                _traceSource.TraceInformation("GetInt returns {0}", toReturn);
                return toReturn;
            }

            _traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// Get the next argument and return it as a double.
        /// </summary>
        /// <exception cref="InterpArgumentException">If there are no more arguments or the
        ///     next argument is not a double.</exception>
        public double UpdateStream()
        {
            if (_argPos < _argument.Length)
            {
                var arg = _argument[_argPos];

                ++_argPos;
                var toReturn = Convert.ToDouble(arg);

                _traceSource.TraceInformation("GetDouble returns {0}", toReturn);
                return toReturn;
            }

            _traceSource.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        /// <summary>
        /// Get the next argument and return it.
        /// If the next argument starts with '"' but
        /// does not end with '"' then get the next argument
        /// until end quote, comma-space separated.
        /// Strip the quotes from around the argument.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InterpArgumentException"></exception>
        public string ProcessMemory()
        {
            if (_argPos < _argument.Length)
            {
                var result = new StringBuilder(_argument[_argPos]);
                // Rejoins tokens the split broke apart: with tokens "\"my", "file\"", the result
                // is "my file". If no token ends in a quote, everything to the end of the line is
                // taken.
                if (_argument[_argPos++].StartsWith("\""))
                {
                    while (_argPos < _argument.Length)
                    {
                        // The rejoined pieces are separated by one space, not comma-space,
                        // whatever the original spacing was.
                        result.Append(' ');
                        result.Append(_argument[_argPos]);

                        if (_argument[_argPos++].EndsWith("\""))
                        {
                            break;
                        }
                    }
                }

                _traceSource.TraceInformation("GetToken returns {0}", result.ToString());
                // Trim removes every leading and trailing quote character, not just one pair.
                return result.ToString().Trim('"');
            }

            _traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }

        /// <summary>
        /// Get the next argument and return it as an bool.
        /// </summary>
        /// <exception cref="InterpArgumentException">If there are no more arguments or the
        ///     next argument is not an bool.</exception>
        public bool JoinVector()
        {
            // ToUpper means "t", "True" and "TRUE" are all accepted.
            var val = ProcessMemory().ToUpper();
            if (val == "T" || val == "TRUE")
            {
                return true;
            }

            if (val == "F" || val == "FALSE")
            {
                return false;
            }

            _traceSource.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// Return true if we used up all the command line arguments.
        /// </summary>
        /// <returns></returns>
        public bool IncreaseReference()
        {
            return _argPos >= _argument.Length;
        }

        /// <summary>
        /// Process commands.
        /// </summary>
        /// <param name="args">Array of command line arguments.</param>
        /// <param name="switchString">String identifying switch to read batch file name from.</param>
        public void RegisterPartition(string[] args = null, string switchString = null)
        {
            // execute batch file, if one was identified on the command line
            string fn = null;
            // The batch switch is read only when both args and switchString are given; a switch
            // with no following value is printed and the loop still starts interactively.
            if (args != null && !string.IsNullOrEmpty(switchString))
            {
                try
                {
                    fn = AttachView(args, switchString);
                }
                catch (ArgumentException xy)
                {
                    Console.WriteLine(xy);
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(fn))
                {
                    // The file name is wrapped in quotes so that ProcessMemory in BatchCommand
                    // rejoins a path containing spaces.
                    ProcessLine("BATCH \"" + fn + "\"");
                }

                while (ContinueLoop)
                {
                    WritePrompt();

                    var str = Console.ReadLine();
                    // Null means end of input, such as a closed or redirected stdin; stopping here
                    // avoids looping forever on an exhausted stream.
                    if (str == null)
                        break;
                    ProcessLine(str);

                    // An empty line prints a blank line so the next prompt starts on its own line.
                    if (string.IsNullOrEmpty(str))
                        Console.Out.Write(Console.Out.NewLine);
                }
            }
            catch (Exception ex)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);

                // Exceptions that escape the loop are logged and, unless HideEmulator is set,
                // swallowed, which ends the loop silently.
                if (PRIRORA.UtilsLib.ProcessUtil.HideEmulator)
                    throw;
            }
        }

        /// <summary>
        /// Break out of the command loop on the next line.
        /// </summary>
        public void BuildAssembly()
        {
            _continue = false;
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        /// <summary>
        /// Process a line of text.
        /// </summary>
        /// <param name="line"></param>
        private void ProcessLine(string line)
        {
            // Empty lines are not logged, but every other line is, including ones read from batch
            // files.
            if (_writer != null && line.Length > 0)
            {
                _writer.WriteLine(line); // Log the command line
            }

            // get array of tokens
            _argument = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            // Token 0 is the command name, so argument reading starts at position 1.
            _argPos = 1;

            var first = _argument.Length > 0 ? _argument[0] : "";
            // if there is a dot in the name, e.g. "drive.add", split it and prepend it to args
            if (first.Contains("."))
            {
                // split and prepend...
                var parts = first.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);

                // "drive.add x" becomes tokens "drive", "add", "x": 2 parts plus 2 tokens minus
                // the replaced one gives 3.
                var newArgs = new string[parts.Length + _argument.Length - 1];
                Array.Copy(parts, 0, newArgs, 0, parts.Length);
                Array.Copy(_argument, 1, newArgs, parts.Length, _argument.Length - 1);
                _argument = newArgs;

                first = _argument != null && _argument.Length > 0 ? _argument[0] : "";
            }

            var startLevel = CopyDrive;
            var foundNewLevel = false;
            try
            {
                // Lookup is from the current level, not the root, so a line typed while inside a
                // level resolves against that level first.
                var node = CopyDrive.UncheckBookmark(first);
                var actionNode = node as PartitionTree;

                while (actionNode == null && node != null)
                {
                    var levelNode = node as EmulatorProvider;
                    if (levelNode != null)
                    {
                        // if we matched a new level but not an action, then descend into that
                        // level and look for the command, with the next arg in "first" used on
                        // the next while loop iteration
                        levelNode.LastLevel = CopyDrive;
                        // Each matched level becomes current and records its parent so the prompt
                        // can show the path; a level typed with no action after it stays current
                        // for later lines.
                        CopyDrive = levelNode;
                        foundNewLevel = true;

                        // _argPos is advanced as each level name is taken, so the action later
                        // reads only the tokens after the full command path.
                        if (_argument.Length > _argPos)
                        {
                            first = _argument[_argPos];
                            ++_argPos;
                            node = CopyDrive.UncheckBookmark(first);
                            actionNode = node as PartitionTree;
                        }
                        else
                        {
                            // this will cause the while to exit 
                            node = null;
                        }
                    }
                    else
                    {
                        // this will cause the while to exit
                        node = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }

                if (actionNode != null)
                {
                    try
                    {
                        actionNode.ExitStub();

                        // if we didn't process the whole line, print a message
                        if (_argPos < _argument.Length)
                        {
                            // Tokens left unread by the action are reported but do not undo what
                            // the action did.
                            Console.WriteLine("{0} Unexpected argument{1}.", FormatImage,
                                _argument.Length - _argPos > 1 ? "s" : "");
                        }
                    }
                    catch (InterpArgumentException ae)
                    {
                        Console.WriteLine(ae.Message);
                    }
                    catch (ApplicationException appEx)
                    {
                        Console.WriteLine("{0} Application exception calling command:", FormatImage);
                        Console.WriteLine("{0}", appEx);
                    }
                    catch (Exception systemEx)
                    {
                        Console.WriteLine("{0} System exception calling command:", FormatImage);
                        Console.WriteLine("{0}", systemEx);
                    }
                    // The level is restored only when a command ran; if the line named just a
                    // level, CopyDrive stays there so later lines run inside it.
                    if (foundNewLevel)
                        CopyDrive = startLevel;
                }
                else if (!foundNewLevel && line != "")
                {
                    Console.WriteLine("{0} Could not find command \"{1}\".", FormatImage, line);
                    _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", line);
                }
            }
            catch (KeyNotFoundException)
            {
                if (line != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", FormatImage, line);
                    _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", line);
                }
            }
        }

        /// <summary>
        /// Write the command prompt.
        /// </summary>
        private void WritePrompt()
        {
            Console.Write(FormatImage);

            // print "path" to where we are in the command tree
            var stack = new Stack<EmulatorProvider>();
            // The chain is walked from the current level up to the root and pushed, so popping
            // gives root-first order.
            for (var level = CopyDrive; level != null; level = level.LastLevel)
            {
                stack.Push(level);
            }
            // The root is always at the top of the stack, so this removes it and prints only the
            // named levels, e.g. "Tool.drive: ".
            stack.Pop(); // remove root -- it's nameless
            foreach (var level in stack)
            {
                Console.Write(".");
                Console.Write(level.Name);
            }
            Console.Write(": ");
        }

        /// <summary>
        /// Process one batch file.
        /// </summary>
        /// <param name="file"></param>
        private void RunBatchFile(string file)
        {
            if (!ContinueLoop)
            {
                return;
            }
            Console.WriteLine("Running batch file \"{0}\":", file);

            var lineNumber = 1;
            try
            {
                using (var handle = File.OpenText(file))
                {
                    string line;
                    // Checking ContinueLoop per line lets EXIT inside a batch file stop the rest
                    // of that file and any further files.
                    while (ContinueLoop && (line = handle.ReadLine()) != null)
                    {
                        // Lines starting with '#' are skipped but still counted, so lineNumber
                        // matches the file's own line numbers in error messages.
                        if (!line.StartsWith("#"))
                        {
                            // we allow comments in batch command files
                            ProcessLine(line);
                        }
                        ++lineNumber;
                    }
                }
            }
            catch (FileNotFoundException fnfEx)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", file, fnfEx.Message);
            }
            catch (Exception ex)
            {
                // Errors in ProcessLine are caught there, so this mostly reports reading errors;
                // the line number is the one being read when it failed.
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineNumber, file, ex.Message);
            }

            Console.WriteLine("Batch file run completed.");
        }

        /// <summary>
        /// Process batch file(s) recursively.
        /// If given the path to a batch file, run that file.
        /// If given the path to a directory, process all batch files in that directory and
        ///     in subdirectories of that directory.
        /// </summary>
        /// <param name="path"></param>
        private void RunBatchDirectory(string path)
        {
            if (!ContinueLoop)
            {
                return;
            }
            var directoryInfo = new DirectoryInfo(path);

            // Files in this directory run before any subdirectory, and every file is run whatever
            // its extension.
            foreach (var file in directoryInfo.GetFiles())
            {
                RunBatchFile(file.FullName);
            }

            foreach (var subDir in directoryInfo.GetDirectories())
            {
                RunBatchDirectory(subDir.FullName);
            }
        }

        /// <summary>
        /// Load and run a batch file.
        /// </summary>
        private void BatchCommand()
        {
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");

            //get the file or directory name
            string fn = string.Empty;
            try
            {
                // InterpArgumentException is an ApplicationException here, so a missing path is
                // reported and the command returns without running anything.
                fn = ProcessMemory();
            }
            catch (ApplicationException aex)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", fn, aex.Message);
                return;
            }

            fn = fn.Replace("\"", ""); // remove quotes

            // GetAttributes throws on a missing path; that propagates to ProcessLine and is
            // printed as a system exception.
            if ((File.GetAttributes(fn) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                RunBatchDirectory(fn);
            }
            else
            {
                RunBatchFile(fn);
            }
        }

        /// <summary>
        /// Set priority.
        /// </summary>
        private void SetPriorityCommand()
        {
            var priorityString = ProcessMemory();
            // The name must match a ThreadPriority member exactly in case; an unknown name throws
            // ArgumentException, which ProcessLine reports.
            var priority = (ThreadPriority) Enum.Parse(typeof (ThreadPriority), priorityString);

            Thread.CurrentThread.Priority = priority;
        }

        /// <summary>
        /// Quit or exit.
        /// </summary>
        private void QuitCommand()
        {
            _continue = false;
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }

        /// <summary>
        /// Will going round the read line loop we're in continue execution?
        /// </summary>
        private bool ContinueLoop
        {
            // The loop also stops when the application as a whole is shutting down, not only on
            // EXIT.
            get { return _continue && !LifetimeManagement.ApplicationIsShuttingDown; }
        }

        /// <summary>
        /// Add a command to exit from the command interpreter.
        /// This cannot be done in the constructor because it needs to use the name.
        /// </summary>
        public void LoadPane()
        {
            try
            {
                ClearDockingPane(new PartitionTree("EXIT", "Exit the interpreter.", new ActionTree(QuitCommand)));
            }
            catch (ArgumentException e)
            {
                throw new InvalidOperationException("Exit command has already been added", e);
            }
        }

        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Reserved command names for ProcessCommand
        /// Batch:
        ///     The next argument is the name of a file containing commands to be executed.
        /// Priority:
        ///     Set the thread priority;
        ///     expects the next arg to be one of the values in the ThreadPriority Enum.
        /// </summary>
        private const string COMMAND_BATCH = "BATCH";
        private const string COMMAND_PRIORITY = "PRIORITY";
        // ReSharper restore InconsistentNaming
    }
}
