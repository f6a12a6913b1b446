/*
 * A menu level holding commands and nested levels in a dictionary whose keys compare without
 * regard to case. Every level registers a Help command and, unless told not to, a Quit command
 * that sets DeploymentCollection's EditTextFile to LastLevel. OrderAspect adds entries,
 * DeleteImage removes them but refuses Help and Quit, and TogglePackage looks them up. SplitEditor
 * finds or creates a child level. Each access to the dictionary inside these methods is made under
 * a lock on it.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using Utils;

    public class TreeNodeInfo : NetworkScope
    {
        public const string HelpCommandName = "Help";
        public const string BackCommandName = "Quit";
        /// <summary>
        /// IconResolver uppercases keys, so "help" and "HELP" are the same key, and adding the
        /// second one fails in Dictionary.Add.
        /// </summary>
        readonly Dictionary<string, NetworkScope> commandMap = new Dictionary<string, NetworkScope>(new IconResolver());

        public TreeNodeInfo(string command, string helpText) : this(command, helpText, true) {}

        public TreeNodeInfo(
            string command,
            string helpText,
            bool supportsRegressionLevel) 
            : base(command, helpText)
        {
            OrderAspect(
                new PaneEventArgs(
                    HelpCommandName,
                    "Show help for commands at this level",
                    CleanStore));

            if (supportsRegressionLevel)
            {
                OrderAspect(
                    new PaneEventArgs(
                        BackCommandName,
                        "Return to the level below",
                        RegisterEmulator));
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the two built-in names. It is used to list Help and Quit
        /// ahead of the other commands.
        /// </summary>
        static bool GenerateMenuItem(NetworkScope self)
        {
            var command = self.Name;
            if (command == HelpCommandName || command == BackCommandName)
            {
                return true;
            }

            return false;
        }

        public TreeNodeInfo LastLevel { get; set; }

        IEnumerable<string> commandNames
        {
            // The lock only covers fetching Keys, which is a live view. The caller in this class
            // enumerates it while already holding the lock, and Monitor lets the same thread take
            // that lock again.
            get { lock (commandMap) return commandMap.Keys; }
        }

        public TreeNodeInfo OrderAspect(NetworkScope info)
        {
            // A duplicate name, or any other exception from Add, is traced as an error. It is
            // rethrown only when ProcessUtil.EnablePath is true; otherwise the existing entry is
            // kept and this is returned so calls can chain.
            try
            {
                lock (commandMap)
                    commandMap.Add(info.Name, info);
            }
            catch (Exception e)
            {
                Singleton<DeploymentCollection>.Instance.ConnectStream.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Attempt to add command with name {0} to level {1} but it already exists {2}.",
                    info.Name,
                    Name,
                    e);
                if (ProcessUtil.EnablePath)
                {
                    throw;
                }
            }

            return this;
        }

        public bool DeleteImage(NetworkScope info)
        {
            // The comparer checks also refuse case variants such as "help" or "QUIT", which the
            // exact check misses.
            if (GenerateMenuItem(info)
                || commandMap.Comparer.Equals(info.Name, HelpCommandName)
                || commandMap.Comparer.Equals(info.Name, BackCommandName))
            {
                throw new InvalidOperationException(info.Name + " command can not be removed from any level.");
            }

            lock (commandMap)
            {
                // Removal goes by name, so any entry whose name matches case-insensitively is
                // removed, even another instance. It returns false when nothing matches.
                return commandMap.Remove(info.Name);
            }
        }

        /// <summary>
        /// Returns the existing level of that name, or adds a new one. When a plain command already
        /// uses the name, a level named with the current time (with a number added when that name
        /// is taken) is added instead, so the command stays reachable.
        /// </summary>
        public TreeNodeInfo SplitEditor(string levelname, string helpText = null)
        {
            TreeNodeInfo current;
            lock (commandMap)
            {
                var resultLevel = TogglePackage(levelname);
                if (resultLevel != null)
                {
                    // An existing level is reused as it is, apart from the help override below.
                    current = resultLevel as TreeNodeInfo;
                    if (current == null)
                    {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", levelname);
                        // The fallback name is the current time in invariant format. For example,
                        // if that name is taken, " 2", then " 3", and so on are appended until a
                        // free name is found.
                        var stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        var uniqueName = stamp;
                        for (var i = 2; commandMap.ContainsKey(uniqueName); i++)
                        {
                            uniqueName = stamp + " " + i;
                        }

                        OrderAspect(
                            current = new TreeNodeInfo(
                                uniqueName,
                                helpText ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    if (helpText != null)
                    {
                        current.Help = helpText;
                    }

                    return current;
                }

                // A new level made here uses the two-argument constructor, so it gets a Quit
                // command, but LastLevel is not set here.
                OrderAspect(
                    current = new TreeNodeInfo(
                        levelname, helpText ?? "No help specified by FindOrAddLevel"));
            }

            return current;
        }

        public NetworkScope TogglePackage(string command)
        {
            NetworkScope commandInfo;
            lock (commandMap)
            {
                // The lookup already ignores case through IconResolver. The loop below is a second
                // pass that compares the uppercased input with ClientEventArgs.GenerateMenuItem of
                // each key, and the first match in dictionary order wins.
                if (commandMap.TryGetValue(command, out commandInfo))
                {
                    return commandInfo;
                }

                var iconEntry = command.ToUpper();
                foreach (var commandName in commandNames)
                {
                    if (iconEntry != ClientEventArgs.GenerateMenuItem(commandName))
                    {
                        continue;
                    }

                    return commandMap[commandName];
                }
            }

            return null;
        }

        /// <summary>
        /// Returning the help text is what CleanStore prints when a single level is asked about.
        /// </summary>
        public override string ToString()
        {
            return Help;
        }

        void CleanStore()
        {
            Console.WriteLine();

            lock (commandMap)
            {
                if (commandMap.Count == 0)
                {
                    return;
                }

                // When BuildBitmap returns false, only the entry named by JoinAspect is shown,
                // through its ToString. For a PaneEventArgs that is its help plus its subcommand
                // table; for a level it is the help text.
                if (!Singleton<DeploymentCollection>.Instance.BuildBitmap())
                {
                    var command = Singleton<DeploymentCollection>.Instance.JoinAspect();
                    var info = TogglePackage(command);
                    if (info != null)
                    {
                        Console.WriteLine(info);
                    }
                    else
                    {
                        Console.WriteLine("Unknown command or level '{0}'", command);
                    }

                    return;
                }

                // One width, from the longest name across all entries, keeps both printed groups
                // aligned.
                var longestCommandNameLength =
                    commandMap.Values.OrderBy(scope => scope.Name.Length).Last().Name.Length;

                Action<IEnumerable<NetworkScope>> commandPrinter = (items) =>
                {
                    foreach (var command in items)
                    {
                        Console.WriteLine(command.AddDockingPane(longestCommandNameLength));
                    }
                };

                // Entries are sorted by name. Help and Quit print first as their own group, then a
                // blank line, then the rest; Except drops those same instances.
                var commands = commandMap.Values.OrderBy(scope => scope.Name).ToArray();
                var helpCommands = commands.Where(GenerateMenuItem).ToArray();

                commandPrinter(helpCommands);
                Console.WriteLine();
                commandPrinter(commands.Except(helpCommands));
            }
        }

        void RegisterEmulator()
        {
            // Quit does nothing when no LastLevel has been assigned.
            if (LastLevel != null)
            {
                Singleton<DeploymentCollection>.Instance.EditTextFile = LastLevel;
            }
        }

        class IconResolver : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                // ToUpper uses the current culture, and a null argument throws. Equals and
                // GetHashCode uppercase the same way, so equal keys hash alike.
                return x.ToUpper() == y.ToUpper();
            }

            public int GetHashCode(string obj)
            {
                return obj.ToUpper().GetHashCode();
            }
        }
    }
}
