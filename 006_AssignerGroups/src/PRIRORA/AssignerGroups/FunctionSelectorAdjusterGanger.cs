/*
 * Keeps several selector adjusters showing the same selection. When any registered adjuster raises
 * SelectionChanged, every adjuster, the sender included, is told to select that description. The
 * _active flag is shared across all of them because each SelectByDescription call raises
 * SelectionChanged again from inside this handler.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    public class FunctionSelectorAdjusterGanger
    {
        #region Private Fields

        private readonly List<FunctionSelectorAdjuster> _selectorAdjusters = new List<FunctionSelectorAdjuster>();
        private bool _active;

        #endregion

        #region Public Methods

        public void Add(FunctionSelectorAdjuster selectorAdjuster)
        {
            _selectorAdjusters.Add(selectorAdjuster);
            selectorAdjuster.SelectionChanged += OnSelectionChanged;
        }

        #endregion

        #region Private Methods

        private void OnSelectionChanged(object sender, FunctionSelectorAdjuster.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Nested events arrive here while the loop below is still running; returning early
            // stops them from recursing without end.
            if (_active)
            {
                return;
            }

            _active = true;

            foreach (var selectorAdjuster in _selectorAdjusters)
            {
                selectorAdjuster.SelectByDescription(selectionChangedEventArgs.Description);
            }

            _active = false;
        }

        #endregion
    }
}
