/*
 * Holds one level of the command tree: a case-insensitive map from name to command or sub-level,
 * with a parent link set when the interpreter enters it. Every level gets a Help command. Unless
 * built with canQuit false, it also gets a Quit command that moves the interpreter back to the
 * parent. Lookups, additions and help output lock the map. Name lookup falls back to comparing the
 * upper-cased name with SolutionEventArgs.UncheckActivity of each key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
	public class LineAttribute : FormInvoker {
		public const string valuesHeader = "Help";
		public const string timerList = "Quit";
		public LineAttribute(string name, string help)
			: this(name, help, true) { }
		/// <summary>
		/// Keys compare by their upper-case form, so help and HELP are the same entry.
		/// </summary>
		private readonly Dictionary<string, FormInvoker> commands = new Dictionary<string, FormInvoker>(new NameComparer());
		public LineAttribute(string name, string help, bool canQuit)
			: base(name, help) {
			ConnectFunction(new OptionsSet(valuesHeader, "Show help for commands at this level", ShowHelp));
			if (canQuit) {
				ConnectFunction(new OptionsSet(timerList, "Return to the level below", ReturnToLastLevel));
			}
		}

		public LineAttribute LastLevel { get; set; }

		IEnumerable<string> CommandNames { get { lock (commands) { return commands.Keys; } } }
		class NameComparer : IEqualityComparer<string> {
			public bool Equals(string x, string y) {
				return x.ToUpper() == y.ToUpper();
			}

			public int GetHashCode(string obj) {
				return obj.ToUpper().GetHashCode();
			}
		}
		/// <summary>
		/// A duplicate name is logged and skipped, and the exception is rethrown only under
		/// ProcessUtil.TestDeployment; returning this lets additions be chained.
		/// </summary>
		public LineAttribute ConnectFunction(FormInvoker command) {
			try {
				lock (commands) {
					commands.Add(command.Name, command);
				}
			}
			catch (Exception ex) {
				DeploymentFactory.Instance.propStoreHeader.TraceEvent(TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it alread exists {2}.", command.Name, Name, ex);
				if (ProcessUtil.TestDeployment) {
					throw;
				}
			}
			return this;
		}
		/// <summary>
		/// Returns the existing sub-level of that name, updating its help when one is given, or
		/// adds a new one; the whole check-and-add runs under one lock.
		/// </summary>
		public LineAttribute FindMemory(string name, string help = null) {
			lock (commands) {
				LineAttribute level;
				FormInvoker existing = UncheckDrive(name);
				if (existing != null) {
					level = existing as LineAttribute;
					if (level == null) {
						Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", name);
						// On a name clash with a command, a new level named by the current time (with a
						// number added when that name is taken) is added instead, so callers still get a level.
						string stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
						string levelName = stamp;
						for (int i = 2; commands.ContainsKey(levelName); i++) {
							levelName = stamp + " " + i;
						}
						ConnectFunction(level = new LineAttribute(levelName, help ?? "Command with same name as level in FindOrAddLevel"));
					}
					if (help != null) {
						level.Help = help;
					}
				}
				else {
					ConnectFunction(level = new LineAttribute(name, help ?? "No help specified by FindOrAddLevel"));
				}
				return level;
			}
		}
		public FormInvoker UncheckDrive(string name) {
			FormInvoker result;
			lock (commands) {
				// An exact case-insensitive miss leaves result null unless the fallback matches,
				// so callers get null for unknown names.
				if (!commands.TryGetValue(name, out result)) {
					string upperName = name.ToUpper();
					foreach (string key in CommandNames) {
						if (upperName == SolutionEventArgs.UncheckActivity(key)) {
							result = commands[key];
							break;
						}
					}
				}
			}
			return result;
		}

		public override string ToString() {
			return Help;
		}

		void ShowHelp() {
			Console.WriteLine();
			lock (commands) {
				if (commands.Count == 0) {
					return;
				}
				// With an argument left on the line, it shows that one item's ToString. Otherwise
				// it lists every entry, Help and Quit first, then the rest by name.
				if (!DeploymentFactory.Instance.ViewXmlFile()) {
					var name = DeploymentFactory.Instance.CloneTextFile();
					var item = UncheckDrive(name);
					if (item != null) {
						Console.WriteLine(item);
					}
					else {
						Console.WriteLine("Unknown command or level '{0}'", name);
					}
				}
				else {
					var printer = new HelpPrinter();
					// Width is the longest name, so the help texts line up in one column.
					printer.width = commands.Values.OrderBy(c => c.Name.Length).Last().Name.Length;
					Action<IEnumerable<FormInvoker>> print = printer.Print;
					FormInvoker[] sorted = (from c in commands.Values orderby c.Name select c).ToArray();
					FormInvoker[] builtIn = (from c in sorted where c.Name == valuesHeader || c.Name == timerList select c).ToArray();
					print(builtIn);
					Console.WriteLine();
					print(sorted.Except(builtIn));
				}
			}
		}
		void ReturnToLastLevel() {
			// LastLevel stays null until the level has been entered once, and then the call leaves
			// the current level unchanged.
			if (LastLevel != null) {
				DeploymentFactory.Instance.ReduceBuilder = LastLevel;
			}
		}
		sealed class HelpPrinter {
			public int width;
			public void Print(IEnumerable<FormInvoker> items) {
				foreach (FormInvoker item in items) {
					Console.WriteLine(item.JoinNode(width));
				}
			}
		}
	}
}
