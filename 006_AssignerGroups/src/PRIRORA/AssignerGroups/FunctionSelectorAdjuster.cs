using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Presents a scrollable list of named entries, each a fixed-size set of functions, and maps
    /// the current entry's functions 1-1 onto its own controls.
    /// </summary>
    public class FunctionSelectorAdjuster
    {
        #region Private SelectorEntry Class

        private class SelectorEntry
        {
            #region Private Fields

            private string _description;
            private IReadOnlyList<FunctionId> _functions;

            #endregion

            #region Public Constructors

            /// <summary>
            /// The params array is copied into a new list, so later changes to the caller's array
            /// do not alter the entry.
            /// </summary>
            public SelectorEntry(string description, params NetworkFunctionId[] functions)
            {
                Description = description;
                Functions = new List<FunctionId>(functions);
            }

            #endregion

            #region Public Properties

            public string Description
            {
                get { return _description; }
                private set { _description = value; }
            }

            public IReadOnlyList<FunctionId> Functions
            {
                get { return _functions; }
                private set { _functions = value; }
            }

            #endregion
        }

        #endregion

        #region Private SelectionChangedEventArgs Class

        internal class SelectionChangedEventArgs : EventArgs
        {
            #region Private Fields

            private readonly string _description;

            #endregion

            #region Public Constructors

            public SelectionChangedEventArgs(string description)
            {
                _description = description;
            }

            #endregion

            #region Public Properties

            public string Description
            {
                get { return _description; }
            }

            #endregion
        }

        #endregion

        #region Private Fields

        private readonly List<SelectorEntry> _entries = new List<SelectorEntry>();
        /// <summary>
        /// Maps a description to its position in _entries; descriptions must be unique because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, int> _entryIndexes = new Dictionary<string, int>();
        private readonly List<string> _entryDescriptions = new List<string>();
        private readonly ReadonlyStringListAssignerFunction _stringListFunction;
        private readonly EventScrollAssignerFunction _integerFirstFunction;
        private readonly int _numFunctions;
        private readonly List<AssignableControl> _actualControls;

        private int _currentIndex;
        /// <summary>
        /// Non-null while a description is selected that matches no entry; it is then shown as an
        /// extra list item and all controls get no function.
        /// </summary>
        private string _ungroupedDescription;
        private int _groupedIndex;
        private List<string> _groupedDescriptions;

        #endregion

        #region Public Events

        internal event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Each selector adjuster has one string list function, one integer function and
        ///     numFunctions control / function maps.  The string list function receives the
        ///     description of each entry added via <see cref="AddEntry" />; the integer function
        ///     receives the index (zero-based) of the entry in question.  The control / function
        ///     maps have a control assigner which is intended to host all the controls in the set,
        ///     and each function it sets up is assigned a corresponding control of the original
        ///     control group at construction time (thus functions are tied 1-1 to controls).
        /// </summary>
        /// <param name="name">
        ///     The name used for the string list function is 'name + ".List"',
        ///     the name for the integer function is 'name + ".ScrollSelect"', and the names
        ///     for the control / function maps are 'name + ".ControlN" / name + ".FunctionN"'
        ///     for N = 1, 2, ..., num_functions.
        /// </param>
        /// <param name="numFunctions">The number of functions each entry is to contain -
        ///     any attempt to add an entry with a different number of functions will cause a runtime error.</param>
        public FunctionSelectorAdjuster(string name, AssignerRegularity regularity, int regular, int index, int numFunctions)
        {
            // Zero or negative counts would leave no controls to assign and make every entry
            // empty.
            PriroraAssert.Assert(numFunctions > 0, "There must be at least one function for each entry.");

            _stringListFunction = new ReadonlyStringListAssignerFunction((name + ".List"), regularity, regular, index,
                legends: new[] { "Funs", "Functions" });

            _numFunctions = numFunctions;

            _actualControls = new List<AssignableControl>(numFunctions);

            for (var i = 1; i <= numFunctions; ++i)
            {
                var currentControl = new EventAssignerControl((name + (".Control" + i)), regularity, regular, index);

                _actualControls.Add(currentControl);

                // The function registers itself on construction, so the reference is not kept;
                // each one ties Function N to Control N.
                new StraightThroughFunction(
                    new FunctionId((name + (".Function" + i)), regularity, regular, index),
                    currentControl,
                    null,
                    null,
                    true);
            }

            _integerFirstFunction = new EventScrollAssignerFunction((name + ".ScrollSelect"), regularity, regular, index, DisplayAs.DisplayAsInt, new[] { "Sel", "Select" },
                initialValue: new IntValueEventArgs(0));
            // Subscribed last so no scroll can arrive before the controls and list function exist.
            _integerFirstFunction.Scrolled += OnScrolled;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A positive scroll always moves on from the current entry. A negative scroll only moves
        /// when no ungrouped description is shown; otherwise it just returns to the entry at
        /// _currentIndex, which is listed directly before the ungrouped item. The result is clamped
        /// to the entry range, e.g. index 2 scrolled +5 with 4 entries gives 3.
        /// </summary>
        private void OnScrolled(object sender, ScrollValueEventArgs e)
        {
            if (e != null)
            {
                if (e.ScrollValue > 0)
                {
                    // With no entries the upper limit is -1, so this path assumes at least one
                    // entry has been added.
                    _currentIndex = RangeLimitHelper.RangeLimit((_currentIndex + e.ScrollValue), 0, _entries.Count - 1);
                }
                else if ((e.ScrollValue < 0) && (_ungroupedDescription == null))
                {
                    _currentIndex = RangeLimitHelper.RangeLimit((_currentIndex + e.ScrollValue), 0, _entries.Count - 1);
                }

                SelectIndex(_currentIndex);
            }
        }

        /// <summary>
        /// Choosing an index always clears any ungrouped description.
        /// </summary>
        private void SelectIndex(int index)
        {
            _currentIndex = index;
            _ungroupedDescription = null;
            UpdateSelection();
        }

        /// <summary>
        /// Displays and assignments are refreshed before listeners hear of the change, so a linked
        /// selector reacting to the event sees this selector already updated.
        /// </summary>
        private void UpdateSelection()
        {
            UpdateDisplays();
            AssignFunctions();

            if (_ungroupedDescription == null)
            {
                // Indexing here needs at least one entry whenever no ungrouped description is set.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(_entryDescriptions[_currentIndex]));
            }
            else
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(_ungroupedDescription));
            }
        }

        private void AssignFunctions()
        {
            if (_ungroupedDescription == null)
            {
                for (int i = 0; i < _numFunctions; ++i)
                {
                    // Entry function N always goes to control N; AddEntry ensures every entry has
                    // exactly _numFunctions functions.
                    Assigner.TheAssigner.AssignById(_actualControls[i], _entries[_currentIndex].Functions[i]);
                }
            }
            else
            {
                for (int i = 0; i < _numFunctions; ++i)
                {
                    Assigner.TheAssigner.Assign(_actualControls[i], Assigner.TheAssigner.NoFunction);
                }
            }
        }

        /// <summary>
        /// Builds the list shown to the user. With an ungrouped description it is placed just after
        /// the current entry, so the shown index is one higher. E.g. entries [A,B,C], current 1,
        /// ungrouped X gives [A,B,X,C] with index 2.
        /// </summary>
        private void UpdateDisplays()
        {
            if (_ungroupedDescription == null)
            {
                _groupedIndex = _currentIndex;
                // The shared list is sent as is, not copied, when there is no ungrouped item.
                _groupedDescriptions = _entryDescriptions;
            }
            else
            {
                _groupedIndex = _currentIndex + 1;
                _groupedDescriptions = new List<string>(_entryDescriptions.Count + 1);

                for (int i = 0; i <= _currentIndex; ++i)
                {
                    _groupedDescriptions.Add(_entryDescriptions[i]);
                }
                _groupedDescriptions.Add(_ungroupedDescription);
                for (int i = (_currentIndex + 1); i < _entryDescriptions.Count; ++i)
                {
                    _groupedDescriptions.Add(_entryDescriptions[i]);
                }
            }

            _integerFirstFunction.SendToDisplays(new IntValueEventArgs(_groupedIndex));

            _stringListFunction.SendValue(_groupedDescriptions);
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Add an entry to the selection set.  It is intended that the function set
        ///     provided here should ALWAYS contain <see param="numFunctions" /> functions as
        ///     specified in the constructor - an attempt to do otherwise will cause an exception.
        ///     This allows the function mapped to control N to be consistently mapped from here on.
        /// </summary>
        public void AddEntry(string description, params NetworkFunctionId[] functions)
        {
            // Enforces the fixed function count so control N keeps the same role across all
            // entries.
            PriroraAssert.Assert(functions.Length == _numFunctions, "The number of functions provided must match the number specified at construction time.");

            _entries.Add(new SelectorEntry(description, functions));
            // Throws on a duplicate description, after the entry has already been added to
            // _entries.
            _entryIndexes.Add(description, _entries.Count - 1);
            _entryDescriptions.Add(description);

            // Each addition refreshes everything, so the first entry becomes live as soon as it is
            // added.
            UpdateSelection();
        }

        /// <summary>
        /// An unknown description is kept as an ungrouped item rather than rejected; _currentIndex
        /// stays where it was so the item is shown beside it.
        /// </summary>
        public void SelectByDescription(string description)
        {
            int index;

            if (_entryIndexes.TryGetValue(description, out index))
            {
                _currentIndex = index;
                _ungroupedDescription = null;
            }
            else
            {
                _ungroupedDescription = description;
            }

            UpdateSelection();
        }

        #endregion
    }
}
