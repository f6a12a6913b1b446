using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents a level of commands, which may contain further levels.
    /// </summary>
    public class ToolbarScope : BuilderEditor
    {
        /// <summary>
        /// Name of the <see cref="XmlFileTree"/> to print help
        /// </summary>
        public const string optionsSet = "Help";

        /// <summary>
        /// Name of the <see cref="XmlFileTree"/> to go up one level
        /// </summary>
        public const string previousFilter = "Quit";

        #region Constructors

        public ToolbarScope(string currentFilter, string wrapperList)
            : this(currentFilter, wrapperList, true)
        {
        }

        /// <summary>
        /// Keys compare without regard to case through OptionsContext, so "help" and "HELP" collide
        /// on Add and both find the same entry.
        /// </summary>
        private readonly Dictionary<string, BuilderEditor> rootSession =
            new Dictionary<string, BuilderEditor>(new OptionsContext());

        public ToolbarScope(string currentFilter, string wrapperList, bool previousMessage)
            : base(currentFilter, wrapperList)
        {
            // Help is registered first in every level, so DisposeVector refuses to remove it and
            // Help always lists at least itself.
            UnregisterNode(new XmlFileTree(optionsSet, "Show help for commands at this level",
                DetachContext));

            // Passing false leaves out Quit, which suits a level that has nowhere below it to
            // return to.
            if (previousMessage)
            {
                UnregisterNode(new XmlFileTree(previousFilter, "Return to the level below",
                    InsertServer));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// True only for the built-in Help and Quit names; the comparison ignores
        /// case, like lookup.
        /// </summary>
        private static bool SearchDeployment(BuilderEditor currentFilter)
        {
            string name = currentFilter.Name.ToUpper();
            if (name == optionsSet.ToUpper() || name == previousFilter.ToUpper())
                return true;
            return false;
        }

        /// <summary>
        /// The <see cref="ToolbarScope"/> to go to when the level is complete (null in root menu)
        /// </summary>
        public ToolbarScope LastLevel { get; set; }

        private IEnumerable<string> CleanContext
        {
            get
            {
                lock (rootSession)
                {
                    // The lock covers only returning the live Keys view, not the later
                    // enumeration; callers here enumerate it while already holding the same lock.
                    return rootSession.Keys;
                }
            }

        }

        #endregion Properties

        #region // Command level //

        /// <summary>
        /// Add a command or level to this level
        /// </summary>
        /// <param name="currentFilter">The command to add</param>
        /// <returns></returns>
        public ToolbarScope UnregisterNode(BuilderEditor currentFilter)
        {
            try
            {
                lock (rootSession)
                {
                    // Add throws on a duplicate name (ignoring case); the error is traced and
                    // rethrown only when ProcessUtil.AddEmulator is set, otherwise the first entry
                    // is kept and this level is still returned.
                    rootSession.Add(currentFilter.Name, currentFilter);
                }
            }
            catch (Exception ex)
            {
                Singleton<StoreProvider>.Instance.DetachSelection.TraceEvent(System.Diagnostics.TraceEventType.Error,
                    0, "Attempt to add command with name {0} to level {1} but it alread exists {2}.", currentFilter.Name, Name, ex);
                if (ProcessUtil.AddEmulator)
                {
                    throw;
                }
            }
            return this;
        }

        /// <summary>
        /// Remove a command from this level if it is present.
        /// </summary>
        /// <param name="currentFilter">Command to be removed</param>
        /// <returns>True if the command was registered here</returns>
        /// <exception cref="System.InvalidOperationException">If the command is one of the predefined internal commands (help and quit)</exception>
        public bool DisposeVector(BuilderEditor currentFilter)
        {
            // Checked before taking the lock, so the built-ins can never be removed whether or not
            // they are registered.
            if (SearchDeployment(currentFilter))
            {
                throw new InvalidOperationException(currentFilter.Name + " command can not be removed from any level.");
            }
            lock (rootSession)
            {
                return rootSession.Remove(currentFilter.Name);
            }
        }

        #endregion // Command level //

        #region // Search //

        /// <summary>
        /// Find a level with matching Name, or create a new one with specified Name and Help
        /// </summary>
        public ToolbarScope DisableDevice(string currentFilter, string wrapperList = null)
        {
            lock (rootSession)
            {
                // Lookup runs under the same lock as the add below, so no other thread can slip in
                // an entry of the same name between the two.
                BuilderEditor existing = AddForm(currentFilter);

                if (existing != null)
                {
                    var level = existing as ToolbarScope;
                    if (level == null)
                    {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", currentFilter);
                        // When the name is already taken by a command, the new level is named
                        // after the current time in invariant culture (with a number added when
                        // that name is taken too), so it can be added beside that command without
                        // a key clash.
                        string stamp = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        string levelName = stamp;
                        for (int i = 2; rootSession.ContainsKey(levelName); i++)
                        {
                            levelName = stamp + " " + i;
                        }

                        level = new ToolbarScope(levelName,
                           wrapperList ?? "Command with same name as level in FindOrAddLevel");
                        UnregisterNode(level);
                    }

                    // A null help text leaves the existing level's help as it was.
                    if (wrapperList != null)
                    {
                        level.Help = wrapperList;
                    }

                    return level;
                }

                var newLevel = new ToolbarScope(currentFilter, wrapperList ?? "No help specified by FindOrAddLevel");
                UnregisterNode(newLevel);

                return newLevel;
            }
        }

        /// <summary>
        /// Find a <see cref="BuilderEditor"/> with a case-insensitive match on the Name, or null
        /// </summary>
        public BuilderEditor AddForm(string currentFilter)
        {
            BuilderEditor command;

            lock (rootSession)
            {
                // Because the dictionary already ignores case, this scan only runs on a miss and
                // compares each key's SearchDeployment result against the upper-cased name.
                if (!rootSession.TryGetValue(currentFilter, out command))
                {
                    string upperName = currentFilter.ToUpper();
                    foreach (string key in CleanContext)
                    {
                        if (upperName == Utils.TemplateCollection.SearchDeployment(key))
                        {
                            command = rootSession[key];
                            return command;
                        }
                    }
                    // Null when no key matches, since TryGetValue set command to its default.
                    return command;
                }
                return command;
            }

        }

        #endregion // Search //

        public override string ToString()
        {
            return Help;
        }

        private void DetachContext()
        {
            Console.WriteLine();

            lock (rootSession)
            {
                // Never reached for a level built by the constructors here, since Help is always
                // registered.
                if (rootSession.Count == 0)
                {
                    return;
                }
                // When SplitGroup returns false, the name from Process is looked up and just that
                // entry's ToString is printed, instead of the full listing.
                if (!Singleton<StoreProvider>.Instance.SplitGroup())
                {
                    string commandName = Singleton<StoreProvider>.Instance.Process();
                    BuilderEditor command = AddForm(commandName);
                    if (command != null)
                    {
                        Console.WriteLine(command);
                    }
                    else
                    {
                        Console.WriteLine("Unknown command or level '{0}'", commandName);
                    }

                    return;
                }
                Action<IEnumerable<BuilderEditor>> printAll = commands =>
                    {
                        foreach (var item in commands)
                        {
                            // Width is the longest Name in the whole level, so the built-in and
                            // other groups share one column alignment.
                            Console.WriteLine(item.TestNetwork(rootSession.Values.OrderBy(c => c.Name.Length).Last().Name.Length));
                        }
                    };
                var sorted = rootSession.Values.OrderBy(c => c.Name).ToArray();
                // Help and Quit print first as their own group, followed by a blank line and the
                // rest, each group sorted by Name.
                var builtIn = sorted.Where(SearchDeployment).ToArray();
                printAll(builtIn);
                Console.WriteLine();
                var others = sorted.Except(builtIn);
                printAll(others);
            }
        }

        private void InsertServer()
        {
            // In the root level LastLevel is null, so Quit leaves CleanPane unchanged.
            if (LastLevel != null)
            {
                Singleton<StoreProvider>.Instance.CleanPane = LastLevel;
            }
        }

        #region Nested type: OptionsContext

        private class OptionsContext : IEqualityComparer<string>
        {
            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                // Upper-casing both sides; GetHashCode below has to stay consistent with this, or
                // equal keys would land in different buckets.
                return x.ToUpper() == y.ToUpper();
            }

            public int GetHashCode(string obj)
            {
                return obj.ToUpper().GetHashCode();
            }

            #endregion IEqualityComparer<string> Members
        }

        #endregion Nested type: OptionsContext
    }
}
