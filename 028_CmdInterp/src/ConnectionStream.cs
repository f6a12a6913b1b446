namespace PRIRORA.CmdInterp
{
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// A <see cref="StubList"/> which represents a menu level holding commands and further levels
    /// </summary>
    public class ConnectionStream : StubList
    {
        /// <summary>Name of help built-in command</summary>
        public const string pathEnabled = "Help";

        /// <summary>Name of quit command</summary>
        public const string node = "Quit";

        /// <summary> Case-insensitive comparer. Commands and levels are case-insensitive </summary>
        private class CaseInsensitiveComparer : IEqualityComparer<string>
        {
            /// <summary>Return true if the instances are equal</summary>
            public bool Equals(string x, string y) { return x.ToUpper() == y.ToUpper(); }

            /// <summary>Get the hash code insensitive to case</summary>
            public int GetHashCode(string obj) { return obj.ToUpper().GetHashCode(); }
        }

        /// <summary> Help level constructor </summary>
        public ConnectionStream(string nameInstance, string handlerHandle)
            : this(nameInstance, handlerHandle, true) { }

        private ConnectionStream lastLevel;

        /// <summary>
        /// Keys match regardless of case, so "help" and "HELP" refer to the same entry and cannot
        /// both be added.
        /// </summary>
        private readonly Dictionary<string, StubList> entries = new Dictionary<string, StubList>(new ConnectionStream.CaseInsensitiveComparer());

        /// <summary>
        /// Add built-in commands
        /// </summary>
        public ConnectionStream(string nameInstance, string handlerHandle, bool childOutput)
            : base(nameInstance, handlerHandle)
        {
            // Help is always registered; Quit is added only when childOutput is true, which is how
            // a top level can omit it.
            BatchBuildNetwork(new DeploymentSerializer(pathEnabled, "Show help for commands at this level", new BitmapScope(ShowHelp)));

            if (childOutput)
            {
                BatchBuildNetwork(new DeploymentSerializer(node, "Return to the level below", new BitmapScope(Quit)));
            }
        }

        /// <summary>
        /// Return true if the entry is a built-in command
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private static bool IsBuiltIn(StubList entry)
        {
            string name = entry.Name;
            // Case-insensitive comparison against the built-in names, matching the dictionary
            // comparer used for entries.
            if (name.ToUpper() == pathEnabled.ToUpper() || name.ToUpper() == ConnectionStream.node.ToUpper())
            {
                return true;
            }

            return false;
        }

        /// <summary>A link to the level below </summary>
        public ConnectionStream LastLevel
        {
            get { return lastLevel; }
            set { lastLevel = value; }
        }

        /// <summary> All command names </summary>
        private IEnumerable<string> EntryNames
        {
            get
            {
                lock (entries)
                {
                    // Returns the live key collection; the lock covers only fetching it, so
                    // enumeration needs the caller to hold the lock on entries.
                    return entries.Keys;
                }
            }
        }

        /// <summary> Add command or level </summary>
        public ConnectionStream BatchBuildNetwork(StubList nameInstance)
        {
            try
            {
                lock (entries)
                {
                    // Add throws on a duplicate name; the exception is logged and rethrown only
                    // when ProcessUtil.ViewQueue is true, otherwise the first entry is kept.
                    entries.Add(nameInstance.Name, nameInstance);
                }
            }
            catch (Exception ex)
            {
                // Programmer error. Since these are added at compile time this should not happen.
                Singleton<PageLoader>.Instance.CopyDomain.TraceEvent(TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it already exists {2}.", nameInstance.Name, Name, ex);
                if (ProcessUtil.ViewQueue)
                {
                    throw;
                }
            }

            return this;
        }

        /// <summary> Remove a command or level; built-in commands can not be removed </summary>
        public bool NavigateForm(StubList nameInstance)
        {
            // Built-ins are rejected before locking, so Help and Quit stay at every level.
            if (IsBuiltIn(nameInstance))
            {
                throw new InvalidOperationException(nameInstance.Name + " command can not be removed from any level.");
            }

            lock (entries)
            {
                return entries.Remove(nameInstance.Name);
            }
        }

        /// <summary> 
        /// Find or add a new level, must not clash with any existing command name 
        /// </summary>
        public ConnectionStream PublishActivator(string nameInstance, string handlerHandle = null)
        {
            ConnectionStream level;
            lock (entries)
            {
                // Lookup and insert run under one lock, so two callers cannot both add the same
                // level.
                StubList existing = BuildAspect(nameInstance);
                if (existing != null)
                {
                    level = existing as ConnectionStream;
                    if (level == null)
                    {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", nameInstance);
                        // On a clash with a command, the new level is stored under the current
                        // time string (with a number added when that name is taken) instead of the
                        // requested name.
                        string stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        string levelName = stamp;
                        for (int i = 2; entries.ContainsKey(levelName); i++)
                        {
                            levelName = stamp + " " + i;
                        }

                        BatchBuildNetwork(level = new ConnectionStream(levelName, handlerHandle ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    if (handlerHandle != null)
                    {
                        // Passing help text replaces the help of the existing level found.
                        level.Help = handlerHandle;
                    }
                }
                else
                {
                    BatchBuildNetwork(level = new ConnectionStream(nameInstance, handlerHandle ?? "No help specified by FindOrAddLevel"));
                }
            }

            return level;
        }

        /// <summary>Find level or command object by insensitive string </summary>
        public StubList BuildAspect(string nameInstance)
        {
            StubList entry;
            lock (entries)
            {
                if (entries.TryGetValue(nameInstance, out entry))
                {
                    return entry;
                }

                // Fallback after the case-insensitive lookup: keys are compared after
                // transformation by AspectHelper.ViewFunction.
                string upperName = nameInstance.ToUpper();
                // Safe to enumerate here because this method already holds the lock on entries.
                foreach (string key in EntryNames)
                {
                    if (upperName == Utils.AspectHelper.ViewFunction(key))
                    {
                        return entries[key];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Help text
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Help;
        }

        /// <summary>
        /// Print help, list commands and levels under this one
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine();
            lock (entries)
            {
                if (entries.Count == 0)
                {
                    return;
                }

                bool noArgument = Singleton<PageLoader>.Instance.RemoveDirectory();
                if (!noArgument)
                {
                    string name = Singleton<PageLoader>.Instance.DisposeActivity();
                    // Nested lock on entries is re-entrant on the same thread, so BuildAspect does
                    // not deadlock.
                    StubList entry = BuildAspect(name);
                    if (entry != null)
                    {
                        Console.WriteLine(entry);
                    }
                    else
                    {
                        Console.WriteLine("Unknown command or level '{0}'", name);
                    }
                }
                else
                {
                    // Count was checked above, so Last() does not throw on an empty sequence.
                    int width = entries.Values.OrderBy(item => item.Name.Length).Last().Name.Length;
                    Action<IEnumerable<StubList>> print = items => { foreach (StubList item in items) Console.WriteLine(item.SortForm(width)); };
                    StubList[] sorted = entries.Values.OrderBy(item => item.Name).ToArray();
                    // Built-ins print first, then a blank line, then the other entries sorted by
                    // name.
                    StubList[] builtIns = sorted.Where(IsBuiltIn).ToArray();
                    print(builtIns);
                    Console.WriteLine();
                    print(sorted.Except(builtIns));
                }
            }
        }

        /// <summary>
        /// Quit to the previous level
        /// </summary>
        private void Quit()
        {
            if (LastLevel != null)
            {
                // At a level with no LastLevel, Quit does nothing and the current level stays.
                Singleton<PageLoader>.Instance.DetachCommand = LastLevel;
            }
        }
    }
}
