/*
 * Builds a command interpreter out of levels and commands. An EmulatorProvider level keeps its
 * entries in a case-insensitive dictionary and starts with a Help command. It can also get a Quit
 * command, which sets the shared singleton's CopyDrive back to LastLevel. A PartitionTree command
 * either runs a plain action or, when built with option sites, passes a StubLoader made from those
 * options to a handler. Help listings align names by padding them to the longest name, DriveToken
 * pages long result arrays behind console prompts, BuilderType and StreamLoader are immutable
 * value-equal tuples, and ConditionFactory filters and projects a char-keyed map.
 */
namespace PRIRORA.CmdInterp {
	using System;
	using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Immutable pair whose equality, hash and text all come from both values, so two instances
    /// holding equal values act as one key in dictionaries and sets.
    /// </summary>
    internal sealed class BuilderType<T0, T1> {

		/// <summary>
		/// Gets the current value of the header field.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 currentData;

		/// <summary>
		/// Gets the current value of the valueStrings field.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 lockEnabled;

		/// <summary>
		/// Initializes a new instance of the <see cref="BuilderType{T0, T1}"/> class
		/// with the specified values for each field.
		/// </summary>
		/// <param name="currentData">The value to use to initialize BuilderType.header.</param>
		/// <param name="lockEnabled">The value to use to initialize BuilderType.valueStrings.</param>
		[System.Diagnostics.DebuggerHidden]
		public BuilderType(T0 currentData, T1 lockEnabled) {
			this.currentData = currentData;
			this.lockEnabled = lockEnabled;
		}

		/// <summary>
		/// Gets the value of the header field.
		/// </summary>
		public T0 header {
			get { return currentData; }
		}

		/// <summary>
		/// Gets the value of the valueStrings field.
		/// </summary>
		public T1 valueStrings {
			get { return lockEnabled; }
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value) {
			// The as cast yields null for null or for any other type, including a BuilderType with
			// different type arguments, so those compare unequal rather than throwing.
			var other = value as BuilderType<T0, T1>;
			return (other != null) && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(currentData, other.currentData) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lockEnabled, other.lockEnabled);
		}

