/*
 * Runs the interactive command interpreter. Lines from the console or from batch files are split
 * into space-separated tokens, the first words walk down the tree of levels from the current one,
 * and the command found is invoked. While a command runs, it reads its arguments from the same
 * shared token array and index through the token readers here. Those readers therefore only make
 * sense inside a command started by ExecuteLine. The current level persists between lines and is
 * shown in the prompt; BATCH and PRIORITY live at the root, and EXIT is added on request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
	public class DeploymentFactory : Singleton<DeploymentFactory> {
		const string BatchCommandName = "BATCH";
		const string PriorityCommandName = "PRIORITY";
		public readonly TraceSource propStoreHeader = new TraceSource("PRIRORA.Interp");
		/// <summary>
		/// The root is built with canQuit false, so it has no Quit command.
		/// </summary>
		readonly LineAttribute rootLevel = new LineAttribute("ROOT", "The root level", false);
		TextWriter echoWriter;
		string[] tokens;
		bool running = true;
		string prompt = "";
		/// <summary>
		/// Index of the next unread token; ExecuteLine sets it to 1 because token 0 is the first
		/// command word.
		/// </summary>
		int tokenIndex;
		public DeploymentFactory() {
			ReduceBuilder = rootLevel;
			DeleteStream(new OptionsSet(BatchCommandName, "<file path> Load and run a batch file.", OnBatch));
			DeleteStream(new OptionsSet(PriorityCommandName, "<Priority> Set the priority of the command interpreter", OnPriority));
		}
		~DeploymentFactory() {
			propStoreHeader.Flush();
			propStoreHeader.Close();
		}

		public void BatchBuildClient() {
			try {
				// A second call hits the duplicate in ConnectFunction, which rethrows only under
				// ProcessUtil.TestDeployment, so this exception can only appear then.
				DeleteStream(new OptionsSet("EXIT", "Exit the interpreter.", OnQuit));
			}
			catch (ArgumentException ex) {
				throw new InvalidOperationException("Exit command has already been added", ex);
			}
		}

		public string IncreaseVector {
			get { return prompt; }
			set { prompt = value; }
		}

		public LineAttribute ReduceBuilder { get; internal set; }

		public void JoinClient(string newPrompt) {
			prompt = newPrompt;
		}
		public void BuildFunction(TextWriter writer) {
			echoWriter = writer;
			propStoreHeader.TraceEvent(TraceEventType.Verbose, 0, "SetWriter called with {0}", writer.ToString());
		}
		public void DeleteStream(FormInvoker command) {
			rootLevel.ConnectFunction(command);
			propStoreHeader.TraceEvent(TraceEventType.Information, 0, "Command {0} has been added", command.Name);
		}
		public LineAttribute ResolveToolbar(string name, string help = null) {
			return rootLevel.FindMemory(name, help);
		}
		public void ClearPlugin(OptionsSet command) {
			throw new NotSupportedException("removal of commands is not supported yet");
		}
		/// <summary>
		/// Consumes every remaining token and rejoins them with single spaces, so runs of spaces in
		/// the input come back as one.
		/// </summary>
		public string BuildConnection() {
			if (tokenIndex < tokens.Length) {
				var builder = new StringBuilder();
				while (tokenIndex < tokens.Length) {
					builder.Append(tokens[tokenIndex++]);
					if (tokenIndex < tokens.Length) {
						builder.Append(' ');
					}
				}
				string rest = builder.ToString();
				propStoreHeader.TraceEvent(TraceEventType.Information, 0, "RestOfLine returns \"{0}\"", rest);
				return rest;
			}
			propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
			throw new ApplicationException("Argument expected.");
		}

		public void SaveQueue(out int value) {
			if (tokenIndex < tokens.Length) {
				string token = tokens[tokenIndex];
				tokenIndex++;
				// Convert.ToInt32 throws for non-numeric text after the token has already been
				// consumed, and ExecuteLine reports that as a system exception.
				value = Convert.ToInt32(token);
				propStoreHeader.TraceInformation("GetInt has set the out var to be {0}", value);
			}
			else {
				value = 0;
				propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
				throw new InterpArgumentException("Integer argument expected.");
			}
		}

		public int SaveQueue() {
			if (tokenIndex < tokens.Length) {
				string token = tokens[tokenIndex];
				tokenIndex++;
				int value = Convert.ToInt32(token);
				propStoreHeader.TraceInformation("GetInt returns {0}", value);
				return value;
			}
			propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Integer argument expected.");
			throw new InterpArgumentException("Integer argument expected.");
		}

		public double ClearLine() {
			if (tokenIndex < tokens.Length) {
				string token = tokens[tokenIndex];
				tokenIndex++;
				double value = Convert.ToDouble(token);
				propStoreHeader.TraceInformation("GetDouble returns {0}", value);
				return value;
			}
			propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Double argument expected.");
			throw new InterpArgumentException("Double argument expected.");
		}
		/// <summary>
		/// A token starting with a quote absorbs the following tokens up to one ending with a
		/// quote, then the outer quotes are trimmed: the tokens "my and file.txt" give my file.txt.
		/// </summary>
		public string CloneTextFile() {
			if (tokenIndex < tokens.Length) {
				var builder = new StringBuilder(tokens[tokenIndex]);
				if (tokens[tokenIndex++].StartsWith("\"")) {
					while (tokenIndex < tokens.Length) {
						builder.Append(' ');
						builder.Append(tokens[tokenIndex]);
						if (tokens[tokenIndex++].EndsWith("\"")) {
							break;
						}
					}
				}
				propStoreHeader.TraceInformation("GetToken returns {0}", builder.ToString());
				return builder.ToString().Trim('\"');
			}
			propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Argument expected.");
			throw new InterpArgumentException("String argument expected.");
		}
		/// <summary>
		/// Accepts t, true, f or false in any letter case, since the token is upper-cased first.
		/// </summary>
		public bool DisableTextFile() {
			string token = CloneTextFile().ToUpper();
			if (token == "T" || token == "TRUE") {
				return true;
			}
			if (token == "F" || token == "FALSE") {
				return false;
			}
			propStoreHeader.TraceEvent(TraceEventType.Warning, 0, "Boolean argument expected (t, true, f, false - something like that).");
			throw new InterpArgumentException("Boolean argument expected (t, true, f, false - something like that).");
		}
		/// <summary>
		/// True when the current line has no tokens left to read.
		/// </summary>
		public bool ViewXmlFile() {
			return tokenIndex >= tokens.Length;
		}

		public void CopyCommand() {
			running = false;
			propStoreHeader.TraceEvent(TraceEventType.Verbose, 0, "ExitCmdInterpLoop called.");
		}

		private void ExecuteLine(string line) {
			if (echoWriter != null && line.Length > 0) {
				echoWriter.WriteLine(line);
			}
			// tokens and tokenIndex are shared with the readers, so a nested ExecuteLine (as from
			// BATCH) replaces them for the rest of the outer command.
			tokens = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			tokenIndex = 1;
			string word = tokens.Length > 0 ? tokens[0] : "";
			bool enteredLevel = false;
			try {
				FormInvoker item = ReduceBuilder.UncheckDrive(word);
				OptionsSet command = item as OptionsSet;
				// Each level word descends one step, records the level it came from in LastLevel
				// and takes the next token. With NET a level and SHOW a command, NET SHOW x enters
				// NET and runs SHOW with tokenIndex at x. The interpreter stays in NET afterwards.
				while (command == null && item != null) {
					LineAttribute level = item as LineAttribute;
					if (level != null) {
						level.LastLevel = ReduceBuilder;
						ReduceBuilder = level;
						enteredLevel = true;
						if (tokens.Length > tokenIndex) {
							word = tokens[tokenIndex];
							tokenIndex++;
							item = ReduceBuilder.UncheckDrive(word);
							command = item as OptionsSet;
						}
						else
							item = null;
					}
					else {
						// An entry that is neither a command nor a level ends the walk.
						item = null;
						Console.WriteLine("Unexpected error in command structure!");
					}
				}
				if (command != null) {
					try {
						command.CleanProject();
						// Tokens the command did not read are reported, but the command has
						// already run.
						if (tokenIndex < tokens.Length) {
							Console.WriteLine("{0} Unexpected argument{1}.", prompt, tokens.Length - tokenIndex > 1 ? "s" : "");
						}
						return;
					}
					catch (InterpArgumentException ex) {
						Console.WriteLine(ex.Message);
						return;
					}
					catch (ApplicationException ex) {
						Console.WriteLine("{0} Application exception calling command:", prompt);
						Console.WriteLine("{0}", ex);
						return;
					}
					catch (Exception ex) {
						Console.WriteLine("{0} System exception calling command:", prompt);
						Console.WriteLine("{0}", ex);
						return;
					}
				}
				// No message once any level was entered, even when a later word was unknown; the
				// interpreter stays in the last level entered.
				if (!enteredLevel && line != "") {
					Console.WriteLine("{0} Could not find command \"{1}\".", prompt, line);
					propStoreHeader.TraceEvent(TraceEventType.Information, 0, "Could not find command {0}.", line);
				}
			}
			catch (KeyNotFoundException) {
				if (line != "") {
					Console.WriteLine("{0} Failed finding command \"{1}\"!", prompt, line);
					propStoreHeader.TraceEvent(TraceEventType.Information, 0, "Failed finding command {0}!", line);
				}
			}
		}
		public void UncheckTreeNode(string batchFile = null) {
			try {
				if (!string.IsNullOrEmpty(batchFile)) {
					// The path is wrapped in quotes so CloneTextFile in OnBatch reads a path with
					// spaces as one argument.
					ExecuteLine("BATCH \"" + batchFile + "\"");
				}
				while (KeepRunning) {
					WritePrompt();
					string line = Console.ReadLine();
					if (line == null) {
						break;
					}
					ExecuteLine(line);
				}
			}
			catch (Exception ex) {
				propStoreHeader.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
				// An unhandled exception ends the loop and is only logged, unless
				// ProcessUtil.TestDeployment is set.
				if (ProcessUtil.TestDeployment) {
					throw;
				}
			}
		}
		void WritePrompt() {
			Console.Write(prompt);
			var levels = new Stack<LineAttribute>();
			// Pushing from the current level up to the root leaves the root on top. After popping
			// it, enumeration goes outermost first, so root, then NET, then IP prints
			// prompt.NET.IP: as the prompt.
			for (LineAttribute level = ReduceBuilder; level != null; level = level.LastLevel) {
				levels.Push(level);
			}
			levels.Pop(); // gets rid of the root
			foreach (LineAttribute level in levels) {
				Console.Write('.' + level.Name);
			}
			Console.Write(": ");
		}

		bool KeepRunning { get { return running && !ProcessUtil.DisconnectPlugin; } }
		void RunBatchFile(string path) {
			if (!KeepRunning) return;
			Console.WriteLine("Running batch file \"{0}\":", path);
			int lineNumber = 1;
			try {
				using (StreamReader reader = File.OpenText(path)) {
					string line;
					// KeepRunning is checked per line, so EXIT in a batch file stops the rest of
					// it; lines starting with # are skipped but still counted for the error
					// message.
					while (KeepRunning && ((line = reader.ReadLine()) != null)) {
						if (!line.StartsWith("#")) {
							ExecuteLine(line);
						}
						lineNumber++;
					}
				}
			}
			catch (FileNotFoundException ex) {
				Console.WriteLine("Encountered opening file {0}: {1}", path, ex.Message);
			}
			catch (Exception ex) {
				Console.WriteLine("Encountered an error at line {0} of file {1}: {2}", lineNumber, path, ex.Message);
			}
			Console.WriteLine("Batch file run completed.");
		}
		void RunBatchDirectory(string path) {
			if (!KeepRunning) return;
			var directory = new DirectoryInfo(path);
			// Files in a directory run before its subdirectories, which are walked recursively.
			foreach (FileInfo file in directory.GetFiles()) {
				RunBatchFile(file.FullName);
			}
			foreach (DirectoryInfo subDirectory in directory.GetDirectories()) {
				RunBatchDirectory(subDirectory.FullName);
			}
		}
		void OnBatch() {
			propStoreHeader.TraceEvent(TraceEventType.Verbose, 0, "Batch command called.");
			string path = string.Empty;
			try {
				path = CloneTextFile();
			}
			catch (ApplicationException ex) {
				Console.WriteLine("Encountered an error with file path '{0}': {1}", path, ex.Message);
				return;
			}
			// File.GetAttributes throws for a missing path, which ExecuteLine reports as a system
			// exception.
			path = path.Replace("\"", "");
			FileAttributes attributes = File.GetAttributes(path);
			bool isDirectory = (attributes & FileAttributes.Directory) == FileAttributes.Directory;
			if (isDirectory) {
				RunBatchDirectory(path);
			}
			else {
				RunBatchFile(path);
			}
		}
		void OnPriority() {
			var text = CloneTextFile();
			// Parses the text as a ThreadPriority value such as Highest, throwing on unparsable
			// text; the priority applies to the thread running the interpreter.
			var priority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), text);
			Thread.CurrentThread.Priority = priority;
		}

		void OnQuit() {
			running = false;
			propStoreHeader.TraceEvent(TraceEventType.Verbose, 0, "Quit command called.");
		}
	}
}
