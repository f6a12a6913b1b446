using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// CommandStream contains all the necessary for an application to use a command interpreter interface.
    /// An application adds commands with RebuildDialog (or groups of commands with AddFile) that are
    /// executed when their name is read by the interpreter loop in BuildTextFile.
    /// The loop reads lines from the console until ExitTeltanex is called, the input ends or the
    /// EXIT command registered by RegisterDialog is run.
    /// The built-in commands BATCH (run a batch file or a directory of batch files) and PRIORITY
    /// (set the priority of the interpreter thread) are always available.
    /// </summary>
    public class CommandStream : Singleton<CommandStream>
    {
        /// <summary>
        /// Creates the interpreter with its root group and the built-in commands.
        /// </summary>
        public CommandStream()
        {
            // The root group is both the starting position and the level the prompt path is built
            // from; it must be set before any command is registered.
            ClearMenuItem = rootGroup;
            // BATCH and PRIORITY are added to the root group, so they are found only when the
            // current group is the root or a line names them from there.
            RebuildDialog(new AspectResolver(batchKeyword, "<file path> Load and run a batch file.",
                new AddinInfo(BatchCommand)));
            RebuildDialog(new AspectResolver(priorityKeyword, "<Priority> Set the priority of the command interpreter",
                new AddinInfo(PriorityCommand)));
        }

        #region Built-in commands

        /// <summary>
        /// A "quit" command.
        /// </summary>
        public void RegisterDialog()
        {
            // Registering a name twice raises ArgumentException from the group; it is rethrown so
            // a second call says which command clashed.
            try
            {
                RebuildDialog(new AspectResolver("EXIT", "Exit the interpreter.",
                    new AddinInfo(QuitCommand)));
            }
            catch (ArgumentException myException)
            {
                throw new InvalidOperationException("Exit command has already been added", myException);
            }
        }
        #endregion
        /// <summary>
        /// This is my alternative to boost::program_options for these 1-3 short and simple commands calls.
        /// e.g.
        /// CmdInterp.CommandStream.FindSymbol(mArgs, "-n") would return the value passed for the switch
        /// "-n" or null if it is not passed.
        /// If you set ignoreCase to false the case will be considered, otherwise it will not matter that you 
        /// call it as "-N" because you must pass "-n arg" (possibly arg is "" if so).
        /// </summary>
        /// <param name="commandLine">The command line arguments to search.</param>
        /// <param name="switchName">The switch to find.</param>
        /// <param name="ignoreCase">Whether the case of the switch is ignored.</param>
        /// <returns>The value following the switch, or null if the switch is not present.</returns>
        /// <exception cref="ArgumentException">The switch is the last argument.</exception>
        public static string FindSymbol(string[] commandLine, string switchName, bool ignoreCase = true)
        {
            // Comparison uses the current culture, so matching "-n" against "-N" depends on the
            // culture's case rules as well as ignoreCase.
            StringComparison comparison = (ignoreCase) ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

            // for all locations in the command line
            for (int index = 0; index < commandLine.Length; index++)
            {
                // if the matching is correct
                if (String.Equals(commandLine[index], switchName, comparison))
                {
                    // then make sure there is a next place in the array (ie a following paramater)
                    // otherwise, the command is malformed and we throw
                    int valueIndex = index + 1;
                    // A switch given as the last element has no value, which is treated as
                    // malformed rather than as absent.
                    if (valueIndex >= commandLine.Length)
                    {
                        throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                    }
                    return commandLine[valueIndex]; // and return that value
                }
            }
            // Null means the switch is absent; an empty string means it was given with an empty
            // value.
            return null;
        }

        /// <summary>
        /// Cleared by ExitTeltanex and the EXIT command; the loop and batch runs read it through
        /// IsRunning.
        /// </summary>
        private bool keepRunning = true; // our hint that we should keep looping until told to stop

        #region Instance methods

        /// <summary>
        /// Sets the writer that every non-empty input line is echoed to, usually you want Console.Out here.
        ///
        /// If you make this null, then no lines are echoed.
        /// </summary>
        /// <param name="writer"></param>
        public void CloseFunction(TextWriter writer)
        {
            // Null turns echoing off; ProcessLine checks for null before every write.
            shellWriter = writer;

            traceSource.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer);
        }


        /// <summary>
        /// The trace source is flushed and closed when the instance is finalized, so trace output
        /// written after that point is lost.
        /// </summary>
        ~CommandStream()
        {
            traceSource.Flush();
            traceSource.Close();
        }

        /// <summary>
        /// The trace source used by the interpreter.
        /// </summary>
        public TraceSource ExitStream
        {
            get { return traceSource; }
        }

        /// <summary>
        /// The prefix written before the prompt and before the interpreter's messages.
        /// </summary>
        public string SearchActivator { get; set; } = "";

        /// <summary>
        /// Retrieve the current position in the tree of commands
        /// If you were calling from commandline and the default was returned
        /// it would be in the root directory of the commands
        /// </summary>
        public DatabaseDictionary ClearMenuItem { get; internal set; }

        /// <summary>
        /// Sets the prefix written before the prompt and before the interpreter's messages.
        /// </summary>
        /// <param name="prefix">The new prefix.</param>
        public void InsertActivity(string prefix)
        {
            SearchActivator = prefix;
        }

        /// <summary>
        /// Adds a new command to the collection of commands known by the parser.
        /// </summary>
        /// <param name="command">A command (or group) to add to command collection.</param>
        public void RebuildDialog(TemplateQueue command)
        {
            rootGroup.ResolvePackage(command);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", command.Name);
        }

        /// <summary>
        /// Adds a group of commands to the collection of commands known by the parser 
        /// </summary>
        /// <param name="groupName">The unique name of the group of commands</param>
        /// <param name="description">The descirption of the group</param>
        /// <returns>DatabaseDictionary, which is suitable for adding commands to.</returns>
        public DatabaseDictionary AddFile(string groupName, string description = null) => this.rootGroup.ReduceGroup(groupName, description);

        /// <summary>
        /// Removes the command with the specified name.
        /// </summary>
        /// <param name="command">The command to remove.</param>
        /// <remarks>The list of commands doesn't allow deletes.</remarks>
        public void RebuildConfig(AspectResolver command)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }



        /// <summary>
        /// Get the rest of the line (after the current command-line argument
        /// being processed) as a single string. This is to be used as the
        /// last parameter for a command, for instance in an echo command,
        /// to get the string to be displayed. An exception is thrown
        /// if there are no parameters to return.
        /// </summary>
        /// <returns>The rest of the line.</returns>
        public String BuildReference()
        {
            // first make sure there is an argument left
            if (argumentIndex < arguments.Length)
            {
                // we need a string builder to build the concatenated string
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                // now loop trhough the remaining arguments
                while (argumentIndex < arguments.Length)
                {
                    // concatanate and up the count
                    s.Append(arguments[argumentIndex++]);
                    // and add the whitespace back in
                    if (argumentIndex < arguments.Length)
                        s.Append(' ');
                }
                // Arguments are rejoined with single spaces, so runs of spaces in the original
                // line are not kept: "echo a   b" yields "a b".
                string restOfLine = s.ToString();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", restOfLine);
                return restOfLine; // string conversion
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new ApplicationException("Argument expected.");
            }
        }

        /// <summary>
        /// Gets the value of the next argument as an integer, and
        /// updates the position, so that this method can be called
        /// enough times to get all the remaining arguments as integers.
        /// Only makes sense for commands that imply that their
        /// arguments are strings/tokens.
        /// </summary>
        /// <param name="value">return variable, where the integer will be returned</param>
        public void AttachImage(out int value)
        {
            if (argumentIndex < arguments.Length)
            {
                string argument = arguments[argumentIndex]; // get the argument
                argumentIndex++; // and update
                // Convert.ToInt32 throws FormatException or OverflowException for bad text; the
                // index has already advanced, so that token is consumed even on failure.
                value = Convert.ToInt32(argument); // convert it to an integer
                traceSource.TraceInformation("GetInt has set the out var to be {0}", value); // let the observers know
            }
            else
            {
                // An out parameter must be assigned before the throw.
                value = 0; // set the variable to a benign value
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected."); // and throw back to user code
            }
        }

        /// <summary>
        /// Gets the value of the next argument as an integer, and
        /// updates the position, so that this method can be called
        /// enough times to get all the remaining arguments as integers.
        /// Only makes sense for commands that imply that their
        /// arguments are strings/tokens.
        /// </summary>
        /// <returns>The integer retrieved</returns>
        public int AttachImage()
        {
            if (argumentIndex < arguments.Length)
            {
                string argument = arguments[argumentIndex];
                argumentIndex++;
                int value = Convert.ToInt32(argument); // convert it to an integer
                traceSource.TraceInformation("GetInt returns {0}", value);
                return value;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        /// <summary>
        /// Gets the value of the next argument as a double, and
        /// updates the position, so that this method can be called
        /// enough times to get all the remaining arguments as doubles.
        /// Only makes sense for commands that imply that their
        /// arguments are strings/tokens.
        /// </summary>
        /// <returns>The double retrieved</returns>
        public double SplitProject()
        {
            if (argumentIndex < arguments.Length)
            {
                string argument = arguments[argumentIndex];
                argumentIndex++;
                // Parsing uses the current culture, so "1.5" and "1,5" are read differently on
                // different machines.
                double value = Convert.ToDouble(argument); // convert it to a double
                traceSource.TraceInformation("GetDouble returns {0}", value);
                return value;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
                throw new InterpArgumentException("Double argument expected.");
            }
        }


        /// <summary>
        /// Gets the value of the next argument as a string, and
        /// updates the position, so that this method can be called
        /// enough times to get all the remaining arguments as strings.
        /// Only makes sense for commands that imply that their
        /// arguments are strings/tokens.
        /// e.g. string s1 = DeployStream(), s2 = DeployStream(), s3 = DeployStream();
        /// Note, that if the first character of the string is '"' that the
        /// command will attach all the remaining strings together until it
        /// sees a closing '"'.
        /// </summary>
        /// <returns>The string token retrieved</returns>
        public String DeployStream()
        {
            if (argumentIndex < arguments.Length)
            {
                // A token opening with a quote pulls in following tokens until one ends with a
                // quote, or until the line ends if none does.
                string token = arguments[argumentIndex++];
                System.Text.StringBuilder s = new System.Text.StringBuilder(token);
                // A single token such as "\"abc\"" both starts and ends with a quote, but the loop
                // still appends the next token, because only appended tokens are tested for the
                // closing quote.
                if (token.StartsWith("\""))
                    while (argumentIndex < arguments.Length)
                    {
                        s.Append(' ');
                        s.Append(arguments[argumentIndex]);
                        if (arguments[argumentIndex++].EndsWith("\""))
                            break;
                    }
                traceSource.TraceInformation("GetToken returns {0}", s.ToString());
                // Trim strips every leading and trailing quote, so quoted and unquoted forms
                // return the same text; inner quotes remain.
                return s.ToString().Trim(new char[] { '"' });
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new InterpArgumentException("String argument expected.");
            }
        }

        /// <summary>
        /// Gets the value of the next argument as a bool, and
        /// updates the position, so that this method can be called
        /// enough times to get all the remaining arguments as bools.
        /// Only makes sense for commands that imply that their
        /// arguments are strings/tokens.
        /// </summary>
        public bool LoadPartition()
        {
            // Input is upper-cased first, so "t", "True" and "FALSE" are all accepted.
            string s = DeployStream().ToUpper();
            if (s is "T" || s is "TRUE")
                return true;
            else if (s is "F" || s is "FALSE")
                return false;
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
                throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
            }
        }

        /// <summary>
        /// Determines if all the arguments of the command
        /// have already been gotten from these input tokens
        /// </summary>
        /// <returns>true if no arguments are left.</returns>
        public bool CleanAssistant()
        {
            return argumentIndex >= arguments.Length;
        }

        /// <summary>
        /// Main loop for the command interpreter. This must be called AFTER all of the commands have been specified.
        /// If commandLine and switchName are given and commandLine holds switchName followed by a path,
        /// that path is first run with the BATCH command before the loop reads lines from the console.
        /// </summary>
        /// <param name="commandLine">The command line arguments to search for the batch switch.</param>
        /// <param name="switchName">The switch whose value is a batch file or directory to run.</param>
        public void BuildTextFile(string[] commandLine = null, string switchName = null)
        {
            string batchPath = null;
            // The batch switch is looked up only when both a command line and a switch name are
            // supplied.
            if ((commandLine != null && !string.IsNullOrEmpty(switchName)))
            {
                try
                {
                    // ignore case here - so DIRECTORY or directory both match.
                    batchPath = FindSymbol(commandLine, switchName);
                }
                catch (ArgumentException e)
                {
                    // A switch with no following value is reported and the loop still starts,
                    // without a batch run.
                    Console.WriteLine(e);
                }
            }
            try
            {
                // If the switch came up with a value, then execute it using the batch command.
                if (!string.IsNullOrEmpty(batchPath))
                {
                    // The batch runs before the first prompt, and may itself end the loop by
                    // running EXIT.
                    HideBuilderPlaceholder(batchPath);
                }
                // loop until there is a reason to stop - either a command calling for exit,
                // or the end of the input.
                while (IsRunning)
                {
                    PrintPrompt(); // print a prompt
                    string s = Console.ReadLine();
                    // Null means end of input, for example a closed or redirected stdin, and ends
                    // the loop.
                    if (s is null)
                        break;  // with no value break out of the loop.
                    ProcessLine(s); // process this input line
                    // An empty line produces no output of its own, so a newline is written to keep
                    // the next prompt on a fresh line.
                    if (string.IsNullOrEmpty(s))
                        Console.Out.Write(Console.Out.NewLine); // write a newline back
                }
            }
            catch (Exception myException) // catch all other exceptions
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", myException);
                // Exceptions escaping the loop are always traced, but rethrown only when this flag
                // is set; otherwise the loop just returns.
                if (ProcessUtil.NavigateGroup)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the given batch file or directory with the batch command.
        /// </summary>
        /// <param name="batchPath">The batch file or directory.</param>
        private void HideBuilderPlaceholder(string batchPath)
        {
            // We have to use the Batch and not the commands individually so that we can preserve nesting of commands within batches
            ProcessLine($"BATCH \"{batchPath}\"");
        }

        /// <summary>
        /// Exit the main interpreter loop, when possible after the current command has run.
        /// No need to lock since two writes unlikely to cause CPU exceptions.
        /// </summary>
        public void ExitTeltanex()
        {
            // The flag is read only between lines, so a command that is running finishes before
            // the loop stops.
            keepRunning = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        /// <summary>
        /// Parse the underlying string in parts, extract the next command from the command
        /// set and have it handled by the associated function
        /// </summary>
        /// <param name="line"></param>
        private void ProcessLine(string line)
        {
            // echo the line if a writer is set
            if (shellWriter != null && line.Length > 0)
            {
                // write the line and then add a carriage return/line feed after it.
                shellWriter.WriteLine(line);
            }
            // Split up all of the elements of the command language.
            lastIdSplit(line);
            // Index 0 is the command name, so argument readers begin at 1.
            argumentIndex = 1;

            // get the string that matches the command
            string keyValue = arguments.Length > 0 ? arguments[0] : ""; // index value in the commands collection 
            // A dotted name such as "GRP.CMD x" is split into "GRP CMD x", so dotted paths and
            // space-separated paths resolve the same way.
            if (keyValue.Contains("."))
            {
                string[] split = keyValue.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // Example: split ["GRP","CMD"] with arguments ["GRP.CMD","x"] gives a length of 2
                // + 2 - 1 = 3.
                string[] newSplit = new string[split.Length + arguments.Length - 1];
                Array.Copy(split, 0, newSplit, 0, split.Length);
                Array.Copy(arguments, 1, newSplit, split.Length, arguments.Length - 1);
                arguments = newSplit;
                keyValue = arguments != null && arguments.Length > 0 ? arguments[0] : ""; // index value in the commands collection 
            }
            // The group is saved so that a one-line "group command" call can return to it after
            // the command runs.
            DatabaseDictionary old = ClearMenuItem;
            bool wasGroupChanged = false;
            try
            {
                // this is the search for the command
                TemplateQueue foundCommandCell = ClearMenuItem.CloneForm(keyValue);
                AspectResolver foundCommand = foundCommandCell as AspectResolver;
                while (foundCommand == null && foundCommandCell != null)
                {
                    // found a group, we can move into this group
                    if (foundCommandCell is DatabaseDictionary group)
                    {
                        // LastLevel links the group to its parent; PrintPrompt walks these links
                        // back to the root.
                        group.LastLevel = ClearMenuItem;
                        ClearMenuItem = group;
                        wasGroupChanged = true;

                        // get the next one which must be in this group
                        if (arguments.Length > argumentIndex)
                        {
                            keyValue = arguments[argumentIndex];
                            argumentIndex++;
                            foundCommandCell = ClearMenuItem.CloneForm(keyValue);
                            foundCommand = foundCommandCell as AspectResolver;
                        }
                        else
                            foundCommandCell = null;
                    }
                    else
                    {
                        // neither a command nor a group
                        foundCommandCell = null;
                        // Any other kind of entry ends the search without running anything.
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }
                if (foundCommand != null)
                {
                    try
                    {
                        // The handler reads its arguments through the reader methods on this
                        // instance, using the shared arguments and argumentIndex.
                        foundCommand.OrderOutline(); // call with the arguments given
                        // the command should have used up all of the arguments
                        if (argumentIndex < arguments.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.", SearchActivator,
                                    arguments.Length - argumentIndex > 1 ? "s" : "");
                        }
                    }
                    catch (InterpArgumentException argmentEr)
                    {
                        Console.WriteLine(argmentEr.Message);
                    }
                    catch (ApplicationException argmentEr)
                    {
                        Console.WriteLine("{0} Application exception calling command:", SearchActivator);
                        Console.WriteLine("{0}", argmentEr);
                    }
                    catch (Exception argmentEr)
                    {
                        Console.WriteLine("{0} System exception calling command:", SearchActivator);
                        Console.WriteLine("{0}", argmentEr);
                    }
                    // Restored only after a command has run; a line that only names a group keeps
                    // the new group current.
                    if (wasGroupChanged)
                    {
                        ClearMenuItem = old;
                    }
                }
                else if (!wasGroupChanged)
                {
                    // Empty lines are ignored silently instead of being reported as unknown.
                    if (line != "")
                    {
                        Console.WriteLine("{0} Could not find command \"{1}\".", SearchActivator, line);
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.",
                                                   line);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                if (line != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", SearchActivator, line);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!",
                                               line);
                }
            }
        }

        /// <summary>
        /// Splits an input line into its space separated arguments.
        /// </summary>
        /// <param name="line">The input line.</param>
        private void lastIdSplit(string line)
        {
            // Splitting on spaces only, with empty entries removed, means tabs stay inside tokens.
            arguments = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Print a prompt consisting of the path of the current group
        /// </summary>
        private void PrintPrompt()
        {
            Console.Write(SearchActivator); // write out our line prefix
            Stack<DatabaseDictionary> levels = new Stack<DatabaseDictionary>();
            // Walks from the current group to the root through LastLevel, pushing each level, so
            // the pop order runs from the root downward.
            for (DatabaseDictionary level = ClearMenuItem; level != null; level = level.LastLevel)
            {
                levels.Push(level);
            }
            // The root is dropped, so at the root the prompt is just the prefix and ": ", and one
            // level down it is ".GRP: ".
            levels.Pop();

            foreach (DatabaseDictionary parent in levels)
            {
                Console.Write("." + parent.Name);
            }
            Console.Write(": ");
        }

        /// <summary>
        /// Called by the batch command to run a batch file.
        /// Lines starting with '#' are skipped; the run stops when the interpreter is stopped.
        /// </summary>
        /// <param name="path"></param>
        private void RunBatchFile(string path)
        {
            // Checked on entry so that nested BATCH calls stop once EXIT has been run.
            if (!IsRunning)
                return;

            Console.WriteLine("Running batch file \"{0}\":", path);

            int lineNumber = 1;
            try
            {
                using (StreamReader reader = File.OpenText(path))
                {
                    string line;
                    // IsRunning is tested before every line, so EXIT inside a batch stops the rest
                    // of the file.
                    while (IsRunning && (line = reader.ReadLine()) != null)
                    {
                        // if it starts with # it is a comment
                        if (!line.StartsWith("#"))
                            ProcessLine(line);  // process the line of the file
                        // Counted for every line read, comment lines included, so the error
                        // message gives the file's own line number.
                        lineNumber++;
                    }
                }
            }
            catch (FileNotFoundException argException)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", path, argException.Message);
            }
            catch (Exception argException)
            {
                // An exception escaping a command handler is already caught in ProcessLine, so
                // this reports file-reading errors.
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineNumber, path, argException.Message);
            }
            Console.WriteLine("Batch file run completed.");
        }

        /// <summary>
        /// Runs all of the batch files in an entire directory tree
        /// </summary>
        /// <param name="path"></param>
        private void RunBatchDirectory(string path)
        {
            if (!IsRunning)
                return;

            // Files in a directory run before its subdirectories; their order is whatever the file
            // system returns.
            DirectoryInfo dir = new DirectoryInfo(path);

            // iterate over all of the files and run them
            foreach (FileInfo fileInfo in dir.GetFiles())
                RunBatchFile(fileInfo.FullName);

            // recurse over all of the directories and call the same
            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
                RunBatchDirectory(subDirectory.FullName);
        }

        /// <summary>
        /// The batch command: runs the given batch file, or all batch files below the given directory.
        /// </summary>
        private void BatchCommand()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");

            string filename = string.Empty;

            try
            {
                filename = DeployStream();
            }
            catch (ApplicationException myException)
            {
                // Any reader failure is caught here, so BATCH with no argument prints a message
                // and returns.
                Console.WriteLine("Encountered an error with file path '{0}': {1}", filename, myException.Message);
                return;
            }

            // Quotes are removed again because HideBuilderPlaceholder wraps the path in quotes,
            // and a path containing spaces is only rejoined when it is quoted.
            filename = filename.Replace("\"", "");

            // GetAttributes throws for a path that does not exist; ProcessLine catches that and
            // prints it as a system exception.
            if ((File.GetAttributes(filename) & FileAttributes.Directory) == FileAttributes.Directory)
                RunBatchDirectory(filename);
            else
                RunBatchFile(filename);
        }

        private void PriorityCommand()
        {
            string prio = DeployStream();
            // Enum.Parse is case-sensitive here, so "Highest" works and "highest" throws; it also
            // accepts numeric text.
            ThreadPriority p = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), prio);
            Thread.CurrentThread.Priority = p;
        }

        private void QuitCommand()
        {
            keepRunning = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Either EXIT or application shutdown ends the loop and any batch run.
        /// </summary>
        private bool IsRunning => keepRunning && !LifetimeManagement.ApplicationIsShuttingDown;
        /// <summary>
        /// A property to tweak the number of failures, which can occur
        /// while parsing the command line.
        /// </summary>
        public int CommandFailureTally { get; set; }
        #endregion

        #region Private data members
        TextWriter shellWriter;
        readonly System.Diagnostics.TraceSource traceSource = new System.Diagnostics.TraceSource("PRIRORA.Interp", System.Diagnostics.SourceLevels.Warning);
        // command options
        /// <summary>
        /// Name of the command that runs a batch file or directory.
        /// </summary>
        const string batchKeyword = "BATCH";
        /// <summary>
        /// Name of the command that sets the priority of the interpreter thread
        /// </summary>
        const string priorityKeyword = "PRIORITY";

        /// <summary>
        /// collection of commands this interpreter can handle
        /// </summary>
        readonly DatabaseDictionary rootGroup = new DatabaseDictionary("ROOT", "The root level", false);
        string[] arguments;
        int argumentIndex;
        #endregion
    }

    internal static class ServerStream
    {
        /// <summary>
        /// Keeps the switch groups, that is tokens whose second character is not a space, such as
        /// "-ab" as stored.
        /// </summary>
        internal static IEnumerable<string> UnregisterMemory(this IEnumerable<string> args)
        {
            return from literal in args 
                   where literal.Length < 2 || literal[1] != ' ' 
                   select literal;
        }

        /// <summary>
        /// Keeps "c value" entries: a switch character, a space, and at least one more character.
        /// </summary>
        internal static IEnumerable<string> RemoveToolbox(this IEnumerable<string> args)
        {
            return from literal in args 
                   where literal.Length > 2 && literal[1] == ' '
                   select literal;
        }

        /// <summary>
        /// A character matches a group if it appears anywhere in it, or a valued entry if it is
        /// that entry's first character.
        /// </summary>
        internal static bool UncheckSymbol(this IEnumerable<string> args, char inputChar)
        {
            string[] items = args.ToArray();
            return items.UnregisterMemory()
                   .Any(literal => literal.Any(c => c == inputChar))
                   || items.RemoveToolbox().Any(literal => literal[0] == inputChar)
                   ;
        }

        internal static bool EnableToolbar(this IEnumerable<string> args, char inputChar, out string argument)
        {
            string[] result = (from literal in args.RemoveToolbox()
                     where literal[0] == inputChar
                     select literal).ToArray();
            if (result.Length is 0)
            {
                argument = null;
                return false;
            }
            // Substring(2) drops the switch character and the space; "n  5 " gives "5". Only the
            // first match is used.
            argument = result[0].Substring(2).Trim();
            return true;
        }
    }
}
