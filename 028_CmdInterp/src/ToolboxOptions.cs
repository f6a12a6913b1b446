/*
 * A menu level of a command interpreter that holds named commands and nested levels, keyed without
 * regard to case. Every level gets a Help command and, by default, a Quit command that assigns
 * LastLevel to ResourceEditor's ResolveIcon. Adding, removing and looking up commands all lock the
 * dictionary, and lookup falls back to comparing each key through EditorProvider.RebuildForm.
 * ListReference finds or creates a sub-level by name. ShowHelp, depending on
 * ResourceEditor.ShowAction, lists all commands with the built-ins first or prints the entry named
 * by ProcessCondition.
 */
namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using Utils;

    public class ToolboxOptions : AssemblyDesigner
    {
        public const string lineDisposed = "Help";

        public const string keywordsDisposed = "Quit";

        /// <summary>
        /// Assigned from outside; while it is null, Quit leaves the current level unchanged.
        /// </summary>
        private ToolboxOptions lastLevel;

        public ToolboxOptions(string name, string help)
            : this(name, help, true)
        {
        }

        /// <summary>
        /// Keys compare by upper-cased text, so names differing only in case count as the same
        /// command.
        /// </summary>
        private readonly Dictionary<string, AssemblyDesigner> commands = new Dictionary<string, AssemblyDesigner>(new NameComparer());

        public ToolboxOptions(string name, string help, bool addQuit)
            : base(name, help)
        {
            // Help is added on every level and Quit only when addQuit is true; both then cannot be
            // removed.
            ProcessMenuItem(new BitmapToken(lineDisposed, "Show help for commands at this level", ShowHelp));
            if (addQuit)
            {
                ProcessMenuItem(new BitmapToken(keywordsDisposed, "Return to the level below", ReturnToLastLevel));
            }
        }

        public ToolboxOptions LastLevel
        {
            get => lastLevel;

            set => lastLevel = value;
        }

        /// <summary>
        /// Returns this so additions can chain. A duplicate name makes Dictionary.Add throw; the
        /// error is traced and rethrown only when ProcessUtil.EditView is true, otherwise the
        /// existing command stays and the new one is dropped.
        /// </summary>
        public ToolboxOptions ProcessMenuItem(AssemblyDesigner command)
        {
            try
            {
                lock (commands)
                {
                    commands.Add(command.Name, command);
                }
            }
            catch (System.Exception ex)
            {
                Singleton<ResourceEditor>.Instance.IncreaseNetwork.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "Attempt to add command with name {0} to level {1} but it alread exists {2}.",
                    command.Name,
                    Name,
                    ex);
                if (ProcessUtil.EditView)
                {
                    throw;
                }
            }

            return this;
        }

        public bool ProcessOptions(AssemblyDesigner command)
        {
            // Removal goes by name, so it removes whichever entry has that name, not necessarily
            // this object, and returns false when none does.
            if (IsBuiltIn(command))
            {
                throw new System.InvalidOperationException(command.Name + " command can not be removed from any level.");
            }

            lock (commands)
            {
                return commands.Remove(command.Name);
            }
        }

        /// <summary>
        /// A free name gets a new level. A name held by a level returns that level, replacing its
        /// help when help is given. A name held by a plain command adds and returns a new level
        /// under a timestamp name instead.
        /// </summary>
        public ToolboxOptions ListReference(string name, string help = null)
        {
            ToolboxOptions ret;
            lock (commands)
            {
                AssemblyDesigner collection = EnableIcon(name);
                if (collection != null)
                {
                    ret = collection as ToolboxOptions;
                    if (ret == null)
                    {
                        System.Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", name);
                        string stamp = System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        string levelName = stamp;
                        // If the timestamp key is taken, the suffixes " 2", " 3" and so on are
                        // tried until one is free.
                        for (int i = 2; commands.ContainsKey(levelName); i++)
                        {
                            levelName = stamp + " " + i;
                        }

                        // ProcessMenuItem locks commands again on the same thread, which Monitor
                        // locks allow because they are re-entrant.
                        ProcessMenuItem(ret = new ToolboxOptions(levelName, help ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    if (help != null)
                    {
                        ret.Help = help;
                    }
                }
                else
                {
                    ProcessMenuItem(ret = new ToolboxOptions(name, help ?? "No help specified by FindOrAddLevel"));
                }
            }

            return ret;
        }

        public AssemblyDesigner EnableIcon(string name)
        {
            AssemblyDesigner collection;
            lock (commands)
            {
                // An exact key match is tried first. Otherwise the upper-cased name is compared
                // with RebuildForm of each key, taking the first match, and null comes back when
                // nothing matches.
                if (!commands.TryGetValue(name, out collection))
                {
                    string tmpStr = name.ToUpper();
                    foreach (string str in CommandNames)
                    {
                        if (tmpStr == EditorProvider.RebuildForm(str))
                        {
                            collection = commands[str];
                            break;
                        }
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// A level prints as its help text, so ShowHelp's single-entry branch shows only the help
        /// for a level but the full parameter list for a BitmapToken.
        /// </summary>
        public override string ToString() => Help;

        private void ShowHelp()
        {
            System.Console.WriteLine();
            lock (commands)
            {
                if (commands.Count == 0)
                {
                    return;
                }

                if (!Singleton<ResourceEditor>.Instance.ShowAction())
                {
                    string strFuncName = Singleton<ResourceEditor>.Instance.ProcessCondition();
                    var cmdColl = EnableIcon(strFuncName);
                    if (cmdColl != null)
                    {
                        System.Console.WriteLine(cmdColl);
                    }
                    else
                    {
                        System.Console.WriteLine("Unknown command or level '{0}'", strFuncName);
                    }
                }
                else
                {
                    // The width is the longest command name, so OrderSymbol never gets a width
                    // shorter than any name it pads.
                    int width = commands.Values.OrderBy(command => command.Name.Length).Last().Name.Length;
                    System.Action<IEnumerable<AssemblyDesigner>> printFunc = list =>
                    {
                        foreach (var command in list)
                        {
                            System.Console.WriteLine(command.OrderSymbol(width));
                        }
                    };
                    var orderedValues = commands.Values.OrderBy(command => command.Name).ToArray();
                    // Help and Quit print first, then a blank line, then every other command in
                    // name order.
                    var shortList = orderedValues.Where(IsBuiltIn).ToArray();
                    printFunc(shortList);
                    System.Console.WriteLine();
                    printFunc(orderedValues.Except(shortList));
                }
            }
        }

        /// <summary>
        /// Uses the dictionary's comparison, so "QUIT" or "help" in any case counts as built-in.
        /// </summary>
        private static bool IsBuiltIn(AssemblyDesigner command)
        {
            var comparer = new NameComparer();
            return comparer.Equals(command.Name, lineDisposed) || comparer.Equals(command.Name, keywordsDisposed);
        }

        /// <summary>
        /// Returns the live key collection, which the only caller, EnableIcon, enumerates while it
        /// already holds the lock.
        /// </summary>
        private IEnumerable<string> CommandNames
        {
            get
            {
                lock (commands)
                {
                    return commands.Keys;
                }
            }
        }

        private void ReturnToLastLevel()
        {
            if (LastLevel != null)
            {
                Singleton<ResourceEditor>.Instance.ResolveIcon = LastLevel;
            }
        }

        private class NameComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// Both sides are upper-cased, so Equals and GetHashCode agree for every case variant
            /// of a name.
            /// </summary>
            public bool Equals(string x, string y) => x.ToUpper() == y.ToUpper();

            public int GetHashCode(string obj) => obj.ToUpper().GetHashCode();
        }
    }
}
