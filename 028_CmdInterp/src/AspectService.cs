#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using System.Linq;


#endregion

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents the interpreter service which is a singleton. Its methods are accessed through the singleton instance.
    /// This class provides methods for parsing input, building command tree, and executing commands. It can also be embedded
    /// in other apps to provide a command line interface.
    /// </summary>
    public class Interp : Singleton<Interp>
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public Interp()
        {
            // The root level is the starting context, so the prompt shows no level names and
            // lookups begin at the top of the tree.
            CurrentLevel = myRootLevel;

            // BATCH and PRIORITY are registered on the root level here; EXIT is added only by
            // ListAssistant, so a host that never calls it gives users no way to leave the loop
            // except end of input.
            AddCmd(new Cmd(defaultBatchCommand, "<file path> Load and run a batch file.", UnregisterGroup));
            AddCmd(new Cmd(priorityCodeHelper, "<Priority> Set the priority of the command interpreter", SaveStub));
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Utility to get args associated with a switch of form "-switch value" from command line args.
        /// </summary>
        /// <param name="currentCategory"> Command line args. Something like Environment.CommandLine. </param>
        /// <param name="generatorHeader"> Switch to use. Something like "-file". </param>
        /// <param name="filterInitialized"> If true performs case insensitive search for switch </param>
        /// <returns></returns>
        public static string CleanProcess(string[] currentCategory, string generatorHeader, bool filterInitialized = true)
        {

            // Do a search to locate the switch
            StringComparison p = filterInitialized ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            // Only the first occurrence of the switch counts; later repeats are ignored. With a
            // matching switch as the last element the method throws rather than returning null, so
            // callers must handle both outcomes.
            for (int f = 0; f < currentCategory.Length; f++)
            {

                // Found a match. 
                if (string.Equals(currentCategory[f], generatorHeader, p))
                {

                    // Locate next element right after match...
                    int resultTree = f + 1;

                    // ... but make sure it doesn't fall out of range.
                    if (resultTree >= currentCategory.Length) throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");

                    // Get the next element, which is the value of the switch
                    return currentCategory[resultTree];
                }
            }
            // Null means the switch is absent, which CmdInterpLoop treats the same as an empty
            // value: no batch file is run.
            return null;
        }

        #endregion

        #region Destruction, Cleanup

        /// <summary>
        /// Almost entirely for testing purposes, although there might be other uses
        /// </summary>
        ~Interp()
        {
            // The finalizer flushes and closes the trace source so buffered trace output is
            // written even if the singleton is never disposed explicitly.
            traceSource.Flush();
            traceSource.Close();
        }

        #endregion

        #region Properties

        public TraceSource Trace { get { return traceSource; } }

        #endregion

        #region Command Management

        /// <summary>
        /// Performs initialization of commands that should be defined right away.
        /// </summary>
        public void ListAssistant()
        {
            // Add command to exit from entering commands, if running interactively.
            try
            {
                // Adding a second command with the same name throws ArgumentException, so calling
                // this method twice fails; the wrap keeps the original exception as the inner one.
                AddCmd(new Cmd("EXIT", "Exit the interpreter.", AllocateToolbar));
            }
            catch (ArgumentException addCommandException)
            {
                // Add command method very nicely will set the command context and throw this exception upwards. We then can
                // catch it here and throw InvalidOperationException but make sure that the orignal exception is preserved
                // as the inner exception. This makes diagnostics of a tough case much more simple.
                throw new InvalidOperationException("Exit command has already been added", addCommandException);
            }
        }

        #endregion

        #region CommandContext

        /// <summary>
        /// Command context user display. This string is used when displaying the prompt
        /// </summary>
        public string RootPrompt { get { return contextString; } set { contextString = value; } }

        /// <summary>
        /// Current command context management
        /// </summary>
        public CmdLevel CurrentLevel { get { return currentVersion; } internal set { currentVersion = value; } }
        
        /// <summary>
        /// Command execution context user display string. This string is used when displaying the prompt
        /// </summary>
        /// <param name="currentCategory"></param>
        public void CloseAspect(string currentCategory)
        {
            // Changing this string changes the prompt prefix and the prefix of every error message
            // written by ShowResource.
            contextString = currentCategory;
        }

        #endregion

        #region Default Output

        /// <summary>
        /// Sets the output writer to which each executed command line is echoed.
        /// </summary>
        /// <param name="currentCategory"></param>
        public void SetWriter(TextWriter currentCategory)
        {
            // Once set, every non-empty command line run through ShowResource is echoed here,
            // including lines read from batch files. Null is rejected by the trace call below,
            // which calls ToString on it.
            optionsCache = currentCategory;
            traceSource.TraceEvent(TraceEventType.Information, 0,
                          "SetWriter called with {0}", currentCategory.ToString());
        }

        #endregion

        #region Command Tree Management

        /// <summary>
        /// Add a command to the command level
        /// </summary>
        /// <param name="currentCategory"> Command to add </param>
        public void AddCmd(CmdBase currentCategory)
        {
            // Every command is added to the root level, whatever the current context is.
            myRootLevel.AddCmd(currentCategory);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", currentCategory.Name);
        }

        /// <summary>
        /// Add a command level to the command tree
        /// </summary>
        /// <param name="currentCategory"> Name of new command level </param>
        /// <param name="generatorHeader"> Description of the new command level </param>
        /// <returns></returns>
        public CmdLevel FindOrAddLevel(string currentCategory, string generatorHeader = null)
        {
            // New levels are always created under the root level.
            return myRootLevel.FindOrAddLevel(currentCategory, generatorHeader);
        }

        /// <summary>
        /// Remove a command from the command interpreter; not yet supported
        /// </summary>
        /// <param name="currentCategory"> Command to remove </param>
        public void RemoveCmd(Cmd currentCategory)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        #endregion

        #region Usage Assistance

        /// <summary>
        /// Gets the rest of the command as a single string.
        /// </summary>
        /// <returns>Rest of the command</returns>
        /// <exception cref="ApplicationException"> if no argument is found
        /// </exception>
        public string RestOfLine()
        {
            // Consumes all remaining tokens, so any argument reader called afterwards throws.
            // Tokens were split on single spaces with empty entries removed, so runs of spaces
            // collapse to one: "a   b" comes back as "a b".
            if (commandTokenNumber < commandTokens.Length)
            {
                StringBuilder tree = new StringBuilder();
                while (commandTokenNumber < commandTokens.Length)
                {
                    tree.Append(commandTokens[commandTokenNumber++]);
                    if (commandTokenNumber < commandTokens.Length)
                        tree.Append(' ');
                }
                string result = tree.ToString();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", result);
                return result;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new ApplicationException("Argument expected.");
            }
        }

        /// <summary>
        /// Gets next command argument as an integer and advance the command argument token pointer.
        /// Estblished this way so most commands won't have to do direct command argument handling.
        /// </summary>
        /// <param name="currentCategory"></param>
        /// <exception cref="InterpArgumentException"> if no argument is found
        /// </exception>
        public void GetInt(out int currentCategory)
        {
            // The pointer advances before conversion, so a token that is not an integer is still
            // consumed when Convert.ToInt32 throws FormatException or OverflowException.
            if (commandTokenNumber < commandTokens.Length)
            {
                string token = commandTokens[commandTokenNumber];
                commandTokenNumber++;
                currentCategory = Convert.ToInt32(token);
                traceSource.TraceInformation("GetInt has set the out var to be {0}", currentCategory);
            }
            else
            {
                // The out value must be assigned before throwing, as the language requires for
                // every exit path.
                currentCategory = 0;
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        /// <summary>
        /// Gets next command argument as an integer and advance the command argument token pointer.
        /// Estblished this way so most commands won't have to do direct command argument handling.
        /// </summary>
        /// <returns>Integer value</returns>
        /// <exception cref="InterpArgumentException"> if no argument is found
        /// </exception>
        public int GetInt()
        {
            int result;
            if (commandTokenNumber < commandTokens.Length)
            {
                // As in the out overload, a bad token is consumed even when conversion throws.
                string token = commandTokens[commandTokenNumber];
                commandTokenNumber++;
                result = Convert.ToInt32(token);
                traceSource.TraceInformation("GetInt returns {0}", result);
                return result;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        /// <summary>
        /// Gets next command argument as a double and advance the command argument token pointer.
        /// Estblished this way so most commands won't have to do direct command argument handling.
        /// </summary>
        /// <returns>Double argument</returns>
        /// <exception cref="InterpArgumentException"> if no argument is found
        /// </exception>
        public double GetDouble()
        {
            double result;

            if (commandTokenNumber < commandTokens.Length)
            {
                string token = commandTokens[commandTokenNumber];
                commandTokenNumber++;
                result = Convert.ToDouble(token);
                traceSource.TraceInformation("GetDouble returns {0}", result);
                return result;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
                throw new InterpArgumentException("Double argument expected.");
            }
        }

        /// <summary>
        /// Gets string argument and advance the command argument token pointer.
        /// Establised this way so most commands won't have to do direct command argument handling.
        /// Double-quote handing in this method handles double-quote surrounded arguments, including
        /// argument spanning Windows directories like "Program Files".
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InterpArgumentException"> if no argument is found
        /// </exception>
        public string GetToken()
        {
            if (commandTokenNumber < commandTokens.Length)
            {
                // A token opening with a double quote swallows following tokens until one ends
                // with a quote, rejoined with single spaces. For tokens "\"Program", "Files\"" the
                // result is Program Files. With no closing quote it takes the rest of the line.
                StringBuilder token = new StringBuilder(commandTokens[commandTokenNumber]);
                if (commandTokens[commandTokenNumber++].StartsWith("\""))
                    while (commandTokenNumber < commandTokens.Length)
                    {
                        token.Append(' ');
                        token.Append(commandTokens[commandTokenNumber]);
                        if (commandTokens[commandTokenNumber++].EndsWith("\""))
                            break;
                    }
                traceSource.TraceInformation("GetToken returns {0}", token.ToString());
                // Trim removes every leading and trailing quote, so ""x"" becomes x, but quotes
                // inside the token stay.
                return token.ToString().Trim(new char[] { '"' });
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new InterpArgumentException("String argument expected.");
            }
        }

        /// <summary>
        /// Gets next command argument as a Boolean and advance the command argument token pointer.
        /// Estblished this way so most commands won't have to do direct command argument handling.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InterpArgumentException"> if no argument is found
        /// </exception>
        public bool GetBoolean()
        {
            // ToUpper uses the current culture, so the comparison below can depend on it.
            string token = GetToken().ToUpper();

            if (token == "T" || token == "TRUE")
                return true;
            else if (token == "F" || token == "FALSE") return false;

            traceSource.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// Determines whether all arguments have been used up.
        /// </summary>
        /// <returns>True if all arguments have been "used up"
        /// </returns>
        public bool EndOfLine()
        {
            // True also before any command has run only if commandTokens has been set; reading
            // this with no command processed dereferences a null array.
            return commandTokenNumber >= commandTokens.Length;
        }


        #endregion

        #region Command Interpreter Loop

        /// <summary>
        /// Run the command interpreter loop.
        /// </summary>
        /// <param name="currentCategory">Command line arguments.</param>
        /// <param name="optargs">Switch naming a batch file to run before the loop, e.g. "-batch".</param>
        /// <exception cref="Exception"> Exceptions that don't get handled inside of command interpreter loop
        /// are bubbled upwards if ProcessUtil.UnhandledExceptionsTerminateProcess is set to true.
        /// </exception>
        public void CmdInterpLoop(string[] currentCategory = null, string optargs = null)
        {
            // Stays null when the switch is missing or malformed; a malformed switch only prints
            // the exception and the loop still starts.
            string filterInitialized = null;

            // Handle a command line "-batch" switch. This is done if this method is being used within
            // a command tree (you have a method which uses this method under the batch command of another
            // command tree.
            if (currentCategory != null && !string.IsNullOrEmpty(optargs))
            {
                try
                {
                    filterInitialized = CleanProcess(currentCategory, optargs);
                }
                catch (ArgumentException parseException)
                {
                    Console.WriteLine(parseException);
                }
            }

            try
            {
                // If a batch file name was specified on the command line, run it before going into
                // the command interpreter loop; note batch command will handle the batch file name if it's a directory.
                // The next time through the loop, running a batch file will be specified as one more command to
                // the command interpreter.
                if (!string.IsNullOrEmpty(filterInitialized))
                    ShowResource(defaultBatchCommand + " \"" + filterInitialized + "\"");

                // The loop ends when EXIT or ExitCmdInterpLoop clears the running flag, when the
                // application starts shutting down, or when input ends.
                while (EnableCondition)
                {
                    FormatDrive();  // Display name of context
                    string token = Console.ReadLine();

                    // Check for CRTL-Z
                    if (token == null) break;

                    ShowResource(token);
                }
            }
            catch (Exception exception)
            {
                // Exceptions thrown by commands are caught inside ShowResource, so this catch only
                // sees failures of the prompt, reading input, or parsing outside a command.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exception);

                // Throw the exception up to the caller, but only if ProcessUtil.UnhandledExceptionsTerminateProcess is set.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Cause the command interpreter loop to exit; the loop checks running in the while loop
        /// checks quitFlag.
        /// </summary>
        public void ExitCmdInterpLoop()
        {
            // The flag is never set back to true, so after this the loop cannot be restarted and
            // batch files stop running.
            pathDisposed = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        #endregion

        #region Commands

        #region Utility methods

        /// <summary>
        /// Run a single command line where the first token is the command name.
        /// </summary>
        /// <param name="currentCategory"></param>
        private void ShowResource(string currentCategory)
        {
            // The raw line is echoed before any parsing, including lines that turn out to name
            // unknown commands.
            if (optionsCache != null && currentCategory.Length > 0) optionsCache.WriteLine(currentCategory);

            commandTokens = currentCategory.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Index 0 holds the command name, so argument readers start at 1. Dotted names below
            // are spread into several leading tokens, and the tree walk advances this index past
            // each level name.
            commandTokenNumber = 1;

            string name = commandTokens.Length > 0 ? commandTokens[0] : "";

            /*
             * Handle "qualified" command line commands, whereby PrefixCommand names are separated by dots;
             * We handle this case by splitting the name portion of the input into individual command names separated
             * by dots. Then these names are put back in the command token array along with rest of the arguments
             * named in the input command. The result is to transform a command input like abc.def.xyz foo bar
             * into { "abc", "def", "xyz", "foo", "bar" } so it can be processed below in a manner similar to other commands..
             */
            if (name.Contains("."))
            {
                // Empty parts are dropped, so "a..b x" gives { "a", "b", "x" }; a name made only
                // of dots leaves no name tokens and the first argument becomes the name.
                string[] splitNames = name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                string[] newTokens = new string[splitNames.Length + commandTokens.Length - 1];
                Array.Copy(splitNames, 0, newTokens, 0, splitNames.Length);
                Array.Copy(commandTokens, 1, newTokens, splitNames.Length, commandTokens.Length - 1);
                commandTokens = newTokens;
                name = commandTokens != null && commandTokens.Length > 0 ? commandTokens[0] : "";
            }

            // Saved so a dotted or spaced call into a sub-level runs the command there and then
            // returns to where the user was.
            CmdLevel oldContext = CurrentLevel;
            bool contextChanged = false;

            try
            {
                // We need to first traverse the command tree, setting the command string context appropriately. CommandTreeMember
                // is either a PrefixCommand or a InputCommand. 
                CmdBase commandTreeMember = CurrentLevel.RegisterProcess(name);

                // Check to see if the found command tree is a input command or a prefix node. We try and handle both cases
                // here because we might want invoke only a leaf node.
                Cmd inputCommand = commandTreeMember as Cmd;

                /* If the command entered was a valid prefix command, traverse the tree further. This allows us to handle prefix
                 * commands entered with additional spaces between each. For example, each of these will be handled the same:
                    batch.mine
                    batch .mine
                    batch . mine
                 */
                while (inputCommand == null && commandTreeMember != null)
                {
                    CmdLevel prefixCommand = commandTreeMember as CmdLevel;
                    if (prefixCommand != null)
                    {
                        // Set context up one node. Doing that prepares us to revert back to the original node once the input
                        // command has been executed.
                        prefixCommand.LastLevel = CurrentLevel;
                        // Each level entered records the level it came from; FormatDrive walks
                        // these links to build the prompt.
                        CurrentLevel = prefixCommand;
                        contextChanged = true;

                        // We move command argument pointer forward, so as to keep the sequence of command arguments lined up with the
                        // command name token list.
                        if (commandTokens.Length > commandTokenNumber)
                        {
                            name = commandTokens[commandTokenNumber];
                            commandTokenNumber++;
                            commandTreeMember = CurrentLevel.RegisterProcess(name);
                            inputCommand = commandTreeMember as Cmd;
                        }
                        else
                        {
                            // A level name with nothing after it leaves the context changed and
                            // never restores it, which is how a user navigates into a level.
                            commandTreeMember = null;
                        }
                    }
                    else
                    {
                        commandTreeMember = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }

                /* If a valid command was found, invoke the command. We handle the following scenarios:
                 *  -  someCommandLevel.prefixcommand someCommandLevel..leaftcommand - admittedly a little odd looking
                 */
                if (inputCommand != null)
                {
                    try
                    {
                        // Commands read their arguments through the helpers above, so leftover
                        // tokens afterwards are reported, not treated as an error.
                        inputCommand.AddDisk();
                        if (commandTokenNumber < commandTokens.Length)
                            Console.WriteLine("{0} Unexpected argument{1}.", contextString,
                                (commandTokens.Length - commandTokenNumber) > 1 ? "s" : "");
                    }
                    catch (InterpArgumentException caughtException)
                    {
                        Console.WriteLine(caughtException.Message);
                    }
                    catch (ApplicationException applicationException)
                    {
                        Console.WriteLine("{0} Application exception calling command:", contextString);
                        Console.WriteLine("{0}", applicationException);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("{0} System exception calling command:", contextString);
                        Console.WriteLine("{0}", exception);
                    }

                    // Restored only when a command ran; if the walk failed midway the context
                    // stays at the last level entered.
                    if (contextChanged)
                    {
                        CurrentLevel = oldContext;
                    }
                }
                else if (!contextChanged && currentCategory != "")
                {
                    Console.WriteLine("{0} Could not find command \"{1}\".", contextString, currentCategory);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                  "Could not find command {0}.", currentCategory);
                }
            }
            catch (KeyNotFoundException)
            {
                // KeyNotFoundException from a lookup skips restoring the context, so a bad name
                // after valid level names leaves the user inside those levels.
                if (currentCategory != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", contextString, currentCategory);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                  "Failed finding command {0}!", currentCategory);
                }
            }
        }

        /// <summary>
        /// Write the prompt to STDOUT by displaying the command context.
        /// </summary>
        private void FormatDrive()
        {
            Console.Write(contextString);
            Stack<CmdLevel> stack = new Stack<CmdLevel>();
            // Walks from the current level up to the root through the links set when entering
            // levels; the stack reverses them so names print root-first.
            for (CmdLevel context = CurrentLevel; context != null; context = context.LastLevel)
            {
                stack.Push(context);
            }
            // The root is always the bottom of the stack, so popping first removes it; for root
            // then A then B the prompt is ".A.B: " after the context string.
            stack.Pop(); // Root isn't shown in the prompt

            foreach (CmdLevel r in stack)
            {
                Console.Write("." + r.Name);
            }
            Console.Write(": ");
        }

        #endregion

        #region Batch files

        /// <summary>
        /// Runs the batch command: runs the named batch file, or every batch file in the named directory
        /// and its subdirectories.
        /// </summary>
        void UnregisterGroup()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");

            string fileName = string.Empty;
            try
            {
                // InterpArgumentException is caught too only if it derives from
                // ApplicationException; fileName is still empty in the message because the read
                // failed.
                fileName = GetToken();
            }
            catch (ApplicationException applicationException)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", fileName, applicationException.Message);
                return;
            }

            // Cheesy string replace method converts '"' chars into empty strings (idea is to remove '"' surrounding
            // 2-word directory names).
            fileName = fileName.Replace("\"", "");

            // GetAttributes throws when the path does not exist; that exception is not caught here
            // and reaches ShowResource's handler.
            if ((File.GetAttributes(fileName) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                FreeAssembly(fileName);
            }
            else
            {
                RunFile(fileName);
            }
        }

        /// <summary>
        /// Sets the priority of the current thread from the next argument.
        /// </summary>
        void SaveStub()
        {
            string token = GetToken();
            // Enum.Parse is case-sensitive here, so names must match ThreadPriority members
            // exactly, e.g. "Highest"; numeric strings are also accepted.
            ThreadPriority priority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), token);
            // This changes the priority of whichever thread runs commands, which is the
            // interpreter loop thread.
            Thread.CurrentThread.Priority = priority;
        }

        /// <summary>
        /// Stops the command interpreter loop.
        /// </summary>
        void AllocateToolbar()
        {
            pathDisposed = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }


        #endregion

        #region Auxilary

        /// <summary>
        /// Runs each line of a batch file as a command; lines starting with '#' are skipped.
        /// </summary>
        /// <param name="fileName"></param>
        public void RunFile(string fileName)
        {
            // Checked first so a quit from a previous file stops a directory run before the next
            // file starts.
            if (!EnableCondition) return;

            // Read and execute each line of the input file as a command in the context of this process.
            Console.WriteLine("Running batch file \"{0}\":", fileName);

            // Counts physical lines, including skipped comment lines, so the reported line matches
            // the file.
            int lineNumber = 1;
            try
            {
                using (StreamReader sr = File.OpenText(fileName))
                {
                    string inputLine;
                    // Checking the flag before each read lets an EXIT inside a batch file stop the
                    // remaining lines.
                    while ((EnableCondition && (inputLine = sr.ReadLine()) != null))
                    {
                        // Errors inside a command are handled by ShowResource, so the catches
                        // below mostly see read failures or errors that escape lookup.
                        if (!inputLine.StartsWith("#")) ShowResource(inputLine);
                        lineNumber++;
                    }
                }
            }
            catch (FileNotFoundException fileException)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", fileName, fileException.Message);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineNumber, fileName, exception.Message);
            }

            Console.WriteLine("Batch file run completed.");
        }

        /// <summary>
        /// One more level of wrapping for files that are directories.
        /// Used by the batch command. 
        /// </summary>
        /// <param name="fileName"></param>
        void FreeAssembly(string fileName)
        {
            if (!EnableCondition) return;
            DirectoryInfo currentDirectory = new DirectoryInfo(fileName);
            // Files in a directory run before its subdirectories, in the order the file system
            // returns them; every file is treated as a batch file regardless of extension.
            foreach (FileInfo subFile in currentDirectory.GetFiles())
            {
                RunFile(subFile.FullName);
            }

            foreach (DirectoryInfo subDirectory in currentDirectory.GetDirectories())
            {
                FreeAssembly(subDirectory.FullName);
            }
        }

        /// <summary>
        /// Controls command looping
        /// </summary>
        private bool EnableCondition
        {
            // Both conditions are re-read on every check, so a shutdown elsewhere stops the loop
            // and batch runs at their next check.
            get { return pathDisposed && LifetimeManagement.ApplicationIsShuttingDown == false; }
        }

        #endregion

        #endregion

        #region Private data

        private const string defaultBatchCommand = "BATCH";
        private const string priorityCodeHelper = "PRIORITY";

        private TextWriter optionsCache;

        /// <summary>
        /// List of whitespace separated command tokens used by parsing algorithm
        /// </summary>
        private string[] commandTokens;

        /// <summary>
        /// Index of index of next command token to extract
        /// </summary>
        private int commandTokenNumber;

        /// <summary>
        /// Current command context
        /// </summary>
        private CmdLevel currentVersion;

        private int lastData;

        /// <summary>
        /// With the Warning level, Verbose and Information traces are dropped unless configuration
        /// raises the level.
        /// </summary>
        private readonly TraceSource traceSource = new TraceSource("PRIRORA.Interp", SourceLevels.Warning);

        /// <summary>
        /// Root of the command tree
        /// </summary>
        private readonly CmdLevel myRootLevel = new CmdLevel("ROOT", "The root level", false);

        /// <summary>
        /// Indicates whether the command interpreter loop is running.
        /// </summary>
        private bool pathDisposed = true;

        /// <summary>
        /// Convenience string for user data. Might be handy to remove this feature if there's no demand
        /// for it.
        /// </summary>
        private string contextString = "";

        #endregion

        #region Properties

        /// <summary>
        /// Count of number of command failures in a batch file.
        /// </summary>
        public int CommandFailureTally { get { return lastData; } set { lastData = value; } }

        #endregion
    }
}
