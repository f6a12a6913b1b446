/*
 * Holds one level of an interactive command tree: named commands and sub-levels stored in a
 * dictionary whose keys ignore case. Every level gets a built-in Help command, plus Quit when it
 * may return to the level below. DisposeDirectory finds or creates a sub-level, and ProcessNetwork
 * resolves a name first by direct lookup, then by comparing with SortForm of each key. Help output
 * and returning to LastLevel both go through the DriveSerializer singleton, which supplies the
 * requested name and receives the new current level.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PRIRORA.CmdInterp
{
	public class SymbolScope : ToolbarStream
	{
		public const string keywordsCount = "Help";
		public const string queryCache = "Quit";

		public SymbolScope(string name, string help) : this(name, help, true)
		{
		}

		class NameComparer : IEqualityComparer<string>
		{
			/// <summary>
			/// Both sides are upper-cased, so "help" and "HELP" match, and the hash is taken the
			/// same way so equal names always share a bucket.
			/// </summary>
			public bool Equals(string x, string y) => (x.ToUpper() == y.ToUpper());
			public int GetHashCode(string obj) => obj.ToUpper().GetHashCode();
		}

		/// <summary>
		/// Every read and write of this dictionary locks on it; the lock is re-entrant, so methods
		/// holding it can call HideMethod or ProcessNetwork.
		/// </summary>
		private readonly Dictionary<string, ToolbarStream> commands = new Dictionary<string, ToolbarStream>(new NameComparer());

		public SymbolScope(string name, string help, bool canReturn) : base(name, help)
		{
			HideMethod(new TeltanexScope(keywordsCount, "Show help for commands at this level", new PartitionInfo(ShowHelp)));

			if (canReturn)
			{
				HideMethod(new TeltanexScope(queryCache, "Return to the level below", new PartitionInfo(ReturnToLastLevel)));
			}
		}

		private static bool IsBuiltIn(ToolbarStream command)
		{
			NameComparer comparer = new NameComparer();
			// The null check comes first because the comparer calls ToUpper on the name.
			if (command.Name != null && (comparer.Equals(command.Name, keywordsCount) || comparer.Equals(command.Name, queryCache)))
			{
				return true;
			}

			return false;
		}

		SymbolScope lastLevel;
		public SymbolScope LastLevel { get{ return lastLevel; } set{lastLevel = value; }}

		IEnumerable<string> CommandNames
		{
			get
			{
				lock (commands)
				{
					return commands.Keys;
				}
			}
		}

		public SymbolScope HideMethod(ToolbarStream command)
		{
			try
			{
				lock(commands)
				{
					// Add throws on a name already present; the exception is traced and rethrown
					// only when ProcessUtil says unhandled exceptions end the process, otherwise
					// the existing command stays and this level is still returned for chaining.
					commands.Add(command.Name, command);
				}
			}
			catch (Exception exception)
			{
				Singleton<DriveSerializer>.Instance.filterHandle.TraceEvent(TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it alread exists {2}.", command.Name, Name, exception);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			return this;
		}

		public bool ExtractBuilder(ToolbarStream command)
		{
			// Help and Quit are checked by name, so any command carrying those names is refused.
			if (IsBuiltIn(command))
			{
				throw new InvalidOperationException(command.Name + " command can not be removed from any level.");
			}

			lock (commands)
			{
				return commands.Remove(command.Name);
			}
		}

		public SymbolScope DisposeDirectory(string name, string help = null)
		{
			SymbolScope level;
			ToolbarStream command;

			lock (commands)
			{
				command = ProcessNetwork(name);

				if (command != null)
				{
					level = command as SymbolScope;

					// A plain command already holds the name, so a level keyed by the current time
					// (with a number added when that name is taken) is added instead and returned.
					if (level == null)
					{
						System.Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", name);
						string stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
						string levelName = stamp;
						// If the timestamp is taken, "stamp 2", "stamp 3" and so on are tried
						// until a free key is found.
						for (int i = 2; commands.ContainsKey(levelName); i++)
						{
							levelName = stamp + " " + i;
						}

						HideMethod(level = new SymbolScope(levelName, help ?? "Command with same name as level in FindOrAddLevel"));
					}

					// An existing level keeps its help unless new text is passed.
					if (help != null)
					{
						level.Help = help;
					}
				}
				else
				{
					HideMethod(level = new SymbolScope(name, help ?? "No help specified by FindOrAddLevel"));
				}
			}
			return level;
		}

		public ToolbarStream ProcessNetwork(string name)
		{
			ToolbarStream command;
			string upperName;

			lock (commands)
			{
				// The direct lookup already ignores case; the loop is only reached when it fails.
				if (!commands.TryGetValue(name, out command))
				{
					upperName = name.ToUpper();
					foreach (string commandName in CommandNames)
					{
						if (upperName == ActivatorSerializerStubLoader.SortForm(commandName))
						{
							command = commands[commandName];
							break;
						}
					}
				}
			}
			return command;
		}

		public override string ToString() => Help;

		void ShowHelp()
		{
			System.Console.WriteLine();

			lock (commands)
			{
				if (commands.Count == 0)
				{
					return;
				}

				if (Singleton<DriveSerializer>.Instance.InsertIconAndTestStream())
				{
					// The early return guarantees at least one command, so Last is safe here; the
					// longest name sets the padding for every line.
					int width = commands.Values.OrderBy(entry => entry.Name.Length).Last().Name.Length;
					Action<IEnumerable<ToolbarStream>> print = list =>
					{
						foreach (ToolbarStream item in list)
						{
							System.Console.WriteLine(item.LoadWindow(width));
						}
					};

					ToolbarStream[] sorted = commands.Values.OrderBy(entry => entry.Name).ToArray();
					// Built-ins print first, then a blank line, then the rest, each group sorted
					// by name.
					ToolbarStream[] builtIn = sorted.Where(IsBuiltIn).ToArray();

					print(builtIn);
					System.Console.WriteLine();
					print(sorted.Except(builtIn));
				}
				else
				{
					// Here help is wanted for one name, and the found entry's ToString is printed
					// instead of the list.
					string name = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
					ToolbarStream command = ProcessNetwork(name);
					if (command != null)
					{
						System.Console.WriteLine(command);
					}
					else
					{
						System.Console.WriteLine("Unknown command or level '{0}'", name);
					}
				}
			}
		}

		void ReturnToLastLevel()
		{
			// With no LastLevel the current level is left unchanged.
			if (LastLevel != null)
			{
				Singleton<DriveSerializer>.Instance.AllocateGroupAndTestStream = LastLevel;
			}
		}
	}
}
