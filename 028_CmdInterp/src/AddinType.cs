using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A node in the command diectory structure, that nodes can move into and 
    /// out of command levels.
    /// </summary>
    public class AddinType : AssemblyService
    {
        /// <summary>
        /// These two names are also what IsHelpOrQuit compares against to list Help and Quit first
        /// in the help output.
        /// </summary>
        public const string firstVersion = "Help";
        public const string nameLength = "Quit";
        #region Fields

        /// <summary>
        /// Command or level a user can access from this level.
        /// </summary>
        private readonly Dictionary<string, AssemblyService> namesList =
            new Dictionary<string, AssemblyService>(new UpperCaseComparer());

        /// <summary>
        /// The previous level that a user was on. (Empty if this level is the root level.)
        /// </summary>
        private AddinType lastLevel;
        #endregion
        #region Constructors

        /// <summary>
        ///  Initialises a new instance of the <see cref="AddinType"/> class.
        /// </summary>
        /// <param name="name">Level name.</param>
        /// <param name="help">Help on the level.</param>
        public AddinType(string name, string help)
            : this(name, help, true)
        {
        }

        /// <summary>
        ///  Initialises a new instance of the <see cref="AddinType"/> class.
        /// </summary>
        /// <param name="name">Level name.</param>
        /// <param name="help">Help on the level.</param>
        /// <param name="addExitCommand">if true, adds a Quit command.</param>
        public AddinType(string name, string help, bool addExitCommand)
            : base(name, help)
        {
            // Help is always added, so a level's dictionary is never empty once constructed and
            // the empty check in ShowHelp cannot fire for levels built here.
            ToggleConnection(new Symbol(firstVersion, "Show help for commands at this level", ShowHelp));

            // The root level passes false, since Quit from the root would have no lower level to
            // return to.
            if (addExitCommand)
            {
                ToggleConnection(new Symbol(nameLength, "Return to the level below", ReturnToLastLevel));
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets the level that a user was previously at.
        /// </summary>
        public AddinType LastLevel
        {
            get { return this.lastLevel; }
            set { this.lastLevel = value; }
        }

        /// <summary>
        /// Gets the names of commands and/or levels that can be accessed from this level.
        /// </summary>
        private IEnumerable<string> Names
        {
            get
            {
                // The lock only covers fetching the key collection; enumerating it later happens
                // outside this lock unless the caller already holds it.
                lock (this.namesList)
                {
                    return this.namesList.Keys;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds a command or level to this level, so users can access it from here.
        /// </summary>
        public AddinType ToggleConnection(AssemblyService node)
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate name; it is logged and
                // swallowed unless the process is set to let unhandled exceptions terminate it.
                lock (this.namesList)
                {
                    this.namesList.Add(node.Name, node);
                }
            }
            catch (Exception ex)
            {
                Singleton<ControlToken>.Instance.dataHandle.TraceEvent(TraceEventType.Error, 0,
                    "Attempt to add command with name {0} to level {1} but it alread exists {2}.",
                    node.Name, this.Name, ex);

                // if this is a unit test then pass the exception on
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            // Returns this level so additions can be chained.
            return this;
        }

        /// <summary>
        /// Searches for and returns the specified level. If it doesn't exist, a new level 
        /// is created and returned, using the passed help.
        /// Thread safety: this method ought to need locking since the Find is locked and
        /// the item is also locked, except that get_Item is NOT safe for when the item
        /// does not exist and might be removed between the TryGetValue and the value being
        /// returned. Therefore the whole function is locked.
        /// </summary>
        public AddinType UncheckAddin(string levelName, string help = null)
        {
            AddinType level;
            lock (this.namesList)
            {
                // The whole lookup and add run under one lock so no other thread can add the same
                // name between the search and the add.
                AssemblyService t = this.IncreasePane(levelName);
                if (t != null)
                {
                    level = t as AddinType;
                    // A command already holds this name, so a new level is created under a
                    // timestamp name instead and returned; the caller's levelName is not
                    // registered.
                    if (level == null)
                    {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", levelName);
                        string baseName = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        string uniqueName = baseName;
                        for (int i = 1; this.IncreasePane(uniqueName) != null; i++)
                        {
                            uniqueName = baseName + "_" + i.ToString(CultureInfo.InvariantCulture);
                        }

                        this.ToggleConnection(level = new AddinType(
                            uniqueName,
                            help ?? "Command with same name as level in FindOrAddLevel"));
                    }

                    // An existing level's help is only replaced when new help is supplied.
                    if (help != null)
                    {
                        level.Help = help;
                    }
                }
                else
                {
                    this.ToggleConnection(level = new AddinType(levelName, help ?? "No help specified by FindOrAddLevel"));
                }
            }

            return level;
        }

        /// <summary>
        /// Searches for and returns the specified command or level.
        /// </summary>
        /// <param name="searchName">Name of the command or level to search for.</param>
        /// <returns>The level or command, or null if it is not found.</returns>
        public AssemblyService IncreasePane(string searchName)
        {
            AssemblyService node;
            lock (this.namesList)
            {
                // The comparer already matches case-insensitively, so this fallback loop only
                // finds keys whose ChangeMethod form equals the upper-cased search.
                if (!this.namesList.TryGetValue(searchName, out node))
                {
                    // ToUpper uses the current culture, so results can differ between cultures for
                    // some letters.
                    var lowerSearch = searchName.ToUpper();
                    foreach (var s in Names)
                    {
                        if (lowerSearch == s.ChangeMethod())
                        {
                            node = this.namesList[s];
                            break;
                        }
                    }
                }
            }

            // Null when nothing matches; callers treat null as not found.
            return node;
        }

        /// <summary>
        /// Returns help for the level.
        /// </summary>
        /// <returns>help on this level.</returns>
        public override string ToString()
        {
            return Help;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Called when a user enters "help" from this level. Shows help on this level
        /// and on the next one down.
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine();

            lock (this.namesList)
            {
                if (this.namesList.Count == 0)
                {
                    return;
                }

                // With a word after "help", only that one command or level's ToString is printed;
                // with none, the whole level is listed.
                if (!Singleton<ControlToken>.Instance.FreeActivator())
                {
                    var nextTokenInput = Singleton<ControlToken>.Instance.SelectTextFile();
                    var node = this.IncreasePane(nextTokenInput);
                    if (node != null)
                    {
                        Console.WriteLine(node);
                    }
                    else
                    {
                        Console.WriteLine("Unknown command or level '{0}'", nextTokenInput);
                    }
                }
                else
                {
                    var helper = new HelpWriter
                    {
                        ColumnWidth = this.namesList.Values.OrderBy(NameLength).Last().Name.Length
                    };

                    // Writes the help of each node passed to it
                    Action<IEnumerable<AssemblyService>> HelpToLevel = helper.WriteHelp;

                    // Display the Help and Quit commands first, then all other commands
                    // and levels, each group sorted by name.
                    var SortedValues = this.namesList.Values.OrderBy(NodeName).ToArray();
                    var Help = SortedValues
                        .Where(IsHelpOrQuit)
                        .ToArray();
                    HelpToLevel(Help);
                    Console.WriteLine();
                    // Except removes the Help and Quit nodes already printed; the remaining nodes
                    // keep the name order from SortedValues.
                    HelpToLevel(SortedValues
                        .Except(Help));
                }
            }
        }
        private static int NameLength(AssemblyService node)
        {
            return node.Name.Length;
        }

        /// <summary>
        /// Called when a user enters "Quit" from any level.
        /// Changes to the previous level by making it the interpreter's current level.
        /// </summary>
        private void ReturnToLastLevel()
        {
            // The root level has no LastLevel, so Quit there does nothing.
            if (this.LastLevel != null)
            {
                Singleton<ControlToken>.Instance.InsertCommand = this.LastLevel;
            }
        }

        /// <summary>
        /// Converts a node to its name.
        /// </summary>
        /// <param name="node">Node to convert.</param>
        /// <returns>Name of the node.</returns>
        private static string NodeName(AssemblyService node)
        {
            return node.Name;
        }

        /// <summary>
        /// Checks whether a node is the Help or Quit command.
        /// </summary>
        /// <param name="node">Node to check.</param>
        /// <returns>True if the node is the Help or Quit command.</returns>
        private static bool IsHelpOrQuit(AssemblyService node)
        {
            return node.Name == firstVersion || node.Name == nameLength;
        }
        #endregion
        /// <summary>
        /// Comparer
        /// </summary>
        class UpperCaseComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                // Both Equals and GetHashCode upper-case the same way, which keeps equal keys in
                // the same hash bucket; a null key would throw here.
                return x.ToUpper() == y.ToUpper();
            }

            public int GetHashCode(string obj)
            {
                return obj.ToUpper().GetHashCode();
            }
        }

        private sealed class HelpWriter
        {
            public int ColumnWidth;
            public void WriteHelp(IEnumerable<AssemblyService> nodes)
            {
                foreach (var node in nodes)
                {
                    Console.WriteLine(node.FindDockingPane(this.ColumnWidth));
                }
            }
        }
    }
}
