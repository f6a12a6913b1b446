using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using System.Globalization;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A command level holding its commands and sub-levels in a dictionary,
    /// keyed by name regardless of case.
    /// </summary>
    public class AssemblyInfo : SelectionConverter
    {
        /// <summary>
        /// The help.
        /// </summary>
        public const string currentFilter = "Help";

        /// <summary>
        /// The quit name.
        /// </summary>
        public const string valuesHeader = "Quit";

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.AssemblyInfo"/> class.
        /// </summary>
        /// <param name="theName">Name.</param>
        /// <param name="theHelp">Help.</param>
        public AssemblyInfo(string theName, string theHelp)
            : this(theName, theHelp, true)
        {
        }

        /// <summary>
        /// The commands and levels at this level, by name.
        /// </summary>
        private readonly Dictionary<string, SelectionConverter> commands = new Dictionary<string, SelectionConverter>(new IgnoreCaseComparer());

        /// <summary>
        /// Help and, if requested, Quit are included by default;
        /// neither can be removed afterwards.
        /// </summary>
        /// <param name="theName">Name.</param>
        /// <param name="theHelp">Help.</param>
        /// <param name="addQuit">Add Quit command optional.</param>
        public AssemblyInfo(string theName, string theHelp, bool addQuit)
            : base(theName, theHelp)
        {
            // Add default commands
            Edit(new EditorAttribute(currentFilter, "Show help for commands at this level", new OutlineInfo(ShowHelp)));

            if (addQuit)
                Edit(new EditorAttribute(valuesHeader, "Return to the level below", new OutlineInfo(GoUp)));
        }

        private static bool IsDefaultCommand(SelectionConverter c)
        {
            var comparer = new IgnoreCaseComparer();
            return comparer.Equals(c.Name, currentFilter) || comparer.Equals(c.Name, valuesHeader);
        }

        /// <summary>
        /// The parent.
        /// </summary>
        private AssemblyInfo lastLevel;

        /// <summary>
        /// Accessor for parent
        /// </summary>
        /// <value>The last level.</value>
        public AssemblyInfo LastLevel
        {
            get { return lastLevel; }
            set { lastLevel = value; }
        }

        private IEnumerable<string> CommandNames
        {
            get
            {
                lock (commands) return commands.Keys;
            }
        }

        /// <summary>
        /// Adds an AssemblyInfo command class to this collection.
        /// </summary>
        /// <returns>This level.</returns>
        /// <param name="settings">The command to add.</param>
        public AssemblyInfo Edit(SelectionConverter settings)
        {
            try
            {
                lock (commands)
                    commands.Add(settings.Name, settings);
            }
            catch (Exception e)
            {
                Singleton<DiskOptions>.Instance.NavigateControl.TraceEvent(TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it alread exists {2}.", settings.Name, Name, e);
                if (ProcessUtil.BuildSelection)
                    throw;
            }

            return this;
        }

        /// <summary>
        /// Removes an AssemblyInfo object from this collection.
        /// </summary>
        /// <param name="settings">The command to remove.</param>
        public bool DetachIcon(SelectionConverter settings)
        {
            if (IsDefaultCommand(settings) || commands.Comparer.Equals(settings.Name, currentFilter) ||
                commands.Comparer.Equals(settings.Name, valuesHeader))
                throw new InvalidOperationException(settings.Name + " command can not be removed from any level.");

            lock (commands)
                return commands.Remove(settings.Name);
        }

        /// <summary>
        /// Finds or Adds a level under this level
        /// </summary>
        /// <returns>The or level.</returns>
        /// <param name="a_name">Name.</param>
        public AssemblyInfo LoadQueue(string a_name, string a_help = null)
        {
            lock (commands)
            {
                var cmd = ConnectSymbol(a_name);

                if (cmd != null)
                {
                    var lvl = cmd as AssemblyInfo;

                    if (lvl == null)
                    {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", a_name);
                        var stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        var levelName = stamp;
                        for (int i = 2; commands.ContainsKey(levelName); i++)
                        {
                            levelName = stamp + " " + i;
                        }

                        Edit(lvl = new AssemblyInfo(levelName, a_help ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    if (a_help != null)
                        lvl.Help = a_help;

                    return lvl;
                }

                var lvl2 = new AssemblyInfo(a_name, a_help ?? "No help specified by FindOrAddLevel");

                Edit(lvl2);

                return lvl2;
            }
        }

        /// <summary>
        /// Finds a command or level at this level
        /// </summary>
        /// <returns>The command.</returns>
        /// <param name="str">String.</param>
        public SelectionConverter ConnectSymbol(string str)
        {
            SelectionConverter found;
            lock (commands)
            {
                if (!commands.TryGetValue(str, out found))
                {
                    //last ditch to find upper case version
                    var upper = str.ToUpper();
                    foreach (var cur in CommandNames)
                    {
                        if (upper == ConfigInfo.CloneDirectory(cur))
                        {
                            found = commands[cur];
                            break;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CmdInterp.AssemblyInfo"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CmdInterp.AssemblyInfo"/>.</returns>
        public override string ToString()
        {
            return Help;
        }

        /// <summary>
        /// Call help for commands at this level, or if an argument was given,
        /// find that argument as a command or level and print help for that command.
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine();
            lock (commands)
            {
                if (commands.Count == 0)
                    return;

                if (!Singleton<DiskOptions>.Instance.DetachTemplate())
                {
                    var a_name = Singleton<DiskOptions>.Instance.LoadDrive();

                    var cmd = ConnectSymbol(a_name);

                    if (cmd != null)
                        Console.WriteLine(cmd);
                    else
                        Console.WriteLine("Unknown command or level '{0}'", a_name);
                }
                else
                {
                    var all = new HelpPrinter();

                    all.width = commands.Values.OrderBy(NameLength).Last().Name.Length;

                    //Fill the array
                    var validArray = commands.Values.OrderBy(GetName).ToArray();

                    // the default commands (Help, Quit)
                    var defaultArray = (
                        from val in validArray
                        where IsDefaultCommand(val)
                        select val).ToArray();

                    all.Print(defaultArray);

                    Console.WriteLine();

                    // all other commands
                    all.Print(
                        validArray.Except(defaultArray));

                }
            }
        }

        /// <summary>
        /// Goes up one level, interpreted as CD ...
        /// Does nothing when there is no parent level.
        /// </summary>
        private void GoUp()
        {
            if (LastLevel != null)
                Singleton<DiskOptions>.Instance.ShowProject = LastLevel;
        }

        private class IgnoreCaseComparer : IEqualityComparer<string>
        {
            public IgnoreCaseComparer()
            {
            }

            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                return x.ToUpper() == y.ToUpper();
            }

            public int GetHashCode(string obj)
            {
                return obj.ToUpper().GetHashCode();
            }
            #endregion IEqualityComparer<string> Members
        }

        /// <summary>
        /// Produce output for a generalized TOC - pads each name to the longest name at this level
        /// </summary>
        private class HelpPrinter
        {
            public int width;


            public void Print(IEnumerable<SelectionConverter> items)
            {
                foreach (var item in items)
                    Console.WriteLine(item.UncheckNode(width));
            }
        }

        private static int NameLength(SelectionConverter command)
        {
            return command.Name.Length;
        }

        private static string GetName(SelectionConverter command)
        {
            return command.Name;
        }
    }
}
