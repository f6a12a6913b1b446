/*
 * Implements a console command interpreter that keeps registered commands in a tree of levels
 * rooted at ROOT, reads lines from the console or from batch files, and dispatches each line to a
 * command. ExecuteLine splits a line into words, descends through sub-levels named by the leading
 * words, then runs the matched command. While that command runs, it reads its own arguments
 * through the reader methods, which consume words from the shared lineParts and partIndex fields.
 * Those readers are only meaningful during a command call, because lineParts is null until the
 * first line is executed. The classes after ResourceEditor describe positional arguments and
 * single-character switches that move parsed tokens from argument and switch lists into a
 * name-to-value dictionary.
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

namespace PRIRORA.CmdInterp {
	public class ResourceEditor : Singleton<ResourceEditor> {
        private const string batchCommandName = "BATCH";
        private const string priorityCommandName = "PRIORITY";
        /// <summary>
        /// Every interpreter event, including argument reads, unknown commands and unhandled
        /// exceptions, is traced through this one source.
        /// </summary>
        private readonly System.Diagnostics.TraceSource traceSource = new System.Diagnostics.TraceSource("PRIRORA.Interp");
        private readonly ToolboxOptions rootLevel = new ToolboxOptions("ROOT", "The root level", false);
        /// <summary>
        /// Cleared by the EXIT command and by ConnectCondition; IsRunning also consults
        /// ProcessUtil.FreeSelection, so either can stop the loops.
        /// </summary>
        private bool running = true;
        private string prompt = "";
        /// <summary>
        /// Optional echo target; when null, executed lines are not copied anywhere.
        /// </summary>
        private TextWriter echoWriter;
        /// <summary>
        /// Words of the line being executed, split on spaces with empty entries dropped, so runs of
        /// spaces count as one separator.
        /// </summary>
        private string[] lineParts;
        /// <summary>
        /// Index of the next unread word; ExecuteLine sets it to 1 because word 0 names the
        /// command, and each reader advances it.
        /// </summary>
        private int partIndex;
        private ToolboxOptions currentLevel;

        /// <summary>
        /// Lookup starts at the root level, and BATCH and PRIORITY are always registered; EXIT is
        /// only added when DetachQueue is called.
        /// </summary>
        public ResourceEditor() {
			ResolveIcon = rootLevel;
            PrintNode(new BitmapToken(batchCommandName, "<file path> Load and run a batch file.", new SelectionSet(BatchCommand)));
            PrintNode(new BitmapToken(priorityCommandName, "<Priority> Set the priority of the command interpreter", new SelectionSet(PriorityCommand)));
        }
		~ResourceEditor() {
			traceSource.Flush();
			traceSource.Close();
		}

        public System.Diagnostics.TraceSource IncreaseNetwork => traceSource;

        /// <summary>
        /// Makes EXIT available; an ArgumentException raised while adding it, which the message
        /// treats as a repeat registration, is rethrown as InvalidOperationException.
        /// </summary>
        public void DetachQueue() {
			try {
				PrintNode(new BitmapToken("EXIT", "Exit the interpreter.", new SelectionSet(ExitCommand)));
			} catch (ArgumentException e) {
                throw new InvalidOperationException("Exit command has already been added", e);
			}
		}
		/// <summary>
		/// Shares the prompt field with DeleteAspect; the text is printed before the level path and
		/// in front of error messages.
		/// </summary>
		public string ConnectToolbox {
			get { return prompt; }
			set { prompt = value; }
		}
		public ToolboxOptions ResolveIcon {
			get { return currentLevel; }
			internal set { currentLevel = value; }
		}
		public void DeleteAspect(string text) {
			prompt = text;
		}
		/// <summary>
		/// The writer must not be null, because the trace call dereferences it right after it is
		/// stored.
		/// </summary>
		public void OrderSolution(System.IO.TextWriter writer) {
			echoWriter = writer;
			traceSource.TraceEvent(TraceEventType.Information, 0, "SetWriter called with {0}", writer.ToString());
		}
		/// <summary>
		/// Commands are always added to the root level, whatever level is current.
		/// </summary>
		public void PrintNode(AssemblyDesigner element) {
			rootLevel.ProcessMenuItem(element);
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Command {0} has been added", element.Name);
		}
		public ToolboxOptions FindNetwork(string name, string description = null) {
			return rootLevel.ListReference(name, description);
		}
		public void AttachProcess(BitmapToken command) {
			throw new NotSupportedException("removal of commands is not supported yet");
		}
        /// <summary>
        /// Consumes every remaining word and joins them with single spaces, so "SAY  a   b" yields
        /// "a b" and the original spacing is lost. With no words left, it throws a plain
        /// ApplicationException, which ExecuteLine reports through its application-exception
        /// branch.
        /// </summary>
        public string LoadPlugin() {
            if (partIndex < lineParts.Length) {
                StringBuilder builder = new StringBuilder();
                while (partIndex < lineParts.Length) {
                    builder.Append(lineParts[partIndex++]);
                    if (partIndex < lineParts.Length) {
                        builder.Append(' ');
                    }
                }
                string result = builder.ToString();
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "RestOfLine returns \"{0}\"", result);
                return result;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
            throw new ApplicationException("Argument expected.");
        }
        /// <summary>
        /// The index advances before conversion, so a word that Convert.ToInt32 rejects with
        /// FormatException or OverflowException is still consumed; value is set to 0 before the
        /// missing-argument throw.
        /// </summary>
        public void IncreaseActivity(out int value) {
            if (partIndex < lineParts.Length) {
                string arg = lineParts[partIndex];
                ++partIndex;
                value = Convert.ToInt32(arg);
                traceSource.TraceInformation("GetInt has set the out var to be {0}", value);
            } else {
                value = 0;
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }
        public int IncreaseActivity() {
            if (partIndex < lineParts.Length) {
                string arg = lineParts[partIndex];
                ++partIndex;
                int result = Convert.ToInt32(arg);
                traceSource.TraceInformation("GetInt returns {0}", result);
                return result;
            } else {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
                throw new InterpArgumentException("Integer argument expected.");
            }
        }
        public double DeleteAddin() {
            if (partIndex < lineParts.Length) {
                string arg = lineParts[partIndex];
                ++partIndex;
                double result = Convert.ToDouble(arg);
                traceSource.TraceInformation("GetDouble returns {0}", result);
                return result;
            } else {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
                throw new InterpArgumentException("Double argument expected.");
            }
        }
        /// <summary>
        /// Reads one word, or a quoted phrase spread over several words. When the first word starts
        /// with a quote, following words are appended with single spaces until one ends with a
        /// quote, or until the line runs out. For example, "my and file.txt" become "my file.txt",
        /// and the Trim then removes every leading and trailing quote to give my file.txt. The
        /// trace shows the text before trimming.
        /// </summary>
        public string ProcessCondition() {
            if (partIndex < lineParts.Length) {
                StringBuilder builder = new StringBuilder(lineParts[partIndex]);
                if (lineParts[partIndex++].StartsWith("\"")) {
                    {
                        while (partIndex < lineParts.Length) {
                            builder.Append(' ');
                            builder.Append(lineParts[partIndex]);
                            if (lineParts[partIndex++].EndsWith("\"")) {
                                break;
                            }
                        }
                    }
                }
                traceSource.TraceInformation("GetToken returns {0}", builder.ToString());
                return builder.ToString().Trim(new char[] { '"' });
            } else {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
                throw new InterpArgumentException("String argument expected.");
            }
        }
        public bool FindPackage() {
            // ToUpper makes the match case-insensitive; because ProcessCondition is used, a quoted
            // value such as "true" is accepted too.
            string theToken = ProcessCondition().ToUpper();
            if (theToken == "T" || theToken == "TRUE") {
                return true;
            } else if (theToken == "F" || theToken == "FALSE") {
                return false;
            } else {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
                throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
            }
        }
        /// <summary>
        /// True once every word of the current line has been consumed; commands can use it to test
        /// for optional arguments.
        /// </summary>
        public bool ShowAction() {
            return (partIndex >= lineParts.Length);
        }
        /// <summary>
        /// The first argument that matches batchSwitch, ignoring case, selects the next argument as
        /// a batch path. Only that batch runs and the interactive loop is skipped. Otherwise lines
        /// are read until IsRunning turns false or Console.ReadLine returns null at end of input.
        /// Exceptions that escape are traced and rethrown only when ProcessUtil.EditView is set.
        /// </summary>
        public void UnregisterPackage(string[] args = null, string batchSwitch = null) {
            string theCommand = null;
            if (args != null && !string.IsNullOrEmpty(batchSwitch)) {
                for (int i = 0; i < args.Length; ++i) {
                    if (!string.IsNullOrEmpty(args[i]) && args[i].ToUpper() == batchSwitch.ToUpper()) {
                        if (i + 1 < args.Length && !string.IsNullOrEmpty(args[i + 1])) {
                            theCommand = args[i + 1];
                            break;
                        } else {
                            Console.WriteLine("Command line argument error: batch command switch should be followed by a file path.");
                            break;
                        }
                    }
                }
            }
            try {
                if (!string.IsNullOrEmpty(theCommand)) {
                    // Quoting the path lets ProcessCondition rejoin a path that contains spaces.
                    ExecuteLine("BATCH \"" + theCommand + "\"");
                } else {
                    while (IsRunning) {
                        WritePrompt();
                        string line = Console.ReadLine();
                        if (line != null) {
                            ExecuteLine(line);
                        } else {
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                if (ProcessUtil.EditView) {
                    throw;
                }
            }
        }
        /// <summary>
        /// Has the same effect as the EXIT command; the loops stop before reading their next line.
        /// </summary>
        public void ConnectCondition() {
            running = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
        }

        /// <summary>
        /// Parses and runs one line. An empty line is neither echoed nor reported as unknown.
        /// </summary>
        private void ExecuteLine(string line) {
			if (echoWriter != null && line.Length > 0)
			{
				echoWriter.WriteLine(line);
			}
			lineParts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			partIndex = 1;
			string theCommand = (lineParts.Length > 0) ? lineParts[0] : "";
			// An abbreviation?
			if (theCommand.Contains(".")) {
				// A dotted first word is expanded into separate words, so "A.B.run x" becomes A,
				// B, run, x. partIndex stays at 1, so word 1 is the next name looked up.
				string[] parts = theCommand.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
				var newLineParts = new string[parts.Length + lineParts.Length - 1];
				Array.Copy(parts, 0, newLineParts, 0, parts.Length);
				Array.Copy(lineParts, 1, newLineParts, parts.Length, lineParts.Length - 1);
				lineParts = newLineParts;
                theCommand = (lineParts.Length > 0) ? lineParts[0] : "";
			}
			// Saved so the level can be restored once a command found below it has run.
			ToolboxOptions previousLevel = ResolveIcon;
			bool subLevelsFound = false;
			try {
				// A miss is handled both ways: a null result ends the loop, and a
				// KeyNotFoundException is caught below.
				AssemblyDesigner theCmdInterpElt = ResolveIcon.EnableIcon(theCommand);
                BitmapToken theCmd = theCmdInterpElt as BitmapToken;
                // Each ToolboxOptions found becomes the current level, linked back through
                // LastLevel, and the next word is looked up inside it.
                while (theCmd == null && theCmdInterpElt != null) {
					ToolboxOptions subLevel = theCmdInterpElt as ToolboxOptions;
					if (subLevel != null) {
						subLevel.LastLevel = ResolveIcon;
						ResolveIcon = subLevel;
						subLevelsFound = true;
                        // When the line ends on a level, the loop stops with theCmd still null and
                        // the new level is kept, which is how typing a level name enters it.
                        if (lineParts.Length > partIndex) {
                            theCommand = lineParts[partIndex];
                            ++partIndex;
                            theCmdInterpElt = ResolveIcon.EnableIcon(theCommand);
                            theCmd = theCmdInterpElt as BitmapToken;
                        } else {
							theCmdInterpElt = null;
						}
					} else {
                        theCmdInterpElt = null;
						Console.WriteLine("Unexpected error in command structure!");
					}
				}
                if (theCmd != null) {
                    try {
                        theCmd.DisconnectEmulator();
                        // Words left after the command returns were not read by it, so they are
                        // reported as unexpected.
                        if (partIndex < lineParts.Length) {
                            Console.WriteLine("{0} Unexpected argument{1}.", prompt, ((lineParts.Length - partIndex) > 1) ? "s" : "");
                        }
                    } catch (InterpArgumentException e1) {
                        Console.WriteLine(e1.Message);
                    } catch (ApplicationException e2) {
                        Console.WriteLine("{0} Application exception calling command:", prompt);
                        Console.WriteLine("{0}", e2);
                    } catch (Exception e3) {
                        Console.WriteLine("{0} System exception calling command:", prompt);
                        Console.WriteLine("{0}", e3);
                    }
                    // Reset to previous level in case executing the command
                    // left us at a sub level.
                    if (subLevelsFound) {
                        ResolveIcon = previousLevel;
                    }
                } else if (!subLevelsFound && line != "") {
                    Console.WriteLine("{0} Could not find command \"{1}\".", prompt, line);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Could not find command {0}.", line);
                }
            } catch (KeyNotFoundException) {
                if (line != "") {
                    Console.WriteLine("{0} Failed finding command \"{1}\"!", prompt, line);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Failed finding command {0}!", line);
                }
            }
        }
		/// <summary>
		/// Prints the prompt followed by the dotted path of levels from just below root down to the
		/// current one, for example "cmd.A.B: ". The walk pushes the current level first and the
		/// root last, so root is on top and Pop drops it. The Stack then enumerates the remaining
		/// levels from top to bottom. ResolveIcon must not be null, or Pop on the empty stack
		/// throws.
		/// </summary>
		private void WritePrompt() {
			Console.Write(prompt);
			var levels = new Stack<ToolboxOptions>();
			for (ToolboxOptions level = ResolveIcon; level != null; level = level.LastLevel) {
				levels.Push(level);
			}
			levels.Pop();
			foreach (ToolboxOptions level in levels) {
				Console.Write('.' + level.Name);
			}
			Console.Write(": ");
		}
		/// <summary>
		/// Lines beginning with # are skipped. The counter i is 1-based and includes skipped lines,
		/// so the error message names the physical line. Checking IsRunning before each line lets
		/// EXIT inside the file stop the rest of it.
		/// </summary>
		private void RunBatchFile(string path) {
            if (!IsRunning)
                return;
            // read and interpret a batch file
            Console.WriteLine("Running batch file \"{0}\":", path);
			int i = 1;
            try
            {
                String theLine;
                using (StreamReader theFile = File.OpenText(path))
                {
                    while (IsRunning && ((theLine = theFile.ReadLine()) != null))
                    {
                        if (!theLine.StartsWith("#"))
							ExecuteLine(theLine);

						++i;
					}
				}
			}
			catch (FileNotFoundException eFile)
			{
				Console.WriteLine("Encountered opening file {0}: {1}", path, eFile.Message);
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", i, path, e.Message);
			}
			Console.WriteLine("Batch file run completed.");
		}
        /// <summary>
        /// Runs every file in the directory, whatever its extension, in the order GetFiles returns,
        /// then recurses into each subdirectory. A stop request ends the work at the next file or
        /// directory.
        /// </summary>
        private void RunBatchDirectory(string path) {
            if (!IsRunning) {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
                RunBatchFile(file.FullName);
            DirectoryInfo[] subDirs = dir.GetDirectories();
            foreach (DirectoryInfo subDir in subDirs)
                RunBatchDirectory(subDir.FullName);
        }
        /// <summary>
        /// If ProcessCondition fails, the path is still empty, so the message shows ''.
        /// </summary>
        private void BatchCommand() {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");
            string thePath = string.Empty;
            try {
                thePath = ProcessCondition();
            } catch (ApplicationException e3) {
                Console.WriteLine("Encountered an error with file path '{0}': {1}", thePath, e3.Message);
                return;
            }
            // Quotes are removed anywhere in the path, not only at its ends.
            thePath = thePath.Replace("\"", "");
            // For a path that does not exist, GetAttributes throws, and ExecuteLine reports the
            // exception in its catch branches.
            FileAttributes attr = File.GetAttributes(thePath);
            bool isDir = (attr & FileAttributes.Directory) == FileAttributes.Directory;
            if (isDir)
                RunBatchDirectory(thePath);
            else
                RunBatchFile(thePath);
        }
        private void PriorityCommand() {
            string priority = ProcessCondition();
            // Enum.Parse is case-sensitive and takes ThreadPriority names such as BelowNormal or
            // Highest, or a number. An unknown name raises ArgumentException, which ExecuteLine
            // reports.
            System.Threading.ThreadPriority p = (System.Threading.ThreadPriority)Enum.Parse(typeof(System.Threading.ThreadPriority), priority);
            System.Threading.Thread.CurrentThread.Priority = p;
        }
        private void ExitCommand() {
            running = false;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
        }
        /// <summary>
        /// Both conditions must hold, so an external FreeSelection flag ends the interactive and
        /// batch loops as well.
        /// </summary>
        private bool IsRunning => running && !ProcessUtil.FreeSelection;
    }
    /// <summary>
    /// A mandatory positional argument: it takes the first remaining argument, stores it under Name
    /// and removes it. It fails with a usage message when none is left.
    /// </summary>
    public class EmulatorSet : BookmarkCollection {
		public EmulatorSet(string name, string format, params object[] args) :
			base(name, string.Format(format, args)) { }
		internal override bool QuoteControl(List<string> arguments, List<string> switches, Dictionary<string, string> values) {
            if (arguments.Count == 0) {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }
			string theToken = arguments[0];
			// Dictionary.Add throws ArgumentException if Name already has a value.
			values.Add(Name, theToken);
			arguments.Remove(theToken);
			return true;
		}
		public override string ToString() {
			return string.Format("<{0}>", Name);
		}
	}
	/// <summary>
	/// An optional positional argument: it consumes the first argument if one exists, and it
	/// returns true even when none is left.
	/// </summary>
	public class StreamManager : BookmarkCollection {
		public StreamManager(string name, string format, params object[] args) :
			base(name, string.Format(format, args)) { }
		internal override bool QuoteControl(List<string> arguments, List<string> switches, Dictionary<string, string> values) {
			if (arguments.Count > 0) {
				string theToken = arguments[0];
				values.Add(Name, theToken);
				arguments.Remove(theToken);
			}
			return true;
		}
		public override string ToString() {
			return string.Format("[{0}]", Name);
		}
	}
	/// <summary>
	/// Splits switch tokens into two kinds by their second character. Flag groups such as "vx" are
	/// shorter than two characters or have no space there. Value switches such as "o out.txt" have
	/// a space there. A two-character token like "o " fits neither set.
	/// </summary>
	internal static class ConfigEventArgs
	{
		internal static IEnumerable<string> SortClient(this IEnumerable<string> tokens)
		{
			return tokens.Where(theToken => (theToken.Length < 2 || theToken[1] != ' '));
		}
		internal static IEnumerable<string> QuoteControl(this IEnumerable<string> tokens)
		{
			return tokens.Where(theToken => (theToken.Length > 2 && theToken[1] == ' '));
		}

		/// <summary>
		/// A switch is present if any flag group contains the character anywhere, or any value
		/// switch starts with it; the tokens are copied to an array so the source is enumerated
		/// once.
		/// </summary>
		internal static bool JoinPage(this IEnumerable<string> tokens, char switchChar)
		{
			string[] theTokenArray = tokens.ToArray();
			return theTokenArray.SortClient().Any(theToken => theToken.Any(c => c == switchChar)) ||
				   theTokenArray.QuoteControl().Any(theToken => theToken[0] == switchChar);
		}
		/// <summary>
		/// Returns the text after the first matching value switch with its leading two characters
		/// removed and the rest trimmed, so "o  out.txt" gives "out.txt".
		/// </summary>
		internal static bool FreeControl(this IEnumerable<string> tokens, char switchChar, out string value)
		{
			string[] theTokenArray = tokens.QuoteControl().Where(theToken => theToken[0] == switchChar).ToArray();
			if (theTokenArray.Length == 0)
			{
				value = null;
				return false;
			}
			value = theTokenArray[0].Substring(2).Trim();
			return true;
		}
	}
	/// <summary>
	/// A boolean switch: when present, Name is stored with an empty value, and one occurrence is
	/// consumed from the switch list.
	/// </summary>
	public class ToolboxCollection : BookmarkCollection {
		public ToolboxCollection(char switchChar, string name, string format, params object[] args) :
			base(name, string.Format(format, args)) {
			SwitchChar = switchChar;
		}
        public char SwitchChar { get; private set; }
        /// <summary>
        /// Consumption only looks at flag groups, so a match found through a value switch stays in
        /// the list.
        /// </summary>
        internal override bool QuoteControl(List<string> arguments, List<string> switches, Dictionary<string, string> values) {
            if (switches.JoinPage(SwitchChar)) {
                values.Add(Name, "");
                FreeControl(switches);
            }
            return true;
        }
        /// <summary>
        /// Removes the first occurrence of the character from the first flag group that contains
        /// it, so "vxq" with x becomes "vq" and "x" alone is deleted. It returns right after
        /// changing the list, so the Where enumeration over that same list is never continued past
        /// the change. IndexOf finds the first equal token when there are duplicates.
        /// </summary>
        protected virtual bool FreeControl(List<string> switches) {
            foreach (string theToken in switches.SortClient()) {
                if (theToken.Any(IsSwitchChar)) {
                    int index = switches.IndexOf(theToken);
                    string remaining = theToken.Remove(theToken.IndexOf(SwitchChar), 1);
                    if (remaining.Length > 0) {
                        switches[index] = remaining;
                    } else {
                        switches.Remove(theToken);
                    }
                    return true;
                }
            }
            return false;
        }
        public override string ToString() {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }
        private bool IsSwitchChar(char c) { return (c == SwitchChar); }
    }
	/// <summary>
	/// A switch with a value, such as "o out.txt", whose text after the switch character and space
	/// is stored under Name.
	/// </summary>
	public class ToolboxSerializer : ToolboxCollection {
		public ToolboxSerializer(char switchChar, string name, string format, params object[] args) :
            base(switchChar, name, string.Format(format, args)) { }
		internal override bool QuoteControl(List<string> arguments, List<string> switches, Dictionary<string, string> values) {
            string theMatch;
            if (switches.FreeControl(SwitchChar, out theMatch)) {
                values.Add(Name, theMatch);
                FreeControl(switches);
            }
            return true;
        }
        /// <summary>
        /// Removes only the first value switch that starts with the character, returning at once so
        /// the enumeration over the changed list does not continue.
        /// </summary>
        protected override bool FreeControl(List<string> switches) {
            foreach (string theToken in switches.QuoteControl().Where(StartsWithSwitchChar)) {
                switches.Remove(theToken);
                return true;
            }
            return false;
        }
        /// <summary>
        /// token[0] is always present here, because the value-switch filter only passes tokens
        /// longer than two characters.
        /// </summary>
        private bool StartsWithSwitchChar(string token) { return (token[0] == SwitchChar); }
    }
}
