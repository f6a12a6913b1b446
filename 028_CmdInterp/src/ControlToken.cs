using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Command interpreter core.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ControlToken : Singleton<ControlToken>
    {
        #region Fields

        /// <summary>
        /// Writes pretty much everything out so that you see what's done
        /// when you do something.
        /// </summary>
        public readonly TraceSource dataHandle = new TraceSource("PRIRORA.Interp");

        /// <summary>
        /// Root level of the command tree.
        /// </summary>
        private readonly AddinType rootLevel = new AddinType("ROOT", "The root level", false);

        /// <summary>
        /// Writer that each executed line is echoed to.
        /// </summary>
        private TextWriter echoWriter;

        /// <summary>
        /// Arguments passed to command being executed.
        /// </summary>
        private string[] arguments;

        /// <summary>
        /// Index of next argument which SelectTextFile() etc will read.
        /// </summary>
        private int argIndex;

        /// <summary>
        /// Set to false by the exit command.
        /// </summary>
        private bool running = true;

        /// <summary>
        /// Level in which command interpreter is at the moment.
        /// </summary>
        private AddinType currentLevel;

        /// <summary>
        /// Prefix used for the prompt and for messages written by the interpreter.
        /// </summary>
        private string outputPrefix = "";
        #endregion
        #region Constructors

        /// <summary>
        /// Command names.
        /// </summary>
        private const string BatchCommandName = "BATCH";
        private const string PriorityCommandName = "PRIORITY";
        public ControlToken()
        {
            // The current level starts at the root; Quit and RunLine move it by setting this
            // property.
            this.InsertCommand = this.rootLevel;

            // BATCH and PRIORITY are built into the root level; EXIT is only added when
            // RebuildOptions is called.
            this.ToggleStream(new Symbol(BatchCommandName, "<file path> Load and run a batch file.", BatchCommand));
            this.ToggleStream(new Symbol(PriorityCommandName, "<Priority> Set the priority of the command interpreter", PriorityCommand));
        }

        /// <summary>
        /// A finalizer runs on the finalizer thread at an unpredictable time, so trace output may
        /// not be flushed until then.
        /// </summary>
        ~ControlToken()
        {
            this.dataHandle.Flush();
            this.dataHandle.Close();
        }
        #endregion

        public void RebuildOptions()
        {
            // Add exit command at the root level, to exit
            try
            {
                // A second call adds a duplicate name, which ToggleConnection only throws for when
                // unhandled exceptions terminate the process; otherwise it is logged and ignored.
                this.ToggleStream(new Symbol("EXIT", "Exit the interpreter.", ExitCommand));
            }
            catch (ArgumentException ex)
            {
                throw new InvalidOperationException("Exit command has already been added", ex);
            }
        }
        #region Properties

        /// <summary>
        /// Gets or sets text output to prefix with.
        /// </summary>
        public string QuotePage
        {
            get { return this.outputPrefix; }
            set { this.outputPrefix = value; }
        }

        /// <summary>
        /// Gets the level in which command interpreter is at the moment.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public AddinType InsertCommand
        {
            get { return this.currentLevel; }
            internal set { this.currentLevel = value; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Sets text output to prefix with.
        /// </summary>
        public void ChangeToolbox(string v)
        {
            this.outputPrefix = v;
        }

        /// <summary>
        /// Where text output goes.
        /// </summary>
        public void CloseImage(TextWriter textWriter)
        {
            this.echoWriter = textWriter;
            // textWriter.ToString() throws on null, so a null writer cannot be passed to turn
            // echoing off.
            this.dataHandle.TraceEvent(TraceEventType.Information, 0,
                "SetWriter called with {0}", textWriter.ToString());
        }

        /// <summary>
        /// Add a (non-level) command to the root level of the command syntax.
        /// </summary>
        public void ToggleStream(AssemblyService command)
        {
            this.rootLevel.ToggleConnection(command);
            this.dataHandle.TraceEvent(TraceEventType.Verbose, 0,
                "Command {0} has been added", command.Name);
        }

        /// <summary>
        /// Add a level to the root level of the command syntax.
        /// Commands and sub-levels can be added to the returned level.
        /// </summary>
        public AddinType DisposePlugin(string levelName, string help = null)
        {
            // Returns the existing level when the name is already there, so repeated calls with
            // the same name share one level.
            return this.rootLevel.UncheckAddin(levelName, help);
        }

        /// <summary>
        /// Removes a command node from the command tree.
        /// </summary>
        /// <param name="command">Node to remove.</param>
        public void UnregisterProject(Symbol command)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Returns the rest of the command line.
        /// Exception thrown if there are no more arguments.
        /// </summary>
        /// <returns>Remaining command line.</returns>
        public string DeployDevice()
        {
            // arguments is only set by RunLine, so every argument reader here must run inside a
            // command call; before the first line it is null and these checks throw.
            if (this.argIndex < this.arguments.Length)
            {
                StringBuilder sb = new StringBuilder();
                while (this.argIndex < this.arguments.Length)
                {
                    // Tokens are rejoined with single spaces, so runs of spaces in the original
                    // line are lost; "a   b" becomes "a b".
                    sb.Append(this.arguments[this.argIndex++]);
                    if (this.argIndex < this.arguments.Length)
                    {
                        sb.Append(' ');
                    }
                }

                var restOfLine = sb.ToString();
                this.dataHandle.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "RestOfLine returns \"{0}\"",
                    restOfLine);

                return restOfLine;
            }

            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Argument expected.");
            throw new ApplicationException("Argument expected.");
        }

        /// <summary>
        /// To be called by command implementations to obtain integers
        /// passed as arguments to the command.
        /// </summary>
        /// <param name="value">Integer to set to next argument.</param>
        /// <exception cref="InterpArgumentException">If no more arguments.</exception>
        public void ResolveCondition(out int value)
        {
            if (this.argIndex < this.arguments.Length)
            {
                var curToken = this.arguments[this.argIndex];
                this.argIndex++;
                // Convert.ToInt32 throws FormatException or OverflowException on bad text, after
                // the index has already moved past the token; RunLine reports these as system
                // exceptions.
                value = Convert.ToInt32(curToken);
                this.dataHandle.TraceInformation(
                    "GetInt has set the out var to be {0}",
                    value);
                return;
            }

            // An out parameter must be assigned before the method leaves, even when it leaves by
            // throwing.
            value = default(int);
            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// To be called by command implementations to obtain integers which
        /// are not optional.
        /// </summary>
        /// <returns>Output int</returns>
        /// <exception cref="InterpArgumentException">If no more arguments.</exception>
        public int ResolveCondition()
        {
            if (this.argIndex < this.arguments.Length)
            {
                var curToken = this.arguments[this.argIndex];
                this.argIndex++;
                var d = Convert.ToInt32(curToken);
                this.dataHandle.TraceInformation(
                    "GetInt returns {0}", d);
                return d;
            }

            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// To be called by command implementations to obtain a double value
        /// passed as an argument to the command.
        /// </summary>
        /// <returns>The output value.</returns>
        public double NavigatePlugin()
        {
            if (this.argIndex < this.arguments.Length)
            {
                string arg = this.arguments[this.argIndex];
                this.argIndex++;
                var d = Convert.ToDouble(arg);
                this.dataHandle.TraceInformation(
                    "GetDouble returns {0}", d);
                return d;
            }

            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        /// <summary>
        /// To be called by command implementations to obtain strings
        /// passed as arguments to the command.
        /// </summary>
        /// <returns>string value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly")]
        public string SelectTextFile()
        {
            if (this.argIndex < this.arguments.Length)
            {
                StringBuilder result = new StringBuilder(this.arguments[argIndex]);
                // A token starting with a quote pulls in following tokens until one ends with a
                // quote, so "a b" is read as one value; if none ends with a quote the rest of the
                // line is taken.
                if (this.arguments[this.argIndex++].StartsWith("\""))
                {
                    // read all args until one is found ending in "
                    while (this.argIndex < this.arguments.Length)
                    {
                        result.Append(' ');
                        result.Append(this.arguments[this.argIndex]);
                        if (this.arguments[this.argIndex++].EndsWith("\""))
                        {
                            break;
                        }
                    }
                }

                this.dataHandle.TraceInformation("GetToken returns {0}", result.ToString());
                // Trim removes quotes only at the ends; inner quotes stay.
                return result.ToString().Trim('"');
            }

            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }

        /// <summary>
        /// To be called by command implementations to obtain Boolean values
        /// passed as arguments to the command.
        /// </summary>
        /// <returns>true for values t, true and false for values f, false.</returns>
        public bool DisconnectStore()
        {
            // Upper-casing makes t, True, FALSE and similar all accepted.
            string result = this.SelectTextFile().ToUpper();

            // c# doesn't have any way to convert boolean and return false if it's not a valid bool,
            // so have to do explicitly
            if (result == "T" || result == "TRUE")
            {
                return true;
            }

            if (result == "F" || result == "FALSE")
            {
                return false;
            }

            this.dataHandle.TraceEvent(TraceEventType.Warning, 0,
                "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// Returns true when all arguments of the current line have been read.
        /// </summary>
        public bool FreeActivator()
        {
            // ShowHelp uses this to tell a bare "help" from "help name".
            return this.argIndex >= this.arguments.Length;
        }

        /// <summary>
        /// Main command loop.
        /// </summary>
        /// <param name="batch">OPTIONAL batch file to run first.</param>
        [SuppressMessage("Microsoft.Design", "AvoidCatchingGeneralException")]
        public void DisableEditor(string batch = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(batch))
                {
                    // The path is quoted so SelectTextFile reads a path containing spaces as one
                    // argument.
                    this.RunLine("BATCH \"" + batch + "\"");
                }

                while (this.IsRunning)
                {
                    this.WritePrompt();
                    var textInput = Console.ReadLine();
                    // ReadLine returns null at end of input, which ends the loop as if EXIT were
                    // typed.
                    if (textInput == null)
                    {
                        break;
                    }

                    RunLine(textInput);
                }
            }
            catch (Exception ex)
            {
                // An exception reaching here ends the loop; it is only rethrown when unhandled
                // exceptions are set to terminate the process.
                this.dataHandle.TraceEvent(TraceEventType.Error, 0,
                    "Unhandled exception: {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Called by exit command to get out of the command loop.
        /// </summary>
        public void EnableGroup()
        {
            this.running = false;
            this.dataHandle.TraceEvent(TraceEventType.Verbose, 0,
                "ExitCmdInterpLoop called.");
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Does one text file or text line command.
        /// </summary>
        /// <param name="one">Text line to execute.</param>
        private void RunLine(string one)
        {
            // Empty lines are not echoed but are still parsed below and ignored as having no
            // command.
            if (this.echoWriter != null && one.Length > 0)
            {
                this.echoWriter.WriteLine(one);
            }

            // Splitting only on spaces means tabs stay inside tokens, and removing empty entries
            // means repeated spaces never produce empty arguments.
            this.arguments = one.Split(
                new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Argument reading starts after the command name; level names consumed below advance
            // this index too.
            this.argIndex = 1; // 0 is the command

            // An empty or all-space line gives no tokens, so the empty name is looked up and
            // normally finds nothing.
            string curToken = this.arguments.Length > 0 ? this.arguments[0] : "";
            var foundACommand = false;
            try
            {
                // Find the next level along the tree based on the next arg
                var myOutput = this.InsertCommand.IncreasePane(curToken);
                Symbol nextCommand = myOutput as Symbol;

                // Navigate along the tree as there are more levels at these args along the tree
                while (nextCommand == null && myOutput != null)
                {
                    var level = myOutput as AddinType;
                    if (level != null)
                    {
                        // LastLevel is overwritten each time a level is entered, so Quit returns
                        // to whichever level the user came from most recently.
                        level.LastLevel = this.InsertCommand;
                        this.InsertCommand = level;
                        // Entering a level counts as success even without a command, so "LEVEL"
                        // alone just moves into that level silently.
                        foundACommand = true;

                        // Each further token is looked up in the newly entered level, so "A B CMD"
                        // walks two levels then runs CMD.
                        if (this.arguments.Length > this.argIndex)
                        {
                            curToken = this.arguments[this.argIndex++];
                            myOutput = this.InsertCommand.IncreasePane(curToken);
                            nextCommand = myOutput as Symbol;
                        }
                        else
                        {
                            myOutput = null;
                        }
                    }
                    else
                    {
                        myOutput = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }

                // If we found a command, then this should not be null
                if (nextCommand != null)
                {
                    try
                    {
                        nextCommand.CleanTextFile();

                        // Arguments the command did not read are only reported after it has
                        // already run.
                        if (this.argIndex < this.arguments.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.",
                                outputPrefix,
                                this.arguments.Length - this.argIndex > 1 ? "s" : "");
                        }
                    }
                    catch (InterpArgumentException ex)
                    {
                        // InterpArgumentException is caught before ApplicationException, so
                        // argument problems print only their message while other application
                        // errors print the full exception.
                        Console.WriteLine(ex.Message);
                    }
                    catch (ApplicationException ex)
                    {
                        Console.WriteLine("{0} Application exception calling command:", this.outputPrefix);
                        Console.WriteLine("{0}", ex);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("{0} System exception calling command:", this.outputPrefix);
                        Console.WriteLine("{0}", ex);
                    }
                }
                else if (!foundACommand && one != "")
                {
                    Console.WriteLine(
                        "{0} Could not find command \"{1}\".",
                        outputPrefix,
                        one);
                    this.dataHandle.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Could not find command {0}.",
                        one);
                }
            }
            catch (KeyNotFoundException)
            {
                // Failed finding command at current level.
                if (one != "")
                {
                    Console.WriteLine(
                        "{0} Failed finding command \"{1}\"!",
                        outputPrefix,
                        one);
                    this.dataHandle.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Failed finding command {0}!",
                        one);
                }
            }
        }

        /// <summary>
        /// Writes the prompt: the output prefix followed by the path of the current level
        /// below the root, e.g. prefix.LEVEL1.LEVEL2:
        /// </summary>
        private void WritePrompt()
        {
            // prefix command line
            Console.Write(this.outputPrefix);

            // add level names to a stack, then concat tem and write them out
            var stackIo = new System.Collections.Generic.Stack<AddinType>();
            // The walk goes from the current level down through LastLevel links to the root, and
            // the stack reverses it so names print root first.
            for (var level = this.InsertCommand; level != null; level = level.LastLevel)
            {
                stackIo.Push(level);
            }

            // remove the root level and preface the rest with a dot
            stackIo.Pop();
            foreach (var level in stackIo)
            {
                Console.Write('.' + level.Name);
            }

            // end line with a colon
            Console.Write(": ");
        }

        /// <summary>
        /// Runs a file on the command line.
        /// </summary>
        /// <param name="filename">File to run.</param>
        [SuppressMessage("Microsoft.Design", "AvoidCatchingGeneralException")]
        private void RunBatchFile(string filename)
        {
            if (!this.IsRunning)
            {
                return;
            }

            Console.WriteLine("Running batch file \"{0}\":", filename);
            var lineNumber = 1;
            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {
                    string s;
                    // IsRunning is checked before each line so an EXIT inside a batch stops the
                    // rest of the file.
                    while (this.IsRunning && (s = sr.ReadLine()) != null)
                    {
                        // Lines beginning with # are comments; lineNumber still counts them so
                        // error messages match the file.
                        if (!s.StartsWith("#"))
                        {
                            this.RunLine(s);
                        }

                        lineNumber++;
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine("Encountered opening file {0}: {1}",
                    filename,
                    ex.Message);
            }
            catch (Exception ex)
            {
                // An exception from RunLine itself ends the whole file here, reported with the
                // line it happened on.
                Console.WriteLine(
                    "Encountered an error at line {0} of file {1}: {2}",
                    lineNumber,
                    filename,
                    ex.Message);
            }

            // This prints even after an error or an early stop.
            Console.WriteLine("Batch file run completed.");
        }

        private void RunBatchDirectory(string dir)
        {
            if (!IsRunning)
            {
                return;
            }

            var di = new DirectoryInfo(dir);
            // Files in a folder run before its subfolders, in the order the file system returns
            // them.
            foreach (var info in di.GetFiles())
            {
                RunBatchFile(info.FullName);
            }

            foreach (var info in di.GetDirectories())
            {
                RunBatchDirectory(info.FullName);
            }
        }

        /// <summary>
        /// Called by command interpreter if batch command invoked.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "AvoidCatchingGeneralException")]
        private void BatchCommand()
        {
            this.dataHandle.TraceEvent(TraceEventType.Verbose, 0,
                "Batch command called.");
            var filePath = string.Empty;
            try
            {
                // A missing path throws InterpArgumentException, which is caught here as an
                // ApplicationException, so the message prints and nothing runs.
                filePath = this.SelectTextFile();
            }
            catch (ApplicationException ex)
            {
                Console.WriteLine(
                    "Encountered an error with file path '{0}': {1}",
                    filePath,
                    ex.Message);
                return;
            }

            // SelectTextFile already trims end quotes; this also drops any quotes inside the path.
            filePath = filePath.Replace("\"", "");
            // GetAttributes throws for a path that does not exist; it escapes this method and
            // RunLine reports it as a system exception.
            FileAttributes attr = File.GetAttributes(filePath);

            //detect whether its a directory or file
            var isDir = (attr & FileAttributes.Directory) == FileAttributes.Directory;

            // Load,check and run text files
            if (isDir)
            {
                RunBatchDirectory(filePath);
            }
            else
            {
                this.RunBatchFile(filePath);
            }
        }

        /// <summary>
        /// Called by command interpreter if priority command invoked.
        /// </summary>
        private void PriorityCommand()
        {
            var s = this.SelectTextFile();
            // Enum.Parse is case-sensitive here and also accepts numbers, so "Highest" works and
            // "highest" throws ArgumentException.
            var p = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), s);
            Thread.CurrentThread.Priority = p;
        }

        /// <summary>
        /// Called by command interpreter if exit command invoked. 
        /// Stops the command loop.
        /// </summary>
        private void ExitCommand()
        {
            this.running = false; // we'll exit the command loop
            this.dataHandle.TraceEvent(TraceEventType.Verbose, 0,
                "Quit command called.");
        }

        /// <summary>
        /// Used by DisableEditor to determine whether it should keep running.
        /// </summary>
        private bool IsRunning
        {
            // The loop also stops when the application is shutting down, not only after EXIT.
            get { return this.running && !ProcessUtil.ApplicationIsShuttingDown; }
        }
        #endregion
    }
}
