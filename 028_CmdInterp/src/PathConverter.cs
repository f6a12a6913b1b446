/*
 * A singleton command interpreter. The constructor registers the BATCH and PRIORITY commands under
 * a root menu, and the caller can add EXIT and other commands or submenus. DeleteCondition can run
 * a batch file named on the command line first, then loops: it prints the prompt, reads a console
 * line and passes it to DeleteDirectory. DeleteDirectory splits the line into m_args, walks
 * submenus to a command and runs it. The command's action then pulls its own arguments through the
 * token readers, which all advance the shared m_pos cursor. The loop and batch runs stop once
 * DisposePane turns false, either through EXIT or ResolvePlugin or when the application is
 * shutting down.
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
    /// <summary>
    /// Implements basic building blocks for a command interpreter:
    ///  - a base command (root menu)
    ///  - tracing
    ///  - batch, priority and exit commands
    /// </summary>
    public class PathConverter : Singleton<PathConverter>
    {
        /// <summary>
        /// The same event id is used for every trace event this class emits.
        /// </summary>
        private const int TraceEventId = 0;

        /// <summary>
        /// All diagnostics go to this named source, and the finalizer flushes and closes it.
        /// </summary>
        private readonly TraceSource m_tracer = new TraceSource("PRIRORA.Interp");
        public TraceSource syncObjectList
        {
            [DebuggerHidden]
            get { return m_tracer; }
        }

        /// <summary>
        /// The command name registered in the constructor; DeleteCondition also uses it to build a
        /// "BATCH \"file\"" command line.
        /// </summary>
        private const string InputPath = "BATCH";
        private const string PropertyManager = "PRIORITY";

        /// <summary>
        /// The top menu: AddAddin always adds here, whatever the current level is, and OrderStream
        /// creates submenus beneath it.
        /// </summary>
        private readonly PartitionSerializer m_root = new PartitionSerializer("ROOT", "The root level", false);

        public PathConverter()
        {
            // Lookups in DeleteDirectory start from the current level, so the interpreter starts
            // at the root.
            FormatEditor = m_root;
            AddAddin(new TreeNodeSerializer(InputPath, "<file path> Load and run a batch file.", AddRegistry));
            AddAddin(new TreeNodeSerializer(PropertyManager, "<Priority> Set the priority of the command interpreter", ClearStub));
        }

        ~PathConverter()
        {
            m_tracer.Flush();
            m_tracer.Close();
        }

        /// <summary>
        /// Registers EXIT. An ArgumentException from adding it (such as a duplicate) is rethrown as
        /// InvalidOperationException, with the original kept as the inner exception.
        /// </summary>
        public void HideOptions()
        {
            try
            {
                AddAddin(new TreeNodeSerializer("EXIT", "Exit the interpreter.", GenerateXmlFile));
            }
            catch (ArgumentException x)
            {
                throw new InvalidOperationException("Exit command has already been added", x);
            }
        }

        /// <summary>
        /// The prompt text is printed before the level path in FreeStream and at the start of error
        /// messages in DeleteDirectory.
        /// </summary>
        private string m_prompt = "";
        public string ClearSolution
        {
            [DebuggerStepThrough]
            get { return m_prompt; }

            [DebuggerStepThrough]
            set { m_prompt = value; }
        }

        /// <summary>
        /// The menu the next command line is resolved against. DeleteDirectory moves it into
        /// submenus and restores it only after a command has run.
        /// </summary>
        private PartitionSerializer m_level;
        public PartitionSerializer FormatEditor
        {
            get { return m_level; }
            internal set { m_level = value; }
        }

        /// <summary>
        /// Sets the same field as the ClearSolution setter.
        /// </summary>
        public void CloseResource(string newprompt)
        {
            m_prompt = newprompt;
        }

        /// <summary>
        /// When set, each non-empty command line is echoed here before it is dispatched.
        /// </summary>
        TextWriter m_output;
        public void DisableStream(TextWriter newoutput)
        {
            m_output = newoutput;
            m_tracer.TraceEvent(TraceEventType.Verbose, TraceEventId, "SetWriter called with {0}", newoutput.ToString());
        }

        public void AddAddin(MethodStream newIcon)
        {
            // create the the virtual menu item and the apropriate action for command.
            m_root.CheckMenuItem(newIcon);
            m_tracer.TraceEvent(TraceEventType.Information, TraceEventId, "Command {0} has been added", newIcon.Name);
        }

        public PartitionSerializer OrderStream(string menu, string sample = null)
        {
            return m_root.CopyEmulator(menu, sample);
        }

        /// <summary>
        /// Always throws; commands cannot be removed.
        /// </summary>
        public void SortAssistant(TreeNodeSerializer newIcon)
        {
            throw new NotSupportedException("removal of commands is not supported yet");
        }

        /// <summary>
        /// Tokens of the line being executed, and the index of the next unread token.
        /// DeleteDirectory resets m_pos to 1 so that readers skip the command word.
        /// </summary>
        string[] m_args;
        int m_pos;

        /// <summary>
        /// Consumes every remaining token and joins them with single spaces. For example, tokens
        /// ["X","a","b"] with m_pos 1 give "a b" and leave m_pos at 3. Runs of spaces in the input
        /// are lost because the split drops empty entries.
        /// </summary>
        public string HideEditor()
        {
            if (m_pos < m_args.Length) 
            {
                StringBuilder sb = new StringBuilder();
                while (m_pos < m_args.Length)
                {
                    sb.Append(m_args[m_pos++]);
                    if (m_pos < m_args.Length)
                    {
                        sb.Append(' ');
                    }
                }
                var token = sb.ToString();
                m_tracer.TraceEvent(TraceEventType.Information, TraceEventId, "RestOfLine returns \"{0}\"", token);
                return token;
            }
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Argument expected.");
            throw new ApplicationException("Argument expected.");
        }

        /// <summary>
        /// The token is consumed before conversion, so a non-numeric token makes Convert.ToInt32
        /// throw after m_pos has already moved. When no token is left, result is set to 0 before
        /// throwing.
        /// </summary>
        public void RegisterPath(out int result)
        {
            if (m_pos < m_args.Length)
            {
                string token = m_args[m_pos++];
                result = Convert.ToInt32(token);
                m_tracer.TraceInformation("GetInt has set the out var to be {0}", result);
                return; 
            }
            result = 0;
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        /// <summary>
        /// Same rule as the out overload, but the value is returned.
        /// </summary>
        public int RegisterPath()
        {
            if (m_pos < m_args.Length)
            {
                string token = m_args[m_pos++];
                int tmp = Convert.ToInt32(token);
                m_tracer.TraceInformation("GetInt returns {0}", tmp);
                return tmp;
            }
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Integer argument expected.");
            throw new InterpArgumentException("Integer argument expected.");
        }

        public double CheckResource()
        {
            if (m_pos < m_args.Length)
            {
                string token = m_args[m_pos++];
                double tmp = Convert.ToDouble(token);
                m_tracer.TraceInformation("GetDouble returns {0}", tmp);
                return tmp;
            }
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Double argument expected.");
            throw new InterpArgumentException("Double argument expected.");
        }

        /// <summary>
        /// Reads one token, or a quoted string that the space split broke apart. For example,
        /// ["\"my", "file.txt\""] is rejoined to "\"my file.txt\"" and returned as my file.txt.
        /// Without a closing quote, every remaining token is consumed. The trace shows the value
        /// before Trim strips all leading and trailing quote characters.
        /// </summary>
        public string NavigateFile()
        {
            if (m_pos < m_args.Length)
            {
                StringBuilder sb = new StringBuilder(m_args[m_pos++]);
                string first = m_args[m_pos - 1];
                if (first.StartsWith("\"") && !(first.Length > 1 && first.EndsWith("\"")))
                {
                    // search for the token that closes the quoted string
                    while (m_pos < m_args.Length)
                    {
                        sb.Append(' ');
                        sb.Append(m_args[m_pos]);
                        if (m_args[m_pos++].EndsWith("\""))
                        {
                            break;
                        }
                    }
                }
                m_tracer.TraceInformation("GetToken returns {0}", sb.ToString());
                return sb.ToString().Trim('\"');
            }
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Argument expected.");
            throw new InterpArgumentException("String argument expected.");
        }


        /// <summary>
        /// Case-insensitive: "true" becomes "TRUE" after ToUpper and returns true. Any other token
        /// throws after it has been consumed.
        /// </summary>
        public bool UnregisterAssembly()
        {
            string tmp = NavigateFile().ToUpper();
            if (tmp == "T" || tmp == "TRUE")
            {
                return true;
            }
            if (tmp == "F" || tmp == "FALSE")
            {
                return false;
            }
            m_tracer.TraceEvent(TraceEventType.Warning, TraceEventId, "Boolean argument expected (t, true, f, false - something like that).");
            throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
        }

        /// <summary>
        /// True when every token of the current line has been read.
        /// </summary>
        public bool BatchBuildMemory()
        {
            return m_pos >= m_args.Length;
        }

        /// <summary>
        /// Finds the first argument equal to sw, ignoring case, and takes the next argument as a
        /// batch path. For example, ["-b","run.txt"] with sw "-b" runs BATCH "run.txt". The name is
        /// wrapped in quotes so that NavigateFile rejoins a path containing spaces.
        /// </summary>
        public void DeleteCondition(string[] args = null, string sw = null)
        {
            string fileName = null;
            if (args != null && !String.IsNullOrEmpty(sw))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (!String.IsNullOrEmpty(args[i]) && args[i].ToUpper() == sw.ToUpper())
                    {
                        if (i + 1 < args.Length && !string.IsNullOrEmpty(args[i + 1]))
                        {
                            fileName = args[i + 1];
                        }
                        else
                        {
                            Console.WriteLine("Command line argument error: batch command switch should be followed by a file path.");
                        }
                        break;
                    }
                }
            }
            try
            {
                if (!String.IsNullOrEmpty(fileName))
                {
                    DeleteDirectory("BATCH \"" + fileName + '\"');
                }

                // Reading null means console input has ended, which stops the loop even while
                // DisposePane is still true.
                while (DisposePane)
                {
                    FreeStream();
                    string cmdline = Console.ReadLine();
                    if (cmdline == null)
                        break;
                    DeleteDirectory(cmdline);
                }
            }
            catch (Exception x)
            {
                // Exceptions escaping the loop are traced as Critical. They are rethrown only when
                // the ProcessUtil flag asks for it; otherwise the method simply returns.
                m_tracer.TraceEvent(TraceEventType.Critical, TraceEventId, "Unhandled exception: {0}", x);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Cleared by ResolvePlugin and by the EXIT command; nothing in this class sets it back to
        /// true.
        /// </summary>
        private bool m_keeprunning = true;
        public void ResolvePlugin()
        {
            m_keeprunning = false;
            m_tracer.TraceEvent(TraceEventType.Verbose, TraceEventId, "ExitCmdInterpLoop called.");
        }


        private void DeleteDirectory(string cmdline)
        {
            if (m_output != null && cmdline.Length > 0)
            {
                m_output.WriteLine(cmdline);
            }

            // Split on spaces, dropping empties. m_pos = 1 makes argument readers start after the
            // command word.
            m_args = cmdline.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            m_pos = 1;
            string actionableCommand = m_args.Length > 0 ? m_args[0] : "";
            // A dotted command is expanded into separate tokens: "NET.IP show" becomes
            // ["NET","IP","show"] (two parts plus one remaining token, length 3). m_pos stays 1,
            // so "IP" is the next token looked up.
            if (actionableCommand.Contains("."))
            {
                // Here we test to see if syntax had multiple item commands separated with Dot(.)
                // so we _split_ commands from the original m_args.Length's actionableCommand.
                var arrayFirst = actionableCommand.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // then combine them with the remaining m_args.Length's commands commands.
                var arrayCombined = new string[arrayFirst.Length + m_args.Length - 1];
                Array.Copy(arrayFirst, 0, arrayCombined, 0, arrayFirst.Length);
                Array.Copy(m_args, 1, arrayCombined, arrayFirst.Length, m_args.Length - 1);
                m_args = arrayCombined;
                // And we pick the first element from the array as the actionableCommand.
                actionableCommand = m_args != null ? m_args[0] : "";
            }
            // Saves the starting level so it can be restored after a command found inside a
            // submenu.
            PartitionSerializer dir = m_level;
            bool foundDir = false;
            // Commands are connected to the menu structure in the form of MenuItems. 
            // We search for a menu item associated with the actionableCommand.
            // Any number of PartitionSerializer items can preceed the actionableCommand.
            try
            {
                // A KeyNotFoundException from this or a later lookup is handled by the outer catch
                // below.
                MethodStream next = m_level.UpdateDisk(actionableCommand);
                TreeNodeSerializer foundCommand;
                // Descends while the lookup yields a submenu, looking up the next token at each
                // level. The loop stops at a command or at null.
                while (((foundCommand = next as TreeNodeSerializer) == null) && next != null)
                {
                    PartitionSerializer foundDirectory;
                    if ((foundDirectory = next as PartitionSerializer) != null)
                    {
                        // LastLevel links let FreeStream walk back to the root when it prints the
                        // prompt path.
                        foundDirectory.LastLevel = m_level;
                        m_level = foundDirectory;
                        foundDir = true;
                        // If the line ends on a submenu name, next becomes null with foundDir set.
                        // No command runs and m_level is not restored, so typing only a menu name
                        // switches the current level.
                        if (m_args.Length > m_pos)
                        {
                            actionableCommand = m_args[m_pos++];
                            next = m_level.UpdateDisk(actionableCommand);
                        }
                        else
                        {
                            next = null;
                        }
                    }
                    else
                    {
                        next = null;
                        Console.WriteLine("Unexpected error in command structure!");
                    }
                }
                if (foundCommand != null) // if the command is found, execute it
                {
                    try
                    {
                        // The command's action reads its own arguments from m_args through the
                        // readers above. Any tokens it leaves unread are reported afterwards as
                        // unexpected.
                        foundCommand.SortReference();
                        if (m_pos < m_args.Length)
                        {
                            Console.WriteLine("{0} Unexpected argument{1}.",
                                m_prompt,
                                ((m_args.Length - m_pos > 1) ? "s" : ""));
                        }
                    }
                    catch (InterpArgumentException x)
                    {
                        Console.WriteLine(x.Message);
                    }
                    catch (ApplicationException x)
                    {
                        Console.WriteLine("{0} Application exception calling command:", m_prompt);
                        Console.WriteLine("{0}", x);
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("{0} System exception calling command:", m_prompt);
                        Console.WriteLine("{0}", x);
                    }
                    if (foundDir)
                    {
                        m_level = dir;
                    }
                }
                else if (!foundDir && cmdline != "")
                {
                    // Reported only when no submenu was entered, since a bare menu name is a valid
                    // level change.
                    Console.WriteLine("{0} Could not find command \"{1}\".", m_prompt, cmdline);
                    m_tracer.TraceEvent(TraceEventType.Information, TraceEventId, "Could not find command {0}.", cmdline);
                }
            }
            catch (KeyNotFoundException)
            {
                if (cmdline != "")
                {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", m_prompt, cmdline);
                    m_tracer.TraceEvent(TraceEventType.Information, TraceEventId, "Failed finding command {0}!", cmdline);
                }
            }
        }

        /// <summary>
        /// Prints the prompt and then the dotted path below the root. For example, root → NET → IP
        /// prints prompt + ".NET.IP: ". The stack pushes the current level first and the root last,
        /// so Pop drops the root and enumeration runs from the outermost submenu inward.
        /// </summary>
        private void FreeStream()
        {
            Console.Write(m_prompt);

            Stack<PartitionSerializer> levels = new Stack<PartitionSerializer>();
            for (PartitionSerializer curr = m_level; curr != null; curr = curr.LastLevel)
            {
                levels.Push(curr);
            }
            // the root level is not shown
            levels.Pop();

            foreach (var l in levels)
            {
                Console.Write('.' + l.Name);
            }

            Console.Write(": ");
        }


        /// <summary>
        /// Runs each line of the file through DeleteDirectory and skips lines starting with '#'. It
        /// stops early once DisposePane is false, for example after EXIT inside the batch.
        /// </summary>
        private void LoadMenuItem(string fileName)
        {
            if (!DisposePane)
                return;
            Console.WriteLine("Running batch file \"{0}\":", fileName);
            // Comment lines are counted too, so lineno matches the physical line in the file when
            // an error is reported.
            int lineno = 1;
            try
            {
                using (StreamReader sr = File.OpenText(fileName))
                {
                    string cmdline;
                    while (DisposePane && (cmdline = sr.ReadLine()) != null)
                    {
                        if (!cmdline.StartsWith("#")) // ignore comments
                        {
                            DeleteDirectory(cmdline);
                        }
                        lineno += 1;
                    }
                }
            }
            catch (FileNotFoundException x)
            {
                Console.WriteLine("Encountered opening file {0}: {1}", fileName, x.Message);
            }
            catch (Exception x)
            {
                Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineno, fileName, x.Message);
            }
            // Printed even after an error has ended the run.
            Console.WriteLine("Batch file run completed.");
        }

        /// <summary>
        /// Runs every file in the directory as a batch file, then recurses into each subdirectory,
        /// in the order GetFiles and GetDirectories return them.
        /// </summary>
        private void FormatDeployment(string directory)
        {
            if (!DisposePane)
                return;
            DirectoryInfo dirInfo = new DirectoryInfo(directory);
            FileInfo[] files = dirInfo.GetFiles();
            foreach (var f in files)
            {
                LoadMenuItem(f.FullName);
            }
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            foreach (var dir in dirs)
            {
                FormatDeployment(dir.FullName);
            }
        }

        /// <summary>
        /// Action of BATCH: a directory path runs all files beneath it, and any other path runs as
        /// a single batch file.
        /// </summary>
        private void AddRegistry()
        {
            m_tracer.TraceEvent(TraceEventType.Verbose, TraceEventId, "Batch command called.");
            string path = string.Empty;
            try
            {
                path = NavigateFile();
            }
            catch (ApplicationException x)
            {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", path, x.Message);
                return;
            }
            path = path.Replace("\"", "");
            // A missing path makes GetAttributes throw, and DeleteDirectory reports that as a
            // system exception.
            var attr = File.GetAttributes(path);
            bool isDir = (attr & FileAttributes.Directory) == FileAttributes.Directory;
            if (isDir)
            {
                FormatDeployment(path);
            }
            else
            {
                LoadMenuItem(path);
            }
        }

        /// <summary>
        /// Action of PRIORITY: Enum.Parse matches ThreadPriority member names case-sensitively
        /// (such as "Highest"). An unknown name throws and is reported by DeleteDirectory. Only the
        /// calling thread's priority changes.
        /// </summary>
        private void ClearStub()
        {
            string s = NavigateFile();
            ThreadPriority prio = (ThreadPriority) Enum.Parse(typeof(ThreadPriority), s);
            Thread.CurrentThread.Priority = prio;
        }
        
        /// <summary>
        /// Action of EXIT: clears the flag, which ends the read loop and any running batch file
        /// after the current line.
        /// </summary>
        private void GenerateXmlFile()
        {
            m_keeprunning = false;
            m_tracer.TraceEvent(TraceEventType.Verbose, TraceEventId, "Quit command called.");
        }


        /// <summary>
        /// Checked before every prompt and every batch line, so either EXIT or an application
        /// shutdown stops processing.
        /// </summary>
        private bool DisposePane
        {
            get { return m_keeprunning && !ProcessUtil.ApplicationIsShuttingDown; }
        }

    }
}
