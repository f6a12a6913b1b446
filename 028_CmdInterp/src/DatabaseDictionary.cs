/*
 * Defines commands and the levels that group them. TemplateQueue carries a name and help text and
 * formats an aligned help line. DatabaseDictionary is a level that keeps its commands, nested
 * levels included, in a case-insensitive dictionary, taking a lock on that dictionary for each
 * access. Each level adds a Help command and, unless told not to, a Quit command; both are
 * AspectResolvers that call back into ShowHelp and Quit. ReduceGroup finds or creates a nested
 * level, and CloneForm resolves a name to a command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public abstract class TemplateQueue
	{
		protected TemplateQueue(string handlerCount, string generatorCollection)
		{
			Name = handlerCount;
			Help = generatorCollection;
		}

		public string Name { get; private set; }
		public string Help { get; set; }

		/// <summary>
		/// handlerCount must be at least Name's length; width 6 and name "Quit" give two spaces, a
		/// tab and the help.
		/// </summary>
		public virtual string BuildAddin(int handlerCount)
		{
			string m_value_value_supreme = new string(' ', handlerCount - Name.Length);
			return String.Format(" {0}{1}\t{2}", Name, m_value_value_supreme, Help);
		}
	}

	public class DatabaseDictionary : TemplateQueue
	{
		/// <summary>
		/// Reserved names added to every level. Lookups and CopyStore ignore case.
		/// </summary>
		public const string colorToken = "Help";
		public const string lastId = "Quit";

		class AspectSet : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				// Upper-cases in the current culture; GetHashCode does the same, so keys that are
				// equal under Equals also hash alike.
				return x.ToUpper() == y.ToUpper();
			}
			public int GetHashCode(string obj)
			{
				return obj.ToUpper().GetHashCode();
			}
		}

		private readonly Dictionary<string, TemplateQueue> lastColor = new Dictionary<string, TemplateQueue>(new AspectSet());

		public DatabaseDictionary(string handlerCount, string generatorCollection) : this(handlerCount, generatorCollection, true) { }

		public DatabaseDictionary(string handlerCount, string generatorCollection, bool userDataAvailable)
			: base(handlerCount, generatorCollection)
		{
			ResolvePackage(new AspectResolver(colorToken, "Show help for commands at this level", ShowHelp));
			if (userDataAvailable)
			{
				ResolvePackage(new AspectResolver(lastId, "Return to the level below", Quit));
			}
		}

		private static bool CopyStore(TemplateQueue handlerCount)
		{
			var m_sInfoString_svHeader_supreme = handlerCount.Name;
			var m_comparer_supreme = new AspectSet();
			// True for Help and Quit in any case, such as "help" or "QUIT".
			if (m_comparer_supreme.Equals(m_sInfoString_svHeader_supreme, colorToken) || m_comparer_supreme.Equals(m_sInfoString_svHeader_supreme, lastId)) return true;
			return false;
		}

		public DatabaseDictionary LastLevel { get; set; }

		private IEnumerable<string> HideRegistry
		{
			get
			{
				lock (lastColor)
				{
					return lastColor.Keys;
				}
			}
		}

		public DatabaseDictionary ResolvePackage(TemplateQueue handlerCount)
		{
			try
			{
				lock (lastColor)
				{
					// Add throws when the name is already present in any case, and also for a null
					// name.
					lastColor.Add(handlerCount.Name, handlerCount);
				}
			}
			catch (Exception exception_supreme)
			{
				Singleton<CommandStream>.Instance.ExitStream.TraceEvent(TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it already exists {2}.",
					handlerCount.Name, this.Name, exception_supreme);
				// The failure is always logged. It is rethrown only when ProcessUtil.NavigateGroup
				// is set; otherwise the existing entry stays and the level is still returned for
				// chaining.
				if (ProcessUtil.NavigateGroup) throw;
			}
			return this;
		}

		public bool AllocateXmlFile(TemplateQueue handlerCount)
		{
			if (CopyStore(handlerCount)) throw new InvalidOperationException(handlerCount.Name + " command can not be removed from any level.");
			lock (lastColor)
			{
				// Returns false when no command has that name.
				return lastColor.Remove(handlerCount.Name);
			}
		}

		public DatabaseDictionary ReduceGroup(string handlerCount, string generatorCollection = null)
		{
			var m_copy_supreme = default(DatabaseDictionary);
			lock (lastColor)
			{
				// CloneForm takes the same lock again, which the thread that already holds it may
				// do.
				var m_item_supreme = CloneForm(handlerCount);
				if (m_item_supreme != null)
				{
					m_copy_supreme = m_item_supreme as DatabaseDictionary;
					// Name taken by a plain command: a level named by the current time (with a
					// number added when that name is taken) is added instead, so the caller still
					// gets a level.
					if (m_copy_supreme == null)
					{
						Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", handlerCount);
						var m_stamp_supreme = DateTime.Now.ToString(CultureInfo.InvariantCulture);
						var m_name_supreme = m_stamp_supreme;
						for (int i = 2; lastColor.ContainsKey(m_name_supreme); i++) m_name_supreme = m_stamp_supreme + " " + i;
						ResolvePackage(m_copy_supreme = new DatabaseDictionary(m_name_supreme, generatorCollection ?? "Command with same name as level in FindOrAddLevel"));
					}
					if (generatorCollection != null) m_copy_supreme.Help = generatorCollection;
				}
				else
				{
					// New levels come from the two-argument constructor, so they get a Quit
					// command, which does nothing until their LastLevel is set.
					ResolvePackage(m_copy_supreme = new DatabaseDictionary(handlerCount, generatorCollection ?? "No help specified by FindOrAddLevel"));
				}
			}
			return m_copy_supreme;
		}

		public TemplateQueue CloneForm(string handlerCount)
		{
			var m_result_supreme = default(TemplateQueue);
			lock (lastColor)
			{
				// The comparer already ignores case. The scan below finds only keys whose
				// ToolbarHelper.CopyStore form matches the upper-cased name, and null is returned
				// when neither lookup finds one.
				if (lastColor.TryGetValue(handlerCount, out m_result_supreme)) return m_result_supreme;
				var m_name_supreme = handlerCount.ToUpper();
				foreach (var a_supreme in HideRegistry)
				{
					if (m_name_supreme != ToolbarHelper.CopyStore(a_supreme)) continue;
					m_result_supreme = lastColor[a_supreme];
					break;
				}
			}
			return m_result_supreme;
		}

		public override string ToString()
		{
			return Help;
		}

		void ShowHelp()
		{
			Console.WriteLine();
			lock (lastColor)
			{
				if (lastColor.Count == 0) return;

				// When CleanAssistant returns false, only the command named by DeployStream is
				// printed, through its ToString: help text for a level, or help and option lines
				// for an AspectResolver.
				if (!Singleton<CommandStream>.Instance.CleanAssistant())
				{
					var m_commandUriToken_supreme = Singleton<CommandStream>.Instance.DeployStream();
					var m_command_supreme = CloneForm(m_commandUriToken_supreme);
					if (m_command_supreme != null)
						Console.WriteLine(m_command_supreme);
					else
						Console.WriteLine("Unknown command or level '{0}'", m_commandUriToken_supreme);
					return;
				}

				// The longest name sets the column width for every BuildAddin call.
				var m_maxColWidth_supreme = lastColor.Values.OrderBy(Associated => Associated.Name.Length).Last().Name.Length;

				Action<IEnumerable<TemplateQueue>> m_printAll_supreme = a_supreme => { foreach (var b_supreme in a_supreme) Console.WriteLine(b_supreme.BuildAddin(m_maxColWidth_supreme)); };

				var m_descAll_supreme = lastColor.Values.OrderBy(table => table.Name).ToArray();

				// Reserved commands are printed first, then a blank line, then the rest, each
				// group sorted by name.
				var m_aspectsAll_supreme = m_descAll_supreme.Where(CopyStore).ToArray();
				m_printAll_supreme(m_aspectsAll_supreme);

				Console.WriteLine();
				m_printAll_supreme(m_descAll_supreme.Except(m_aspectsAll_supreme));
			}
		}

		void Quit()
		{
			// With no LastLevel set, Quit leaves the current level in place.
			if (LastLevel != null) Singleton<CommandStream>.Instance.ClearMenuItem = LastLevel;
		}
	}
}
