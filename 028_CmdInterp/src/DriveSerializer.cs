/*
 * Runs an interactive command interpreter as a singleton. Commands are registered in a tree of
 * SymbolScope levels under a root, and each input line is split into tokens, walked down the tree
 * from the current level to a TeltanexScope leaf and executed. Leaf handlers pull their arguments
 * from the same token array through the cursor-based getters, so those getters only apply while a
 * command is running. The main loop prompts with the current level path and reads console lines
 * until EXIT, end of input or application shutdown, and BATCH feeds lines from files or whole
 * directory trees through the same dispatcher.
 */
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
    public class DriveSerializer : PRIRORA.UtilsLib.Singleton<DriveSerializer>
    {
        /// <summary>
        /// Trace output for the whole interpreter, exposed through filterHandle and flushed and
        /// closed by the finalizer.
        /// </summary>
        private readonly TraceSource traceSource = new TraceSource("PRIRORA.Interp");
        /// <summary>
        /// Root of the command tree: every command added through InsertConditionAndTestStream is
        /// attached here, whatever the current level is.
        /// </summary>
        private readonly SymbolScope reasonCount = new SymbolScope("ROOT", "The root level", false);
        private const string manager = "BATCH";
        private const string optionsHandle = "PRIORITY";
        /// <summary>
        /// Optional echo writer: each non-empty line passed to the dispatcher, batch file lines
        /// included, is written to it.
        /// </summary>
        private TextWriter uriLength;
        /// <summary>
        /// Tokens of the line being executed, null until the first line is dispatched; addressList
        /// is the index of the next unread token and is reset to 1, just past the command name, for
        /// every line.
        /// </summary>
        private string[] cancelPosition;
        private int addressList = 0;
        /// <summary>
        /// Keeps the main loop and batch runs going; EXIT and GenerateDeviceAndTestStream clear it,
        /// and nothing here sets it back to true.
        /// </summary>
        private bool activeLog = true;
        /// <summary>
        /// Current command level, where lookup starts and which the prompt shows; the dispatcher
        /// moves it down the tree and restores it after a leaf runs.
        /// </summary>
        private SymbolScope previousWrapper = null;
        /// <summary>
        /// Prompt prefix, also printed at the start of the dispatcher's error messages.
        /// </summary>
        private string namesToken = "";
        /// <summary>
        /// Starts at the root level and registers BATCH and PRIORITY there; EXIT exists only after
        /// SavePackageAndTestStream is called.
        /// </summary>
        public DriveSerializer()
        {
            // Setup command structure for the interpreter:
            AllocateGroupAndTestStream = reasonCount;
            InsertConditionAndTestStream(new TeltanexScope(manager, @"<file path> Load and run a batch file.", SplitSolutionAndTestStream));
            InsertConditionAndTestStream(new TeltanexScope(optionsHandle, @"<Priority> Set the priority of the command interpreter", NavigateDialogAndTestStream));
        }
        /// <summary>
        /// Utility to retrieve the value of a switch from a list of arguments.
        /// </summary>
        /// <param name="urlList">the list of arguments to inspect</param>
        /// <param name="cancelInitialized">the switch (including the preceding switch character)</param>
        /// <param name="parentVersion">whether to ignore case (<see cref="StringComparison.CurrentCultureIgnoreCase"/>), default is true</param>
        public static string ReduceDatabaseAndTestStream(string[] urlList, string cancelInitialized, bool parentVersion = true)
        {
            var nameOption = parentVersion ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            // Returns the token after the first match: for ["-b", "run.txt"] and "-b" it returns
            // "run.txt", a match in the last position throws ArgumentException, and no match
            // returns null.
            for (var childUrl = 0; childUrl < urlList.Length; ++childUrl)
            {
                var argument = urlList[childUrl];
                if (string.Equals(argument, cancelInitialized, nameOption))
                {
                    var index = childUrl + 1;
                    if (index >= urlList.Length)
                    {
                        throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
                    }

                    return urlList[index];
                }
            }

            return null;
        }


        /// <summary>
        /// The trace source is flushed and closed only when the singleton is finalized.
        /// </summary>
        ~DriveSerializer()
        {
            filterHandle.Flush();
            filterHandle.Close();
        }

        public TraceSource filterHandle
        {
            get { return traceSource; }
        }

        public void SavePackageAndTestStream()
        {
            try
            {
                // An ArgumentException raised while registering EXIT is rethrown as
                // InvalidOperationException, with the original as inner exception.
                InsertConditionAndTestStream(new TeltanexScope("EXIT", @"Exit the interpreter.", HideRegistryAndTestStream));
            }
            catch (ArgumentException inner)
            {
                throw new InvalidOperationException("Exit command has already been added", inner);
            }
        }
        public string AddXmlFileAndTestStream
        {
            get { return namesToken; }
            set { namesToken = value; }
        }

        public SymbolScope AllocateGroupAndTestStream
        {
            get { return previousWrapper; }
            internal set { previousWrapper = value; }
        }

        public void DisconnectPackageAndTestStream(string urlList)
        {
            namesToken = urlList;
        }

        public void CloseBookmarkAndTestStream(TextWriter urlList)
        {
            uriLength = urlList;
            filterHandle.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", urlList.ToString());
        }

        public void InsertConditionAndTestStream(ToolbarStream urlList)
        {
            reasonCount.HideMethod(urlList);
            filterHandle.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", urlList.Name);
        }

        public SymbolScope NavigateReferenceAndTestStream(string urlList, string cancelInitialized = null)
        {
            // Lookup is delegated to the root scope, not the current level.
            return reasonCount.DisposeDirectory(urlList, cancelInitialized);
        }

        public void DisablePageAndTestStream(TeltanexScope urlList)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Consumes every remaining token and joins them with single spaces, so runs of spaces in
        /// the input collapse: tokens ["ECHO", "a", "b"] with the cursor at 1 give "a b" and leave
        /// the cursor at 3. With nothing left it throws a plain ApplicationException, which the
        /// dispatcher prints in full.
        /// </summary>
        public string AddDriveAndTestStream()
        {
            if (addressList < cancelPosition.Length)
            {
                var result = new StringBuilder();

                while (addressList < cancelPosition.Length)
                {
                    result.Append(cancelPosition[addressList++]);
                    if (addressList < cancelPosition.Length)
                    {
                        result.Append(' ');
                    }
                }

                var value = result.ToString();
                filterHandle.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", value);
                return value;
            }
            else
            {
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new ApplicationException("Argument expected.");
            }
        }

        public void IncreaseMemoryAndTestStream(out int urlList)
        {
            // The cursor advances before conversion, so a token that Convert.ToInt32 rejects is
            // still consumed; with no token left, the out value is set to 0 before the throw.
            if (addressList < cancelPosition.Length)
            {
                var token = cancelPosition[addressList++];
                urlList = Convert.ToInt32(token);
                filterHandle.TraceInformation("GetInt has set the out var to be {0}", urlList);
            }
            else
            {
                urlList = 0;
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        public int IncreaseMemoryAndTestStream()
        {
            // Same as the out overload, but the value is returned.
            if (addressList < cancelPosition.Length)
            {
                var token = cancelPosition[addressList++];
                var result = Convert.ToInt32(token);
                filterHandle.TraceInformation("GetInt returns {0}", result);
                return result;
            }
            else
            {
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }

        public double RegisterAddinAndTestStream()
        {
            if (addressList < cancelPosition.Length)
            {
                var token = cancelPosition[addressList++];
                var result = Convert.ToDouble(token);
                filterHandle.TraceInformation("GetDouble returns {0}", result);
                return result;
            }
            else
            {
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
                throw new InterpArgumentException("Double argument expected.");
            }
        }

        /// <summary>
        /// Reads one argument and joins quoted tokens: if a token starts with a double quote, the
        /// following tokens are appended with one space each until one ends with a quote or the
        /// tokens run out. Tokens "My and Docs" with their quotes give My Docs once the quotes are
        /// trimmed from both ends; the trace message shows the untrimmed text.
        /// </summary>
        public string RegisterPathAndTestStream()
        {
            if (addressList < cancelPosition.Length)
            {
                var token = new StringBuilder(cancelPosition[addressList++]);
                if (cancelPosition[addressList - 1].StartsWith("\""))
                {
                    while (addressList < cancelPosition.Length)
                    {
                        token.Append(' '); // append separator
                        token.Append(cancelPosition[addressList]);
                        if (cancelPosition[addressList++].EndsWith("\""))
                        {
                            break;
                        }
                    }
                }

                filterHandle.TraceInformation("GetToken returns {0}", token.ToString());
                return token.ToString().Trim('"');
            }
            else
            {
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new InterpArgumentException("String argument expected.");
            }
        }

        public bool DeployNetworkAndTestStream()
        {
            // The token is upper-cased first, so t, True and FALSE are all accepted, and a quoted
            // value also works because it is read through RegisterPathAndTestStream.
            string token = RegisterPathAndTestStream().ToUpper();
            if (token == "T" || token == "TRUE")
            {
                return true;
            }
            else if (token == "F" || token == "FALSE")
            {
                return false;
            }
            else
            {
                filterHandle.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
                throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
            }
        }

        public bool InsertIconAndTestStream()
        {
            // True once every token of the current line has been consumed.
            return addressList >= cancelPosition.Length;
        }

        public void DetachDatabaseAndTestStream(string[] urlList = null, string cancelInitialized = null)
        {
            string batchFile = null;
            // A startup batch file is used only when both the argument array and a switch name are
            // given; a switch with no following value prints the exception, and startup goes on
            // without a batch file.
            if (urlList != null && !string.IsNullOrEmpty(cancelInitialized))
            {
                try
                {
                    batchFile = ReduceDatabaseAndTestStream(urlList, cancelInitialized);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e);
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(batchFile))
                {
                    // The file runs as an ordinary BATCH command line, quoted so that paths with
                    // spaces survive tokenizing.
                    OpenToolboxAndTestStream(manager + " \"" + batchFile + "\"");
                }

                // Each pass prints the prompt, reads one line and dispatches it; a null line,
                // meaning end of input, ends the loop just as EXIT does.
                while (PublishViewAndTestStream)
                {
                    ClearPathAndTestStream();
                    var argStr = Console.ReadLine();
                    if (argStr == null)
                        break;

                    OpenToolboxAndTestStream(argStr);
                }
            }
            catch (Exception e)
            {
                // Exceptions that escape dispatch end the loop; they are traced and rethrown only
                // when ProcessUtil.UnhandledExceptionsTerminateProcess is set, otherwise the
                // method returns normally.
                filterHandle.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        public void GenerateDeviceAndTestStream()
        {
            // Only clears the flag, so the loop stops after the line now executing, and a running
            // batch file stops before its next line.
            activeLog = false;
            filterHandle.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        private void OpenToolboxAndTestStream(string urlList)
        {
            if (uriLength != null && urlList.Length > 0)
            {
                uriLength.WriteLine(urlList); // write command to output stream
            }

            // Splitting on single spaces with empty entries removed turns "  A   b" into ["A",
            // "b"]; an empty or blank line gives no tokens and an empty command name.
            cancelPosition = urlList.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            addressList = 1;

            string cmd1 = cancelPosition.Length > 0 ? cancelPosition[0] : "";
            // A dotted command path is expanded in place: "NET.TCP show" becomes ["NET", "TCP",
            // "show"], sized as 2 segments plus the 1 remaining token. The cursor, still at 1,
            // then points at "TCP", so the walk below treats the path like level names typed
            // separately.
            if (cmd1.Contains("."))
            {
                var segments = cmd1.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                var newTokens = new string[segments.Length + cancelPosition.Length - 1];
                Array.Copy(segments, 0, newTokens, 0, segments.Length);
                Array.Copy(cancelPosition, 1, newTokens, segments.Length, cancelPosition.Length - 1);

                cancelPosition = newTokens; // update the tokens
                cmd1 = cancelPosition[0];
            }

            // The entry level is kept so that a command reached through levels runs and then puts
            // the prompt back where it was.
            var startLevel = AllocateGroupAndTestStream;
            var levelChanged = false;
            try
            {
                var tempCommand = AllocateGroupAndTestStream.ProcessNetwork(cmd1);
                var leaf = tempCommand as TeltanexScope;
                // Each level found becomes the current level, with LastLevel pointing back to its
                // parent, and the next token is looked up inside it. When tokens run out on a
                // level, the walk stops there without a leaf and leaves that level current, so
                // typing a level name moves the prompt into it.
                while (leaf == null && tempCommand != null)
                {
                    // goto down the command tree
                    var level = tempCommand as SymbolScope;
                    if (level != null)
                    {
                        level.LastLevel = AllocateGroupAndTestStream;
                        AllocateGroupAndTestStream = level;
                        levelChanged = true;
                        if (cancelPosition.Length > addressList)
                        {
                            cmd1 = cancelPosition[addressList++];
                            tempCommand = AllocateGroupAndTestStream.ProcessNetwork(cmd1);
                            leaf = tempCommand as TeltanexScope;
                        }
                        else
                        {
                            tempCommand = null;
                        }
                    }
                    else
                    {
                        // Found a command that isn't a level or leaf... ???
                        tempCommand = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }

                if (leaf != null)
                {
                    try
                    {
                        // The leaf consumes its own arguments through the getters; tokens still
                        // unread afterwards only produce a warning, because the command has
                        // already run.
                        leaf.QuoteSymbol();
                        if (addressList < cancelPosition.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.", namesToken, cancelPosition.Length - addressList > 1 ? "s" : "");
                        }
                    }
                    catch (InterpArgumentException e)
                    {
                        // Argument errors show just their message, while the two later handlers
                        // print the full exception; none of them stops the loop.
                        Console.WriteLine(e.Message);
                    }
                    catch (ApplicationException e)
                    {
                        Console.WriteLine("{0} Application exception calling command:", namesToken);
                        Console.WriteLine("{0}", e);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0} System exception calling command:", namesToken);
                        Console.WriteLine("{0}", e);
                    }
                    if (levelChanged)
                    {
                        AllocateGroupAndTestStream = startLevel; // reset to entry state
                    }
                }
                else
                {
                    // Nothing is printed when a level was entered, since that counts as
                    // navigation, or when the line was empty.
                    if (!levelChanged && urlList != "")
                    {
                        Console.WriteLine("{0} Could not find command \"{1}\".", namesToken, urlList);
                        filterHandle.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", urlList);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                // A KeyNotFoundException from a lookup is reported as a failed command unless the
                // line was empty.
                if (urlList != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", namesToken, urlList);
                    filterHandle.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", urlList);
                }
            }
        }

        /// <summary>
        /// Prints the prefix and the path from the top of the tree down to the current level. The
        /// LastLevel chain is pushed from the current level up to the root, the root is popped off,
        /// and enumerating the stack lists the rest top-down: at level TCP under NET this prints
        /// prefix.NET.TCP: and at the root just prefix: .
        /// </summary>
        private void ClearPathAndTestStream()
        {
            // This rolls the prompt up the hierarchical command tree to give the user information on the
            // current command level and allow walking back up the tree to move sideways.
            Console.Write(namesToken);
            var stack = new Stack<SymbolScope>();

            var level = AllocateGroupAndTestStream;
            while (level != null)
            {
                stack.Push(level);
                level = level.LastLevel;
            }

            stack.Pop(); // remove the root
            foreach (var nextLevel in stack)
            {
                Console.Write('.' + nextLevel.Name);
            }

            Console.Write(": ");
            return;
        }

        private void DeleteLineAndTestStream(string urlList)
        {
            // Returns at once if the interpreter is already stopping.
            if (!PublishViewAndTestStream)
            {
                return;
            }

            Console.WriteLine("Running batch file \"{0}\":", urlList);
            // lineNumber counts every line read, comment lines included, so error messages match
            // the file's own numbering.
            var lineNumber = 1;
            try
            {
                using (var sr = File.OpenText(urlList))
                {
                    string s;
                    // The loop condition is checked before each line, so an EXIT inside the file
                    // stops the rest of it.
                    while (PublishViewAndTestStream && (s = sr.ReadLine()) != null)
                    {
                        // We want to support comment lines, so are prepared to ignore lines starting
                        // with a hash:
                        if (!s.StartsWith("#"))
                        {
                            OpenToolboxAndTestStream(s);
                        }

                        ++lineNumber;
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", urlList, ex.Message);
            }
            catch (Exception ex)
            {
                // Exceptions from the commands themselves are caught inside the dispatcher; any
                // other exception that escapes ends this file's run at that line, and the
                // completion message is still printed.
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}",
                    lineNumber, urlList, ex.Message);
            }
            Console.WriteLine("Batch file run completed.");
        }

        private void SelectDeviceAndTestStream(string urlList)
        {
            if (!PublishViewAndTestStream)
            {
                return;
            }

            // Every file in the directory is run as a batch file, whatever its extension, before
            // each subdirectory is processed recursively; each file run prints its own start and
            // completion messages.
            var directoryInfo = new DirectoryInfo(urlList);
            var files = directoryInfo.GetFiles();
            foreach (var file in files)
            {
                DeleteLineAndTestStream(file.FullName);
            }

            var directories = directoryInfo.GetDirectories();
            foreach (var dir in directories)
            {
                SelectDeviceAndTestStream(dir.FullName);
            }
        }

        private void SplitSolutionAndTestStream()
        {
            filterHandle.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");
            // If reading the argument throws an ApplicationException, batchPath is still empty, so
            // the error message shows an empty path.
            var batchPath = string.Empty;
            try
            {
                batchPath = RegisterPathAndTestStream();
            }
            catch (ApplicationException ex)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", batchPath, ex.Message);
                return;
            }

            // remove all " from path
            batchPath = batchPath.Replace("\"", string.Empty);
            // Quotes left inside the path were just removed; File.GetAttributes throws for a
            // missing path, and that exception is not handled in this method.
            var ao = File.GetAttributes(batchPath);
            var isDir = ((ao & FileAttributes.Directory) == FileAttributes.Directory);
            if (isDir)
            {
                SelectDeviceAndTestStream(batchPath);
            }
            else
            {
                DeleteLineAndTestStream(batchPath);
            }
        }

        private void NavigateDialogAndTestStream()
        {
            var priorityStr = RegisterPathAndTestStream();
            // Enum.Parse accepts a case-sensitive ThreadPriority name such as Highest or
            // AboveNormal, or its numeric value, and throws on anything else; only the thread
            // executing this command is changed.
            var threadPriority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), priorityStr);
            Thread.CurrentThread.Priority = threadPriority;
        }

        private void HideRegistryAndTestStream()
        {
            // Handler for EXIT: the main loop and any running batch file stop after the current
            // line.
            activeLog = false;
            filterHandle.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }

        private bool PublishViewAndTestStream
        {
            get
            {
                // The loop also stops once LifetimeManagement reports that the application is
                // shutting down.
                return activeLog && !LifetimeManagement.ApplicationIsShuttingDown;
            }
        }
    }
}