		/// <summary>
		/// Returns a hash code for the current <see cref="BuilderType{T0, T1}"/>.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() {
			// unchecked lets the multiply-and-add wrap on overflow instead of throwing; each field
			// is folded in as hash = hash * multiplier + fieldHash, so swapping the two values
			// changes the result.
			unchecked {
				int hash = 1713651506;
				hash = hash * (int)-1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(currentData);
				hash = hash * (int)-1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lockEnabled);
				return hash;
			}
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="BuilderType{T0, T1}"/>.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override string ToString() {
			// Doubled braces print literal braces, giving text such as "{ header = a, valueStrings
			// = 1 }".
			return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", currentData, lockEnabled);
		}
	}

    /// <summary>
    /// Three-value counterpart of BuilderType, with the same equality, hashing and text rules
    /// extended to the third value.
    /// </summary>
    internal sealed class StreamLoader<T0, T1, T2> {

		/// <summary>
		/// Gets the current value of the header field.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 currentData;

		/// <summary>
		/// Gets the current value of the valueStrings field.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 lockEnabled;

		/// <summary>
		/// Gets the current value of the width field.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T2 lastOptions;

		/// <summary>
		/// Initializes a new instance of the <see cref="StreamLoader{T0, T1, T2}"/> class
		/// with the specified values for each field.
		/// </summary>
		/// <param name="currentData">The value to use to initialize StreamLoader.header.</param>
		/// <param name="lockEnabled">The value to use to initialize StreamLoader.valueStrings.</param>
		/// <param name="lastOptions">The value to use to initialize StreamLoader.width.</param>
		[System.Diagnostics.DebuggerHidden]
		public StreamLoader(T0 currentData, T1 lockEnabled, T2 lastOptions) {
			this.currentData = currentData;
			this.lockEnabled = lockEnabled;
			this.lastOptions = lastOptions;
		}

		/// <summary>
		/// Gets the value of the header field.
		/// </summary>
		public T0 header {
			get { return currentData; }
		}

		/// <summary>
		/// Gets the value of the valueStrings field.
		/// </summary>
		public T1 valueStrings {
			get { return lockEnabled; }
		}

		/// <summary>
		/// Gets the value of the width field.
		/// </summary>
		public T2 width {
			get { return lastOptions; }
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value) {
			var other = value as StreamLoader<T0, T1, T2>;
			return (other != null) && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(currentData, other.currentData) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(lockEnabled, other.lockEnabled) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(lastOptions, other.lastOptions);
		}

		/// <summary>
		/// Returns a hash code for the current <see cref="StreamLoader{T0, T1, T2}"/>.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode() {
			unchecked {
				// Starts from a different seed than BuilderType, and the third field is folded in
				// last.
				int hash = 1762513860;
				hash = hash * (int)-1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(currentData);
				hash = hash * (int)-1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(lockEnabled);
				hash = hash * (int)-1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(lastOptions);
				return hash;
			}
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="StreamLoader{T0, T1, T2}"/>.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		public override string ToString() {
			return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", currentData, lockEnabled, lastOptions);
		}
	}
    public abstract class ResourceSite {
        public string Name { get; private set; }
        public string Help { get; private set; }

        internal abstract bool ProcessToolbar(List<string> currentData, List<string> lockEnabled, Dictionary<string, string> lastOptions);

        protected ResourceSite(string currentData, string lockEnabled) {
            this.Name = currentData;
            this.Help = lockEnabled;
        }

        public override string ToString() { return Name; }

        /// <summary>
        /// Pads the name to a column width: for width 6 and name "-v" the filler is four spaces,
        /// giving " -v    \t" followed by the help. A width smaller than the name's length makes
        /// the string constructor throw ArgumentOutOfRangeException, so callers pass the longest
        /// name length.
        /// </summary>
        public virtual string ViewTeltanex(int currentData) {
            // Goes through ToString, so a subclass override decides the name that is shown and
            // measured.
            var name = ToString ();
            var LetterCtor = new string (' ', currentData - name.Length);
            return string.Format(" {0}{1}\t{2}", name, LetterCtor, Help);
        }
    }

    /// <summary>
    /// Command entry holding one of two handler forms: a plain action, or a handler plus the option
    /// sites it accepts.
    /// </summary>
    public class PartitionTree : RegistrySite {
        private readonly ActionTree currentData;

        private readonly ConfigProvider lockEnabled;

        private readonly ResourceSite[] lastOptions;

        public PartitionTree(string currentData, string lockEnabled, ActionTree lastOptions)
            : base(currentData, lockEnabled) {
            // Both constructors hand the null test on the handler and the no-space rule for the
            // name to Utils.DirectoryLayout.CloneServer; a null name already throws
            // NullReferenceException at Contains.
            Utils.DirectoryLayout.CloneServer(lastOptions != null);
            Utils.DirectoryLayout.CloneServer(!currentData.Contains(' '), "Command names must not have spaces");
            this.currentData = lastOptions;
            // The fields of the other form stay null; ExitStub tells the two forms apart only by
            // whether the options array is null.
            this.lockEnabled = null;
            this.lastOptions = null;
        }

        public PartitionTree(string currentData, string lockEnabled, ConfigProvider lastOptions, params ResourceSite[] lastWrapper)
            : base(currentData, lockEnabled) {
            Utils.DirectoryLayout.CloneServer(lastOptions != null);
            // The options array has to be non-null, even when empty, so that ExitStub takes the
            // handler path for this form.
            Utils.DirectoryLayout.CloneServer(lastWrapper != null);
            Utils.DirectoryLayout.CloneServer(!currentData.Contains(' '), "Command names must not have spaces");
            this.currentData = null;
            this.lockEnabled = lastOptions;
            this.lastOptions = lastWrapper;
        }

        /// <summary>
        /// Runs the command. With options, it builds a StubLoader from them and calls the handler
        /// only when Valid is true. In every case a blank line follows.
        /// </summary>
        public void ExitStub() {
            if (lastOptions == null) { currentData(); } else {
                var stubConfig = new StubLoader(lastOptions);
                if (stubConfig.Valid) { lockEnabled(stubConfig); }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Help text for the command: the help line, a blank line, then one aligned line per
        /// option.
        /// </summary>
        public override string ToString() {
            var result = new System.Text.StringBuilder();
            result.AppendLine(" " + Help);
            result.AppendLine();
            if (lastOptions != null && lastOptions.Length != 0) {
                // Ordering by text length and taking the last element gives the longest option
                // text. Every option is padded to that width so the help columns line up.
                var lettersSize = lastOptions.OrderBy(option => option.ToString().Length).Last().ToString().Length;
                foreach (var optionss in lastOptions) { result.AppendLine(optionss.ViewTeltanex(lettersSize)); }
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Base of both levels and commands; Help has a public setter so that GenerateActivator can
    /// replace a level's text after creation.
    /// </summary>
    public abstract class RegistrySite {
        public string Name { get; private set; }
        public string Help { get; set; }

        protected RegistrySite(string currentData, string lockEnabled) {
            Name = currentData;
            Help = lockEnabled;
        }

        /// <summary>
        /// Same layout as ResourceSite.ViewTeltanex, but it pads Name directly; the width must be
        /// at least Name.Length.
        /// </summary>
        public virtual string AddConnection(int currentData) {
            var LetterCtor = new string (' ', currentData - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, LetterCtor, Help);
        }
    }

    public class EmulatorProvider : RegistrySite {
        /// <summary>
        /// Reserved command names; HideSymbol matches them with case-sensitive ==.
        /// </summary>
        public const string variableCount = "Help";

        public const string nextLock = "Quit";

        /// <summary>
        /// ProcessSite makes keys case-insensitive, so "help" and "HELP" name one entry; this
        /// dictionary is also the lock object for every access to it.
        /// </summary>
        private readonly Dictionary<string, RegistrySite> lastWindow = new Dictionary<string, RegistrySite>(new ProcessSite());

        private EmulatorProvider namesDisposed;

        public EmulatorProvider(string currentData, string lockEnabled)
            : this(currentData, lockEnabled, true) { }

        /// <summary>
        /// True for the reserved Help and Quit names; used both to block their removal and to list
        /// them first in help output.
        /// </summary>
        private static bool HideSymbol(RegistrySite currentData) {
            var name = currentData.Name;
            if (name == variableCount || name == nextLock) { return true; }
            return false;
        }

        /// <summary>
        /// Every level starts with Help; passing false for lastOptions leaves out Quit.
        /// </summary>
        public EmulatorProvider(string currentData, string lockEnabled, bool lastOptions)
            : base(currentData, lockEnabled) {
            RebuildDialog(new PartitionTree (variableCount, "Show help for commands at this level", TestAddin));
            if (lastOptions) { RebuildDialog(new PartitionTree (nextLock, "Return to the level below", RemoveAspect)); }
        }

        /// <summary>
        /// Parent link that Quit follows; neither the constructors nor GenerateActivator set it.
        /// </summary>
        public EmulatorProvider LastLevel { get { return namesDisposed; } set { namesDisposed = value; } }

        /// <summary>
        /// Returns the live key collection, and the lock covers only fetching it, so callers
        /// enumerate it inside their own lock on lastWindow, as UncheckBookmark does.
        /// </summary>
        private IEnumerable<string> ExtractLine {
            get {
                lock (lastWindow) {
                    return lastWindow.Keys;
                }
            }
        }

        /// <summary>
        /// Adds an entry and returns this so that additions can be chained. A duplicate name in any
        /// casing makes Add throw. The error is traced and rethrown only when
        /// ProcessUtil.HideEmulator is true; otherwise the existing entry is kept.
        /// </summary>
        public EmulatorProvider RebuildDialog(RegistrySite currentData) {
            try {
                lock (lastWindow) {
                    lastWindow.Add(currentData.Name, currentData);
                }
            } catch (Exception ex) {
                PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.FormatTeltanex.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to add command with name {0} to level {1} but it already exists {2}.", currentData.Name, Name, ex);
                if (PRIRORA.UtilsLib.ProcessUtil.HideEmulator) { throw; }
            }
            return this;
        }

        /// <summary>
        /// Removes by name and returns false when no entry has that name; the reserved names throw
        /// InvalidOperationException instead.
        /// </summary>
        public bool ConnectTreeNode(RegistrySite currentData) {
            if (HideSymbol(currentData)) {
                throw new InvalidOperationException(currentData.Name + " command can not be removed from any level.");
            }

            lock (lastWindow) {
                return lastWindow.Remove(currentData.Name);
            }
        }

        /// <summary>
        /// Returns the existing level, updating its help only when new help is given. If the name
        /// belongs to a plain command, a new level is added under a name taken from the current
        /// time in the invariant culture (with a number added when that name is taken). The
        /// command is left in place.
        /// </summary>
        public EmulatorProvider GenerateActivator(string currentData, string lockEnabled = null) {
            EmulatorProvider targetLevel;
            // The lookup and any add run under one lock. Monitor locks are re-entrant, so the
            // nested locks taken by the same thread in UncheckBookmark and RebuildDialog do not
            // block.
            lock (lastWindow) {
                var target = UncheckBookmark(currentData);
                if (target != null) {
                    targetLevel = target as EmulatorProvider;
                    if (targetLevel == null) {
                        Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", currentData);
                        var stamp = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        var levelName = stamp;
                        // Appends a counter starting at 2 until the name is free: if the stamp is
                        // taken it tries "stamp 2", then "stamp 3", and so on.
                        for (var i = 2; lastWindow.ContainsKey(levelName); i++) { levelName = stamp + " " + i; }
                        // The new level comes from the two-argument constructor, so it gets Quit,
                        // and its LastLevel is left unset.
                        RebuildDialog(targetLevel = new EmulatorProvider(levelName, lockEnabled ?? "Command with same name as level in FindOrAddLevel"));
                    }
                    if (lockEnabled != null) { targetLevel.Help = lockEnabled; }
                } else { RebuildDialog(targetLevel = new EmulatorProvider(currentData, lockEnabled ?? "No help specified by FindOrAddLevel")); }
            }
            return targetLevel;
        }

        /// <summary>
        /// Finds an entry by name, returning null when neither the dictionary lookup nor the
        /// fallback scan matches.
        /// </summary>
        public RegistrySite UncheckBookmark(string currentData) {
            RegistrySite matchingSite;
            lock (lastWindow) {
                // TryGetValue already ignores case through ProcessSite; on failure it leaves
                // matchingSite null, which is also the result when the scan finds nothing.
                if (lastWindow.TryGetValue(currentData, out matchingSite)) { return matchingSite; }
                var upper = currentData.ToUpper();
                foreach (var attributer in ExtractLine) {
                    // The fallback compares the upper-cased input with each key passed through
                    // Utils.FunctionAttribute.HideSymbol and returns the first hit in key order.
                    if (upper == Utils.FunctionAttribute.HideSymbol(attributer)) {
                        matchingSite = lastWindow[attributer];
                        return matchingSite;
                    }
                }
            }
            return matchingSite;
        }

        /// <summary>
        /// Printing a level shows only its help text, as TestAddin does when the looked-up name is
        /// a level.
        /// </summary>
        public override string ToString() { return Help; }

        /// <summary>
        /// Handler of the Help command. When the singleton's IncreaseReference returns false, it
        /// reads one name through ProcessMemory and prints that entry or an unknown-name message.
        /// When it returns true, it lists every entry.
        /// </summary>
        private void TestAddin() {
            Console.WriteLine();
            lock (lastWindow) {
                if (lastWindow.Count == 0) { return; }
                if (!PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.IncreaseReference()) {
                    var arguments = PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.ProcessMemory();
                    var selectedItem = UncheckBookmark(arguments);
                    if (selectedItem != null) { Console.WriteLine(selectedItem); } else { Console.WriteLine("Unknown command or level '{0}'", arguments); }
                } else {
                    ToolboxProvider printer = new ToolboxProvider();
					// The width is the longest name: for Help, Quit and Add it is 4, so Add gets
					// one filler space before the tab.
					printer.currentData = lastWindow.Values.OrderBy(site => site.Name.Length).Last().Name.Length;
					Action<IEnumerable<RegistrySite>> RemovePlugin = printer.RemovePlugin;
                    // Sorted by name with the default string comparer; the reserved names print
                    // first, then a blank line, then the rest.
                    var allCmds = lastWindow.Values.OrderBy(site => site.Name).ToArray();
                    var header = allCmds.Where(HideSymbol).ToArray();
                    RemovePlugin(header);
                    Console.WriteLine();
                    // Except drops the reserved entries already printed, so each site is listed
                    // once.
                    RemovePlugin(allCmds.Except(header));
                }
            }
        }

		/// <summary>
		/// Carries the column width into the printing delegate.
		/// </summary>
		private sealed class ToolboxProvider {
			public int currentData;

			public ToolboxProvider() {
			}

			internal void RemovePlugin(IEnumerable<RegistrySite> currentData) {
				foreach (var site in currentData) {
					Console.WriteLine(site.AddConnection(this.currentData));
				}
			}
		}

		/// <summary>
		/// Case-insensitive key comparer using current-culture ToUpper. Hashing upper-cases the
		/// same way, so keys that are equal under Equals get equal hashes, as Dictionary requires.
		/// </summary>
		private class ProcessSite : IEqualityComparer<string> {
            public ProcessSite() { }

            public bool Equals(string x, string y) { return x.ToUpper() == y.ToUpper(); }

            public int GetHashCode(string obj) { return obj.ToUpper().GetHashCode(); }
        }

        /// <summary>
        /// Quit handler: makes the parent level the shared singleton's CopyDrive, and does nothing
        /// at a level without LastLevel.
        /// </summary>
        private void RemoveAspect() { if (LastLevel != null) { PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.CopyDrive = LastLevel; } }
    }

    public static class DriveToken {
        public delegate lastOptions[] GroupSite<lastOptions>(XmlFileAttribute<lastOptions> filter);

        /// <summary>
        /// Page size; it has the same value as the default of RemovePlugin's page parameter.
        /// </summary>
        public const int currentData = 100;

        public delegate IEnumerable<currentData> XmlFileAttribute<currentData>(IEnumerable<currentData> input);

        /// <summary>
        /// Prints results in pages of lastOptions items, prompting before each page when there are
        /// more items than one page holds. For 250 items and page size 100, the prompts cover 1 to
        /// 100, 101 to 200 and 201 to 250. The code reports "150 results remain" and then "50
        /// results remain" between pages.
        /// </summary>
        public static void RemovePlugin<currentData>(this currentData[] f, Action<currentData> lockEnabled, int lastOptions = 100) where currentData : class {
            Console.WriteLine("Got {0} results.", f.Length);
            // An empty array prints only the count line.
            if (f.Length == 0) { return; }
            bool v1 = f.Length > lastOptions;
            var quitReceived = false;
            // One enumerator is shared across pages, so each pass resumes where the last one
            // stopped, as count does. How many items a pass yields comes from the two Utils
            // helpers given the page size.
            using (var enumerator = f.AsEnumerable().GetEnumerator()) {
                var count = 1;
                while (true) {
                    if (v1) {
                        while (true) {
                            var startCount = count;
                            // The last number shown is clipped to the array length.
                            var stopCount = Math.Min(f.Length, startCount + lastOptions - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", startCount, stopCount);
                            // Repeats the prompt until the input is accepted; a "q" or the end of
                            // input sets quitReceived, which stops before anything more is
                            // printed.
                            if (PublishServer(ref quitReceived)) { break; }
                            Console.WriteLine("Invalid input...");
                        }
                        if (quitReceived) { break; }
                    }
                    Console.WriteLine();
                    foreach (var valueResult in Utils.AssemblyLayout.ClearLine<currentData>(Utils.NetworkInfo.ClearLine<currentData>(enumerator, lastOptions))) {
                        lockEnabled(valueResult);
                        ++count;
                        // Once count passes the length every item has been printed, so the loop
                        // ends after this page instead of prompting again.
                        if (count > f.Length) { quitReceived = true; }
                    }
                    if (quitReceived) { break; }
                    Console.WriteLine(f.Length - count + 1 + " results remain");
                }
            }
        }

        // Returns true if a valid command input
        private static bool PublishServer(ref bool currentData) {
            var input = Console.ReadLine();
            // End of input, where ReadLine returns null, counts as quitting; an empty line means
            // continue; only a lone "q", with surrounding spaces allowed, quits; anything else is
            // rejected.
            if (input == null) { currentData = true; return true; }
            if (input.Length == 0) { return true; }
            var trimmedInput = input.Trim();
            if ((trimmedInput.Length == 1) && (trimmedInput[0] == 'q')) {
                currentData = true;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Wraps a char-keyed map of values, selecting the values a StubLoader accepts and projecting
    /// each entry to a PluginScope.
    /// </summary>
    public class ConditionFactory<lastOptions> {
        private readonly Dictionary<char, lastOptions> currentData;

        public ConditionFactory(Dictionary<char, lastOptions> currentData) { this.currentData = currentData; }

        /// <summary>
        /// The value's text in lower case, shared by matching and projection; a null value throws
        /// NullReferenceException at ToString.
        /// </summary>
        private static string RemovePlugin(lastOptions currentData) { return currentData.ToString().ToLower(); }

		/// <summary>
		/// Closure holder that carries the StubLoader into the Where predicate.
		/// </summary>
		private sealed class PathSerializer {
            public StubLoader currentData;

			public PathSerializer() {
			}

			internal bool RemovePlugin(lastOptions currentData) {
				return this.currentData.ViewTeltanex(ConditionFactory<lastOptions>.RemovePlugin(currentData));
			}
		}

		/// <summary>
		/// Returns the values whose lower-cased text StubLoader.ViewTeltanex accepts, in dictionary
		/// enumeration order; ToArray runs the filter at once.
		/// </summary>
		public lastOptions[] PublishServer(StubLoader currentData) {
            PathSerializer OptSrc = new PathSerializer();
			OptSrc.currentData = currentData;
			return this.currentData.Values.Where(OptSrc.RemovePlugin).ToArray();
        }

        /// <summary>
        /// Select is deferred: each enumeration of the result runs the projection again over the
        /// map's current contents and calls the given function again.
        /// </summary>
        public IEnumerable<PluginScope> CloneServer(Func<lastOptions, string> currentData) {
			ToolbarService OptVersion = new ToolbarService();
			OptVersion.currentData = currentData;
			return this.currentData.Select(OptVersion.RemovePlugin);
        }

		private sealed class ToolbarService {
			public Func<lastOptions, string> currentData;

			public ToolbarService() {
			}

			/// <summary>
			/// Builds a PluginScope from the key, the value's lower-cased text and the caller's
			/// function result for that value.
			/// </summary>
			internal PluginScope RemovePlugin(KeyValuePair<char, lastOptions> currentData) {
				return new PluginScope(currentData.Key, ConditionFactory<lastOptions>.RemovePlugin(currentData.Value), this.currentData(currentData.Value));
			}
		}
	}
}
