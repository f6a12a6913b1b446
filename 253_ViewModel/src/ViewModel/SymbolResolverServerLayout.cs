using System;
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{

    /// <summary>
    /// Responsible for building list of events on event select page
    /// </summary>
    internal class SymbolResolverServerLayout : TeltanexSerializerServerLayout
    {
        #region Fields

        readonly ProcessCollectionServerLayout _processManager;
        private SoftKeyFunctionMenuNode _eventSelectBranch;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolResolverServerLayout"/> class.
        /// </summary>
        public SymbolResolverServerLayout()
        {
            _processManager = new ProcessCollectionServerLayout();
            // Subscribed in the constructor, so label changes arrive as soon as ClearMenu starts
            // listening.
            _processManager.activeManager += handleLabelsChanged;
        }
        #endregion


        #region properties
        public SoftKeyFunctionMenuNode EventSelectBranch
        {
            get
            {
                // This can still return null when no labels have arrived yet, because SaveMenu
                // builds nothing while the label set is empty.
                if (_eventSelectBranch == null)
                {
                    SaveMenu();
                }
                return _eventSelectBranch;
            }
        }
        #endregion

        /// <summary>
        /// Runs when <see cref="_processManager"/> raises <see cref="ProcessCollectionServerLayout.activeManager"/>
        /// to rebuild <see cref="_eventSelectBranch"/> and hence buttons
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void handleLabelsChanged(object sender, EventArgs e)
        {
            // Clearing the cached branch makes the next EventSelectBranch read rebuild it from the
            // current labels.
            _eventSelectBranch = null;
            raiseBranchChanged();
        }
        /// <summary>
        /// Creates a local listening instance in <see cref="_processManager"/> to start helper receiving events
        /// </summary>
        public void ClearMenu()
        {
            _processManager.DeployIcon();
        }
        /// <summary>
        /// Updates the <see cref="_eventSelectBranch"/> label names from the labels held by <see cref="_processManager"/>
        /// </summary>
        public void SaveMenu()
        {
            Dictionary<int, string> allLabels = _processManager.AllLabels;
            // With no labels the branch is left as it is, which can be null.
            if (allLabels != null && allLabels.Count > 0)
            {
                if (_eventSelectBranch == null)
                {
                    _eventSelectBranch = FormatDialog("Event Select");
                }
                foreach (var labelPair in allLabels)
                {
                    var commandExists = false;
                    // Items are matched by routing id, so a renamed event keeps its button and
                    // only its display name changes.
                    var lastItem = _eventSelectBranch.FindMenuItemWithRegular(labelPair.Key);
                    if (lastItem != null)
                    {
                        lastItem.DisplayName = labelPair.Value;
                        commandExists = true;
                    }

                    if (!commandExists)
                    {
                        _eventSelectBranch.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                                                                                    labelPair.Value, "TriggerEvent",
                                                                                    AssignerRegularity.Event,
                                                                                    labelPair.Key, 0,
                                                                                    AssignerFunctionLocation.BigButtonGrid,
                                                                                    false,
                                                                                    labelPair.Value)));
                    }
                }
                // Split into pages of 12 children. The branch field is replaced with the paged
                // result.
                _eventSelectBranch = _eventSelectBranch.FragmentNodeItems(12);
            }
        }

        /// <summary>
        /// Event raised when the event labels change and the event select page must be rebuilt
        /// </summary>
        public event EventHandler firstName
        {
            // Lock-free add and remove through CompareExchange retries.
            add
            {
                EventHandler current = this._branchChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var combined = (EventHandler)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._branchChanged, combined, original);
                } while (current != original);
            }
            remove
            {
                EventHandler current = this._branchChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var removed = (EventHandler)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._branchChanged, removed, original);
                } while (current != original);
            }
        }
        private EventHandler _branchChanged;
 
        private void raiseBranchChanged()
        {
            var handler = _branchChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

    }
}
