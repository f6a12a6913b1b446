using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Function menu item branch view factory for automation by Event index.
    /// </summary>
    internal class PaneProviderActivityService : DriveActivityService
    {
        /// <summary>
        /// Owns its own label source, so each instance of this service builds its own Assigner
        /// control once TestOptions is called.
        /// </summary>
        private readonly DockingPaneTreeActivityService labelSource;
        private MenuListNode eventSelectBranch = null;
        private readonly object syncRoot = new object();

        // ------------------------------ Ctor -------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public PaneProviderActivityService()
        {
            labelSource = new DockingPaneTreeActivityService();
            // Subscribing here means label updates invalidate the cached branch even before the
            // first fetch is started.
            labelSource.logCount += OnLabelsChanged;
        }

        // ------------------------------ Properties ------------------------------

        /// <summary>
        /// A menu branch displaying the user's event list.
        /// </summary>
        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (syncRoot)
                {
                    // Initialize the root Event Select branch if necessary
                    if (eventSelectBranch == null)
                    {
                        // With no labels yet, QuoteGroup leaves the branch null, so this getter
                        // returns null until the event list has arrived.
                        QuoteGroup();
                    }
                    // Always return the pre-made Event Select branch
                    return eventSelectBranch;
                }
            }
        }

        // ------------------------------ Methods ------------------------------

        // Respond to event that Event order changed to rebuild event branch
        private void OnLabelsChanged(object sender, EventArgs e)
        {
            // Dropping the cached branch makes the next EventSelectBranch read rebuild it from the
            // current labels; this runs on the Assigner thread, so it takes syncRoot.
            lock (syncRoot)
            {
                eventSelectBranch = null;
            }
            RaiseDisplayUpdate();
        }

        // Start the Event list fetch process, which will result in a callback on some other thread.
        public void TestOptions()
        {
            labelSource.LoadActivity();
        }

        // On the UI thread, this updates (or initializes) the Event Select items collection.
        // This happens when we got a new event list from the CONSOLE (e.g., on connection).
        public void QuoteGroup()
        {
            var allLabels = labelSource.AllLabels;
            lock (syncRoot)
            if (allLabels != null && allLabels.Count > 0)
            {
                // The Event Select menu branch
                if (eventSelectBranch == null)
                {
                    eventSelectBranch = FormatToolbox("Event Select");
                }

                // Loop out to update the collection of event function items
                foreach (var label in allLabels)
                {
                    bool found = false;
                    // See if the corresponding softkey exists already
                    var existing = eventSelectBranch.FindMenuItemWithRegular(label.Key);
                    if (existing != null)
                    {
                        // Update the display name of the existing softkey
                        existing.DisplayName = label.Value;
                        found = true;
                    }
                    if (!found)
                    {
                        // Doesn't exist yet; do initial build of the corresponding softkey
                        eventSelectBranch.AddChild(new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(label.Value, "TriggerEvent", AssignerRegularity.DestinationCommon,
                                label.Key, 0, AssignerFunctionLocation.Event, false, label.Value)));
                    }
                }
                // Now arrange list of event functions to create columns with max of 12 items each
                eventSelectBranch = eventSelectBranch.FragmentNodeItems(12);
            }
        }

        // Event to notify parent that a display update to event label buttons is ready
        public event EventHandler currentFilter;

        // Event invocation helper
        private void RaiseDisplayUpdate()
        {
            currentFilter?.Invoke(this, EventArgs.Empty);
        }
    }
}
