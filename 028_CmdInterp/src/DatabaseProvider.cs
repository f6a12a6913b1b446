using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.UtilsLib;
using Console = System.Console;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// <see cref="DatabaseProvider"/> is a class that encapsulates Commands and levels.
    /// </summary>
    /// <seealso cref="IconInfo" />
    public class DatabaseProvider : IconInfo
    {
        // ReSharper disable once InconsistentNaming
        public const string childFilter = "Help";

        // ReSharper disable once InconsistentNaming
        public const string nextCategory = "Quit";

        /// <summary>
        /// Keys compare case-insensitively through the comparer, so "help" and "HELP" collide as
        /// one entry.
        /// </summary>
        private readonly Dictionary<string, IconInfo> commands = new Dictionary<string, IconInfo>(new IgnoreCaseComparer());

        private DatabaseProvider lastLevel;

        /// <param name="name"></param>
        /// <param name="help"></param>
        public DatabaseProvider(string name, string help) : this(name, help, true )
        {
        }

        #region Stuff

        /// <param name="name"></param>
        /// <param name="help"></param>
        /// <param name="addQuit"></param>
        public DatabaseProvider(string name, string help, bool addQuit) :
            base(name, help)
        {
            // Help is always registered first and Quit only on request; both are built-ins that
            // CheckWindow refuses to remove.
            ChangeAssembly(new ProjectHelper(childFilter, "Show help for commands at this level", PrintHelp));
            if (addQuit)
            {
                ChangeAssembly(new ProjectHelper(nextCategory, "Return to the level below", Quit));
            }
        }

        private static bool IsBuiltIn(IconInfo command)
        {
            switch (command.Name)
            {
                case childFilter:
                case nextCategory:
                    return true;
            }

            return false;
        }

        #endregion

        public DatabaseProvider LastLevel
        {
            get { return lastLevel; }
            set { lastLevel = value; }
        }

        private IEnumerable<string> CommandNames
        {
            get
            {
                lock (commands)
                {
                    // The lock covers only fetching the key collection; enumeration happens later,
                    // so callers must hold the lock on commands themselves while iterating.
                    return commands.Keys;
                }
            }
        }

        /// <summary>
        ///     Adds command to this level. A command whose name is already registered is not replaced.
        /// </summary>
        /// <param name="command">
        /// </param>
        public DatabaseProvider ChangeAssembly(IconInfo command)
        {
            try
            {
                lock (commands)
                {
                    // Dictionary.Add throws on a duplicate name, which keeps the first
                    // registration; the exception is logged and rethrown only when
                    // ProcessUtil.ReplaceConnection is set.
                    commands.Add(command.Name, command);
                }
            }
            catch (Exception ex)
            {
                ResourceList.Instance.ResolveDirectory.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"Attempt to add command with name {0} to level {1} but it alread exists {2}.",
                    command.Name, Name, ex);

                if (ProcessUtil.ReplaceConnection)
                    throw;
            }

            // Returns this level so registrations can be chained.
            return this;
        }

        /// <summary>
        /// Remove given named command or level from this level
        /// </summary>
        /// <param name="command"></param>
        /// <exception cref="System.InvalidOperationException">
        /// Can not remove "Help" or "Quit" from any level
        /// </exception>
        public bool CheckWindow(IconInfo command)
        {
            // Built-ins are matched through the table's comparer too, so case does not matter.
            if (IsBuiltIn(command) || commands.Comparer.Equals(command.Name, childFilter) ||
                commands.Comparer.Equals(command.Name, nextCategory))
            {
                throw new InvalidOperationException(command.Name + " command can not be removed from any level.");
            }
            bool removed;
            lock (commands)
            {
                removed = commands.Remove(command.Name);
            }
            return removed;
        }


        /// <summary>
        ///     Finds a level with the given name or creates a new one. The level is registered in this table
        ///     level.
        /// </summary>
        /// <param name="name">The name of the level.</param>
        /// <param name="help">The help string for the level.</param>
        /// <returns>
        ///     An instance of the <see cref="DatabaseProvider" /> class.
        /// </returns>
        /// <remarks>If the level already exists the help string is updated.</remarks>
        public DatabaseProvider DeployBuilder(string name, string help = null)
        {
            // The whole find-or-add runs under one lock so two callers cannot both create the same
            // level; re-entering the lock in ChangeAssembly is allowed because Monitor locks are
            // reentrant.
            lock (commands)
            {
                var existing = BuildCondition(name);

                DatabaseProvider dbProvider;

                if (existing != null)
                {
                    dbProvider = existing as DatabaseProvider;
                    if (dbProvider == null)
                    {
                        // A plain command already holds this name, so a new level is added under a
                        // timestamp name instead of replacing the command.
                        Console.WriteLine(@"FindOrAddLevel: Command with same name as level {0}", name);

                        var stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        var levelName = stamp;
                        for (var i = 1; BuildCondition(levelName) != null; i++)
                        {
                            levelName = stamp + " " + i.ToString(CultureInfo.InvariantCulture);
                        }

                        ChangeAssembly(dbProvider = new DatabaseProvider(
                            levelName,
                            help ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    // A null help leaves an existing level's help unchanged.
                    if (help != null)
                    {
                        dbProvider.Help = help;
                    }
                }
                else
                {
                    ChangeAssembly(dbProvider = new DatabaseProvider(name,
                        help ?? "No help specified by FindOrAddLevel"));
                }

                return dbProvider;
            }
        }

        /// <summary>
        ///     Finds the named command
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///     An instance of <see cref="IconInfo" /> or a null.
        /// </returns>
        public IconInfo BuildCondition(string name)
        {
            IconInfo command;

            lock (commands)
            {
                // The case-insensitive comparer usually finds the key directly; the scan below is
                // a second pass against the keys' converted form.
                if (!commands.TryGetValue(name, out command))
                {
                    // couldn't find it
                    // compare case insensitive
                    var upperName = name.ToUpper();

                    foreach (var key in CommandNames.Where(key => upperName == Utils.ControlContext.ToggleDevice(key)))
                    {
                        // found it.  return it.
                        command = commands[key];
                        break;
                    }
                }
            }

            return command;
        }


        /// <seealso cref="System.Object.ToString()" />
        public override string ToString()
        {
            // Help listings of the parent level show a nested level by its help text rather than
            // its name.
            return Help;
        }

        #region Commands

        private void PrintHelp()
        {
            Console.WriteLine();

            lock (commands)
            {
                if (commands.Count == 0)
                {
                    // no commands or levels here.
                    return;
                }


                // With an argument, only that command's help is printed; without one, the full
                // listing.
                if (!ResourceList.Instance.FormatCondition())
                {
                    // user has specified a command.
                    var name = ResourceList.Instance.ReplaceAddin();

                    var command = BuildCondition(name);
                    if (command != null)
                    {
                        Console.WriteLine(command);
                    }
                    else
                    {
                        Console.WriteLine(@"Unknown command or level '{0}'", name);
                    }
                }
                else
                {
                    // first column is width of largest command.
                    var layout = new
                    {
                        NameWidth = commands.Values.OrderBy(GetNameLength).Last().Name.Length
                    };

                    var print = new Action<IEnumerable<IconInfo>>((list) =>
                    {
                        foreach (var command in list)
                        {
                            Console.WriteLine(command.AllocateCommand(layout.NameWidth));
                        }
                    });

                    var sorted = commands.Values.OrderBy(GetName).ToArray();

                    // Help and Quit are printed first as their own group, separated by a blank
                    // line from the other commands, which are in name order.
                    var builtIn = sorted.Where(IsBuiltIn).ToArray();

                    print(builtIn);

                    Console.WriteLine();

                    print(sorted.Except(builtIn));
                }
            }
        }

        private class IgnoreCaseComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                // Both hash and equality use the upper-cased form so they stay consistent; null
                // keys throw.
                return x.ToUpper() == y.ToUpper();
            }

            public int GetHashCode(string obj)
            {
                return obj.ToUpper().GetHashCode();
            }
        }

        #endregion

        private void Quit()
        {
            // On the outermost level LastLevel is null and Quit does nothing.
            if (LastLevel != null)
            {
                ResourceList.Instance.FreePage = LastLevel;
            }
        }

        private static int GetNameLength(IconInfo command)
        {
            return command.Name.Length;
        }

        private static string GetName(IconInfo command)
        {
            return command.Name;
        }
    }
}
