/*
 * Keeps one block per assignment name, location and index in a static registry filled by GetBlock,
 * and both static helpers go through that registry. Each block owns a control assigned to the name
 * plus ".SelectedRegular". It lazily creates selection and highlight functions and caches them by
 * the 64-bit hash of their FunctionId. When a user selects a function, the previous one is
 * deselected and the new regularity and regular are sent on the control. A value arriving on the
 * control selects the matching function in the same way, and each prepare event resends the
 * current selection.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
    /// <summary>
    /// Block for managing the selection and highlight helper functions of a named assignment.
    /// </summary>
    public class SelectionBlock {
        private AutoEventAssignerControl _control;
        private SelectionFunction _currentSelection;
        private string _name;
        private AssignerFunctionLocation _location;
        private int _index;
        /// <summary>
        /// Both caches are keyed by the HashU64 of a FunctionId built from the generated name,
        /// regularity, regular and index.
        /// </summary>
        private Dictionary<ulong, SelectionFunction> _selectedFunctions = new Dictionary<ulong, SelectionFunction>();
        private Dictionary<ulong, HighlightedFunction> _highlightedFunctions = new Dictionary<ulong, HighlightedFunction>();

        private SelectionBlock(string name, AssignerFunctionLocation location, int index) {
            _name = name;
            _location = location;
            _index = index;
            _control = new AutoEventAssignerControl("SelectionBlockCtrl", AssignerRegularity.PerConsole, 0, 0);
            _control.DisplayChanged += OnDisplayChanged;
            _control.PrepareChanged += OnPrepareChanged;
            // For example, the name "Mix" gives the assignment "Mix.SelectedRegular", per console
            // with regular 0, using this block's index and location.
            Assigner.TheAssigner.AssignByName(_control, name + ".SelectedRegular", AssignerRegularity.PerConsole, 0, index, location);
        }

        private static readonly Dictionary<string, SelectionBlock> _blocks = new Dictionary<string, SelectionBlock>();

        private void OnPrepareChanged(object sender, PrepareEventArgs e)  {
            if (_currentSelection != null) {
                _control.Send(new RegularityRegularValueEventArgs(_currentSelection.Regularity, _currentSelection.Regular));
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e) {
            var value = e as RegularityRegularValueEventArgs;
            // NotSet and value types other than RegularityRegularValueEventArgs are ignored, which
            // leaves the current selection in place.
            if (value != null && value.Regularity != AssignerRegularity.NotSet) {
                // The block's own index is used here, not an index taken from the message.
                var sf = GetSelectedFunction(value.Regularity, value.Regular, _index, true);
                if (_currentSelection != sf) {
                    if (_currentSelection != null) {
                        _currentSelection.Selected = false;
                    }
                    _currentSelection = sf;
                }
            }
        }

        public SelectionFunction GetSelectedFunction(AssignerRegularity regularity, int regular, int index, bool select) {
            // The name embeds the block's name, location and index rather than the index argument,
            // so block Mix, Here, 2 gives "Selected(Mix,Here,2)". The index argument still goes
            // into the FunctionId and therefore affects the cache key.
            string name = new StringBuilder("Selected(").Append(_name).Append(",").Append(_location.ToString()).Append(",").Append(_index).Append(")").ToString();
            FunctionId fid = new FunctionId(name, regularity, regular, index);
            var id = fid.HashU64;
            if (!_selectedFunctions.ContainsKey(id)) {
                var sf = new SelectionFunction(name, regular, regularity, index, select, false, LedColourType.Yellow);
                sf.OnSelect += (f, s) => OnSelectionChanged(f, s);
                _selectedFunctions.Add(id, sf);
            }
            // select true marks new and cached functions alike as Selected.
            if (select) {
                _selectedFunctions[id].Selected = true;
            }
            return _selectedFunctions[id];
        }

        public HighlightedFunction GetHighlightedFunction(AssignerRegularity regularity, int regular, int index) {
            // This uses the same naming scheme with a "Highlighted(" prefix. Highlight functions
            // are kept in their own cache, apart from the selection functions.
            string name = new StringBuilder("Highlighted(").Append(_name).Append(",").Append(_location.ToString()).Append(",").Append(_index).Append(")").ToString();
            FunctionId fid = new FunctionId(name, regularity, regular, index);
            var id = fid.HashU64;
            if (!_highlightedFunctions.ContainsKey(id)) {
                var sf = new HighlightedFunction(name, regular, regularity, index);
                _highlightedFunctions.Add(id, sf);
            }
            return _highlightedFunctions[id];
        }

        /// <summary>
        /// Deselection returns true without sending anything or clearing _currentSelection.
        /// </summary>
        private bool OnSelectionChanged(SelectionFunction function, bool selected) {
            if (selected) {
                // The new selection function was selected by user, therefore remove the old one
                if (_currentSelection != function) {
                    if (_currentSelection != null) {
                        _currentSelection.Selected = false;
                    }
                    _currentSelection = function;
                }
                _control.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
            }
            return true;
        }

        /// <summary>
        /// The key prefixes the name with its length and separates the index, so distinct triples
        /// produce distinct keys.
        /// </summary>
        public static SelectionBlock GetBlock(string name, AssignerFunctionLocation location, int index) {
            // For example, name "Mix", location Here and index 2 give the key "3:MixHere,2".
            var key = new StringBuilder().Append(name.Length).Append(':').Append(name).Append(location).Append(',').Append(index).ToString();
            SelectionBlock block = null;
            // The lock covers lookup and insertion together, so concurrent callers with the same
            // key get one shared block.
            lock (_blocks) {
                if (!_blocks.TryGetValue(key, out block)) {
                    block = new SelectionBlock(name, location, index);
                    _blocks.Add(key, block);
                }
            }
            return block;
        }

        public static SelectionFunction GetSelectedFunction(string assignmentName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation location) {
            // The caller's index is used both to find the block and in the FunctionId, and this
            // path never selects.
            return GetBlock(assignmentName, location, index).GetSelectedFunction(regularity, regular, index, false);
        }

        public static HighlightedFunction GetHighlightedFunction(string assignmentName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation location) {
            return GetBlock(assignmentName, location, index).GetHighlightedFunction(regularity, regular, index);
        }
    }
}
