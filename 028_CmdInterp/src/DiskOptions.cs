/*
 * Runs a line-based command interpreter over a tree of command levels rooted at filterMap.
 * EnableRegistry can first run a startup batch file, then prompts and reads console lines and
 * hands each one to TestDisk. TestDisk splits the line into tokens, walks down the levels named by
 * the leading words and invokes the command it finds. While a command runs, it pulls its arguments
 * from the shared currentFilter/valuesHeader cursor through ShowClient, SplitLine, OpenAssistant,
 * LoadDrive and ExtractBuilder. BATCH and PRIORITY are registered in the constructor and EXIT only
 * through CleanAddin, and clearing nextValues stops both the prompt loop and batch runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public class DiskOptions : Singleton<DiskOptions>
	{
		/// <summary>
		/// Shared with callers through NavigateControl and flushed and closed by the finalizer.
		/// </summary>
		private readonly TraceSource ts = new TraceSource("PRIRORA.Interp");

		/// <summary>
		/// Command words that the constructor registers for the batch-run and thread-priority
		/// commands.
		/// </summary>
		private const string colorEnabled = "BATCH";
		private const string handlerMap = "PRIORITY";

		/// <summary>
		/// Optional echo writer: TestDisk writes every non-empty input line to it, including lines
		/// read from batch files.
		/// </summary>
		private TextWriter firstLog;
		/// <summary>
		/// Tokens of the line being executed and the index of the next unread one. TestDisk resets
		/// both for each line and the argument readers advance the index. Index 0 is the command
		/// word, so reading starts at 1, or later after stacked level names.
		/// </summary>
		private string[] currentFilter;
		private int valuesHeader;
		/// <summary>
		/// Cleared by EXIT or BuildEmulator and never set back to true in this class; once false,
		/// the prompt loop and any running batch file stop.
		/// </summary>
		private bool nextValues = true;
		/// <summary>
		/// Prefix printed before the prompt and before interpreter messages; set through TestMenu
		/// or EnableServer.
		/// </summary>
		private string syncObjectHandle = "";

		// The base of the verb structure.
		private readonly AssemblyInfo filterMap = new AssemblyInfo("ROOT", "The root level", false);

		/// <summary>
		/// Level in effect for lookups. It starts at the root and changes when a line names only a
		/// level, or for the duration of a stacked command.
		/// </summary>
		private AssemblyInfo captionLength;

		/////////////////////////////////////////////////////////////////////////////////////
		// Constructor
		public DiskOptions()
		{
			// Where we are now - at the base level.
			ShowProject = filterMap;

			// Preload these two.
			RebuildOptions(new EditorAttribute(colorEnabled, "<file path> Load and run a batch file.", NavigateDeployment));
			RebuildOptions(new EditorAttribute(handlerMap, "<Priority> Set the priority of the command interpreter", SplitFunction));
		}

		/////////////////////////////////////////////////////////////////////////////////////
		// Call with [, "-pid", 12345, ...], where you want the "12345".
		public static string ChangeSymbol(string[] colorEnabled, string handlerMap, bool childCategory = true)
		{
			// Returns the element after the first match, so ["-pid","12345"] with "-pid" gives
			// "12345". It returns null when the switch is absent and throws ArgumentException when
			// the switch is the last element. Comparison ignores case unless childCategory is
			// false, and inside this method the parameters hide the constants of the same names.
			StringComparison sc = childCategory ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

			for (int n = 0; n < colorEnabled.Length; n++)
			{
				string str = colorEnabled[n];

				if (string.Equals(str, handlerMap, sc))
				{
					int nn = n + 1;

					if (nn >= colorEnabled.Length)
					{
						throw new ArgumentException("Invalid arguments: switch value should follow switch sequence");
					}

					return colorEnabled[nn];
				}
			}

			return null;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		~DiskOptions()
		{
			// Flushes and closes the shared trace source when the singleton is collected.
			ts.Flush();
			ts.Close();
		}

		/////////////////////////////////////////////////////////////////////////////////////
		// For programmers needing to trace other things in the submodules - to send something to the same stream as the command interpreter.
		public TraceSource NavigateControl
		{
			get
			{
				return ts;
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void CleanAddin()
		{
			try
			{
				// EXIT is registered only here; an ArgumentException from the registration is
				// rethrown as InvalidOperationException with it as the inner exception.
				RebuildOptions(new EditorAttribute("EXIT", "Exit the interpreter.", FormatCommand));
			}
			catch (ArgumentException e)
			{
				throw new InvalidOperationException("Exit command has already been added", e);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public string TestMenu
		{
			get { return syncObjectHandle; }
			set { syncObjectHandle = value; }
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public AssemblyInfo ShowProject
		{
			get { return captionLength; }
			internal set { captionLength = value; }
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void EnableServer(string colorEnabled)
		{
			// Sets the same prompt prefix as TestMenu.
			syncObjectHandle = colorEnabled;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void FormatGroup(TextWriter colorEnabled)
		{
			firstLog = colorEnabled;

			ts.TraceEvent(TraceEventType.Verbose, 0, "SetWriter called with {0}", colorEnabled.ToString());
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void RebuildOptions(SelectionConverter colorEnabled)
		{
			// Commands are always added to the root level, whatever level is current.
			filterMap.Edit(colorEnabled);

			ts.TraceEvent(TraceEventType.Information, 0, "Command {0} has been added", colorEnabled.Name);
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public AssemblyInfo EditCondition(string colorEnabled, string handlerMap = null)
		{
			// Delegates to the root level, passing both arguments through.
			return filterMap.LoadQueue(colorEnabled, handlerMap);
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void SelectServer(EditorAttribute colorEnabled)
		{
			throw new NotSupportedException("removal of commands is not supported yet");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public string ShowClient()
		{
			// Consumes every remaining token and joins them with single spaces, so tokens [SAY, a,
			// b] with the cursor at 1 give "a b". Runs of spaces in the input were already
			// collapsed by the split. It throws ApplicationException when nothing is left.
			if (valuesHeader < currentFilter.Length)
			{
				StringBuilder sb = new StringBuilder();

				while (valuesHeader < currentFilter.Length)
				{
					sb.Append(currentFilter[valuesHeader++]);

					if (valuesHeader < currentFilter.Length) sb.Append(' ');
				}

				string str = sb.ToString();

				ts.TraceEvent(TraceEventType.Information, 0, "RestOfLine returns \"{0}\"", str);

				return str;
			}

			ts.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
			throw new ApplicationException("Argument expected.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void SplitLine(out int colorEnabled)
		{
			// The token is consumed before conversion, so a FormatException or OverflowException
			// from Convert.ToInt32 still advances the cursor. When no token is left, the out value
			// is set to 0 before the throw.
			if (valuesHeader < currentFilter.Length)
			{
				string str = currentFilter[valuesHeader++];

				colorEnabled = Convert.ToInt32(str);

				ts.TraceInformation("GetInt has set the out var to be {0}", colorEnabled);
				
				return;
			}

			colorEnabled = 0;

			ts.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
			throw new InterpArgumentException("Integer argument expected.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public int SplitLine()
		{
			if (valuesHeader < currentFilter.Length)
			{
				string str = currentFilter[valuesHeader++];

				int n = Convert.ToInt32(str);

				ts.TraceInformation("GetInt returns {0}", n);

				return n;
			}

			ts.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
			throw new InterpArgumentException("Integer argument expected.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public double OpenAssistant()
		{
			if (valuesHeader < currentFilter.Length)
			{
				string str = currentFilter[valuesHeader++];

				double d = Convert.ToDouble(str);

				ts.TraceInformation("GetDouble returns {0}", d);

				return d;
			}

			ts.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
			throw new InterpArgumentException("Double argument expected.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public string LoadDrive()
		{
			// Sort of the same as RestOfLine, but returns only a single word,
			// unless it is a quoted phrase.

			if (valuesHeader < currentFilter.Length)
			{
				// A token starting with a quote pulls in the following tokens, joined by single
				// spaces, until one ends with a quote or the line runs out, so ["\"my", "dir\""]
				// gives "my dir". The trace shows the text before the surrounding quote characters
				// are trimmed.
				StringBuilder sb = new StringBuilder(currentFilter[valuesHeader]);

				if (currentFilter[valuesHeader++].StartsWith("\""))
				{
					while (valuesHeader < currentFilter.Length)
					{
						sb.Append(' ');
						sb.Append(currentFilter[valuesHeader]);

						if (currentFilter[valuesHeader++].EndsWith("\"")) break;
					}
				}

				ts.TraceInformation("GetToken returns {0}", sb.ToString());

				return sb.ToString().Trim(new char[] { '"' });
			}

			ts.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
			throw new InterpArgumentException("String argument expected.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public bool ExtractBuilder()
		{
			// Upper-cases the next token, which may be quoted, so "t", "True" and "FALSE" are all
			// accepted. Any other token has already been consumed when the exception is thrown.
			string str = LoadDrive().ToUpper();

			if (str == "T" || str == "TRUE")
			{
				return true;
			}
			else if (str == "F" || str == "FALSE")
			{
				return false;
			}

			ts.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
			throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public bool DetachTemplate()
		{
			// True once every token of the current line has been read.
			return valuesHeader >= currentFilter.Length;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		public void EnableRegistry(string[] colorEnabled = null, string handlerMap = null)
		{
			// When both the arguments and a switch name are given, the value after that switch is
			// run as a batch file first. An ArgumentException from a switch with no value is
			// printed and the batch run is skipped.
			string str = null;

			if (colorEnabled != null && !string.IsNullOrEmpty(handlerMap))
			{
				try
				{
					str = ChangeSymbol(colorEnabled, handlerMap);
				}
				catch (ArgumentException ex)
				{
					System.Console.WriteLine(ex);
				}
			}

			try
			{
				if (!string.IsNullOrEmpty(str))
				{
					// The quotes keep a path with spaces as a single argument for LoadDrive.
					TestDisk("BATCH \"" + str + "\"");
				}

				// Prompts and executes lines until EXIT, BuildEmulator, application shutdown or
				// end of console input, where ReadLine returns null.
				while (DisconnectView)
				{
					ListTreeNode();

					str = Console.ReadLine();

					if (str == null)
					{
						break;
					}

					TestDisk(str);
				}
			}
			catch (Exception ex)
			{
				// An exception escaping a line ends the loop; it is traced as critical and
				// rethrown only when ProcessUtil.BuildSelection is true.
				ts.TraceEvent(TraceEventType.Critical, 0, "Unhandled exception: {0}", ex);

				if (ProcessUtil.BuildSelection)
				{
					throw;
				}
			}
		}
		/////////////////////////////////////////////////////////////////////////////////////

		/////////////////////////////////////////////////////////////////////////////////////
		public void BuildEmulator()
		{
			// The loop exits before the next prompt, and a running batch file stops before its
			// next line.
			nextValues = false;

			ts.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void TestDisk(string colorEnabled)
		{
			// Echoes the raw line, then splits it on spaces with empty entries removed, so an
			// empty line yields no tokens and an empty command word.
			if (firstLog != null && colorEnabled.Length > 0) firstLog.WriteLine(colorEnabled);

			// Split it
			currentFilter = colorEnabled.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			valuesHeader = 1;

			// Get the first word of what's remaining
			string a = (currentFilter.Length > 0) ? currentFilter[0] : "";

			// See if this is a stacked command.
			if (a.Contains("."))
			{
				// A dotted first word is expanded into separate level and command names, so
				// "NET.SHOW 5" becomes [NET, SHOW, 5] and the walk below treats it like typing the
				// names in sequence.
				string[] aa = a.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

				string[] bb = new string[aa.Length + currentFilter.Length - 1];

				Array.Copy(aa, 0, bb, 0, aa.Length);
				Array.Copy(currentFilter, 1, bb, aa.Length, currentFilter.Length - 1);

				currentFilter = bb;

				a = (currentFilter.Length > 0) ? currentFilter[0] : "";
			}

			// Saved so the level can be restored after a stacked command runs.
			AssemblyInfo tmpBase = ShowProject;
			SelectionConverter cmd;
			bool b = false;

			try
			{
				// A KeyNotFoundException from any lookup in this block is handled by the outer
				// catch.
				cmd = ShowProject.ConnectSymbol(a);

				EditorAttribute cmd2 = cmd as EditorAttribute;

				// If it's not stacked, we're done.
				while (cmd2 == null && cmd != null)
				{
					// In the stacked scenario, this is where we work out the base for the command.

					AssemblyInfo subbase = cmd as AssemblyInfo;

					if (subbase != null)
					{
						// Each level found is entered and linked back to the previous level for
						// the prompt path, and the next token becomes the name looked up in it.
						// For "NET.SHOW 5", NET is a level, the cursor moves from 1 to 2 with
						// "SHOW", and SHOW's command then reads "5".
						subbase.LastLevel = ShowProject;

						ShowProject = subbase;

						b = true;

						if (currentFilter.Length > valuesHeader)
						{
							a = currentFilter[valuesHeader];

							valuesHeader++;

							cmd = ShowProject.ConnectSymbol(a);

							cmd2 = cmd as EditorAttribute;
						}
						else
						{
							// A line that names only levels ends here and leaves ShowProject at
							// the last level named. No restore or error message follows, so the
							// prompt then shows that path.
							cmd = null;
						}
					}
					else
					{
						cmd = null;
						System.Console.WriteLine("Unexpected error in command structure!");
					}
				}

				// At this point cmd2 will either have non-null to get us the command we've found, or null if we didn't.
				if (cmd2 != null)
				{
					try
					{
						// The command reads its arguments through the cursor, and any tokens left
						// afterwards are reported; with two left, the message ends in "arguments".
						cmd2.RegisterEditor();

						if (valuesHeader < currentFilter.Length)
						{
							System.Console.WriteLine("{0} Unexpected argument{1}.", syncObjectHandle, ((currentFilter.Length - valuesHeader > 1) ? "s" : ""));
						}
					}
					catch (InterpArgumentException ex)
					{
						// Argument errors show only their message, while other exceptions print in
						// full. In every case processing continues to the restore below.
						System.Console.WriteLine(ex.Message);
					}
					catch (ApplicationException ex)
					{
						System.Console.WriteLine("{0} Application exception calling command:", syncObjectHandle);
						System.Console.WriteLine("{0}", ex);
					}
					catch (Exception ex)
					{
						System.Console.WriteLine("{0} System exception calling command:", syncObjectHandle);
						System.Console.WriteLine("{0}", ex);
					}

					// Restore the base if we've been operating with a stacked command.
					if (b) ShowProject = tmpBase;
				}
				else if (!b && colorEnabled != "")
				{
					// Reached when the first word is not found at the current level and no level
					// was entered; empty input gives no message.
					System.Console.WriteLine("{0} Could not find command \"{1}\".", syncObjectHandle, colorEnabled);

					ts.TraceEvent(TraceEventType.Information, 0, "Could not find command {0}.", colorEnabled);
				}
			}
			catch (KeyNotFoundException)
			{
				if (colorEnabled != "")
				{
					System.Console.WriteLine("{0} Failed finding command \"{1}\"!", syncObjectHandle, colorEnabled);

					ts.TraceEvent(TraceEventType.Information, 0, "Failed finding command {0}!", colorEnabled);
				}
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void ListTreeNode()
		{
			// Builds the prompt from the prefix, the dotted names from below the root down to the
			// current level, and then ": ". With root, NET, SHOW it prints "prefix.NET.SHOW: ".
			Console.Write(syncObjectHandle);

			Stack<AssemblyInfo> stck = new Stack<AssemblyInfo>();

			for (AssemblyInfo bb = ShowProject; bb != null; bb = bb.LastLevel) stck.Push(bb);

			// Pushing from the current level upward leaves the root on top, so one Pop drops it
			// and enumeration yields the outermost level first.
			stck.Pop();	// Remove the root.

			foreach (AssemblyInfo bb in stck)
			{
				Console.Write(".{0}", bb.Name);
			}

			Console.Write(": ");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void ShowComponent(string colorEnabled)
		{
			// Does nothing once the loop flag is cleared.
			if (!DisconnectView) return;

			System.Console.WriteLine("Running batch file \"{0}\":", colorEnabled);

			int line = 1;

			try
			{
				using (StreamReader sr = File.OpenText(colorEnabled))
				{
					string s;

					// Reading stops as soon as EXIT clears the flag. The counter includes skipped
					// comment lines, so it matches the file's line number in error messages.
					while (DisconnectView && (s = sr.ReadLine()) != null)
					{
						// Each TestDisk call replaces the shared token cursor with this line's
						// tokens.
						if (!s.StartsWith("#")) TestDisk(s);

						++line;
					}
				}
			}
			catch (System.IO.FileNotFoundException ex)
			{
				System.Console.WriteLine("Encountered opening file {0}: {1}", colorEnabled, ex.Message);
			}
			catch (Exception ex)
			{
				// Any other exception ends this file's run; the completion message below still
				// prints.
				System.Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", line, colorEnabled, ex.Message);
			}

			System.Console.WriteLine("Batch file run completed.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void ViewToolbar(string colorEnabled)
		{
			if (!DisconnectView) return;

			DirectoryInfo dirInfo = new DirectoryInfo(colorEnabled);

			// Runs every file in the directory as a batch file, then recurses into each
			// subdirectory, in the order the file system returns them. The flag check at the top
			// stops the descent after EXIT.
			foreach (FileInfo fs in dirInfo.GetFiles())
			{
				ShowComponent(fs.FullName);
			}

			foreach (DirectoryInfo d in dirInfo.GetDirectories())
			{
				ViewToolbar(d.FullName);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void NavigateDeployment()
		{
			ts.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");

			string str = string.Empty;

			try
			{
				// The path is read before any batch line runs, because each line's TestDisk
				// replaces the shared token cursor.
				str = LoadDrive();
			}
			catch (ApplicationException ex)
			{
				Console.WriteLine("Encountered an error with file path '{0}': {1}", str, ex.Message);
				return;
			}

			// LoadDrive trims only the outer quotes; this also removes any quotes left inside the
			// path.
			str = str.Replace("\"", "");

			// A missing path throws from File.GetAttributes, and that exception reaches TestDisk's
			// general catch.
			FileAttributes attr = File.GetAttributes(str);

			bool isDirectory = (attr & FileAttributes.Directory) == FileAttributes.Directory;

			if (isDirectory)
			{
				ViewToolbar(str);
			}
			else
			{
				ShowComponent(str);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void SplitFunction()
		{
			string str = LoadDrive();

			// Enum.Parse is case-sensitive and takes a ThreadPriority name such as Highest or
			// AboveNormal; a bad name throws ArgumentException, which TestDisk reports. The
			// priority applies to the thread running the interpreter.
			ThreadPriority pp = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), str);

			Thread.CurrentThread.Priority = pp;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		void FormatCommand()
		{
			// EXIT handler, with the same effect as BuildEmulator.
			nextValues = false;

			ts.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
		}

		/////////////////////////////////////////////////////////////////////////////////////
		bool DisconnectView
		{
			// Keep-running condition checked by the prompt loop, batch files and directory walks.
			get { return nextValues && !LifetimeManagement.ApplicationIsShuttingDown; }
		}
	}
}
