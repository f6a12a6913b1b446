using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA;

namespace GraphicsAssigner
{
    /// <summary>
    /// Base for the soft key assignment store. Function and name tables are read and written under
    /// syncRoot, and the view lists under the slotViews dictionary itself.
    /// </summary>
    public abstract class SoftKeyAssignmentsBase
    {
        // Slot views registered for each soft key group
        protected readonly Dictionary<SoftKeyGroupId, List<ISoftKeySlotView>> slotViews;
        // Lock guarding the function and name tables
        public readonly object syncRoot;
        // Set whenever an assignment or a name changes
        protected bool isModified;
        // Function assigned to each group and slot
        protected Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> assignedFunctions;
        // Soft key groups available on this console family
        protected static readonly SoftKeyGroupId[] supportedGroups =
            Options.Options.IsLiveFamily
                ? new[] {SoftKeyGroupId.MuteUser, SoftKeyGroupId.Menu}
                : (Options.Options.IsBroadcastFamily
                    ? new[] {SoftKeyGroupId.ControlUser, SoftKeyGroupId.MasterUser}
                    : new SoftKeyGroupId[] {});
        // Names given by the user to each group and slot
        protected Dictionary<Tuple<SoftKeyGroupId, int>, string> customNames;
        // Labels shown for slots instead of their number
        protected Dictionary<Tuple<SoftKeyGroupId, int>, string> slotLabels;
        /// <summary>
        /// Slot numbers start at 1, so Live has slots 1 to 10 and BcastFunction has 1 to 4. Only
        /// groups listed here get controls registered.
        /// </summary>
        protected static readonly Dictionary<SoftKeyGroupId, List<int>> slotIndices = new Dictionary<SoftKeyGroupId, List<int>>()
        {
            {SoftKeyGroupId.MuteUser, Enumerable.Range(1, 10).ToList()},
            {SoftKeyGroupId.Menu, Enumerable.Range(1, 10).ToList()},
            {SoftKeyGroupId.ControlUser, Enumerable.Range(1, 4).ToList()},
            {SoftKeyGroupId.MasterUser, Enumerable.Range(1, 5).ToList()},
        };

        protected SoftKeyAssignmentsBase()
        {
            // Only supported groups get a view list, so indexing slotViews with any other group
            // throws KeyNotFoundException.
            this.slotViews = supportedGroups.ToDictionary(n => n, n => new List<ISoftKeySlotView>());
            this.assignedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>();
            this.syncRoot = new object();
            this.customNames = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();
            this.slotLabels = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();
        }

        // Returns the user name of a slot, or an empty string
        public string GetCustomName(SoftKeyGroupId groupId, int index)
        {
            var key = Tuple.Create(groupId, index);
            string name;
            lock (this.syncRoot)
            {
                // A slot with no user name yields an empty string, never null.
                name = customNames.ContainsKey(key) ? customNames[key] : "";
            }
            return name;
        }

        // Returns the function assigned to a slot, or null
        public SoftKeyFunctionMenuItem GetFunction(SoftKeyGroupId groupId, int index)
        {
            var key = Tuple.Create(groupId, index);
            SoftKeyFunctionMenuItem function;
            lock (this.syncRoot)
            {
                function = assignedFunctions.ContainsKey(key) ? assignedFunctions[key] : null;
            }
            return function;
        }

		// Returns the text a slot shows for the given function
        public string GetDisplayName(SoftKeyGroupId groupId, int index, SoftKeyFunctionMenuItem function)
        {
            // An empty slot shows nothing
            if (function == null)
                return string.Empty;

            var key = Tuple.Create(groupId, index);
            string name;
            lock (this.syncRoot)
            {
                // A user name wins over the name built from the function
                if (!customNames.TryGetValue(key, out name))
                {
                    // With no user name, the name is built from the function. An empty user name
                    // also falls through to the built name below.
                    name = BuildDisplayName(function);
                }
                else if (name.Equals(""))
                {
                    name = BuildDisplayName(function);
                }
            }

            // Live consoles fall back to fixed names for some functions
            if (Options.Options.IsLiveFamily && name.Equals(""))
            {
                name = GetDefaultLiveName(function);
            }

            return name;
        }

        // Returns the fixed name of a live console function, or an empty string
        private string GetDefaultLiveName(SoftKeyFunctionMenuItem function)
        {
            var name = function.Name;
            var regular = function.Regular;

            // Tap tempo of racks 1 to 6
            for (var i = 1; i <= 6; i++)
            {
                // Only tap tempo with a regular of 1 to 6 gets a rack name. For example, regular 3
                // gives "Rack 3 Tap Tempo", while regular 7 gets no name.
                if (name.Equals("TapTempoFunction.TempoDelay") && regular == i)
                {
                    return "Rack " + i + " Tap Tempo";
                }
            }

            // Screen pages
            switch (name)
            {
                case "ScreenPageRootItem.Automation":
                    return "Automation";
                case "ScreenPageRootItem.Overview":
                    return "Overview";
                case "ScreenPageRootItem.Effects":
                    return "Effects";
                case "ScreenPageRootItem.Matrix":
                    return "Matrix";
            }

            return "";
        }

        // How the display name of a function is built
        private enum DisplayStyle
        {
            Plain,
            WithContext,
            Fire,
            Event,
            Effect
        };

        // Picks the display style for a function
        private DisplayStyle GetDisplayStyle(SoftKeyFunctionMenuItem function)
        {
            // The regularity decides the style before the context text is checked, so these three
            // styles show the context even when it is empty.
            if (function.Regularity == AssignerRegularity.NotSet)
            {
                return DisplayStyle.Fire;
            }
            else if (function.Regularity == AssignerRegularity.PerEvent)
            {
                return DisplayStyle.Event;
            }
            else if (function.Regularity == AssignerRegularity.NotSet)
            {
                return DisplayStyle.Effect;
            }
            // Any other function shows its context when it has one
            else
            {
                if (!string.IsNullOrEmpty(function.ContextDisplay))
                    return DisplayStyle.WithContext;
                return DisplayStyle.Plain;
            }
        }

        // Builds the display name of a function from its style
        private string BuildDisplayName(SoftKeyFunctionMenuItem function)
        {
            switch (GetDisplayStyle(function))
            {
                case DisplayStyle.Plain:
                    return function.DisplayName;
                case DisplayStyle.WithContext:
                    return function.ContextDisplay + " " + function.DisplayName;
                case DisplayStyle.Fire:
                    return function.ContextDisplay + " Fire";
                case DisplayStyle.Event:
                    return function.ContextDisplay + " Event";
                case DisplayStyle.Effect:
                    // For example, context "Reverb" and name "Mix" give "FX: Reverb Mix".
                    return "FX: " + function.ContextDisplay + " " + function.DisplayName;
                default:
                    return "";
            }
        }

        // Returns the label of a slot, or its number when it has none
        public string GetSlotLabel(SoftKeyGroupId groupId, int index)
        {
            var key = Tuple.Create(groupId, index);
            // This read is not under syncRoot. With no label, the slot number is formatted with
            // invariant culture, so slot 10 shows "10".
            return slotLabels.ContainsKey(key) ? slotLabels[key] : index.ToString(CultureInfo.InvariantCulture);
        }

        // Clears the slots of every view of a group
        protected void ClearViews(SoftKeyGroupId groupId)
        {
            lock(this.slotViews)
                foreach (var view in slotViews[groupId])
                {
                    view.ClearSlots();
                }
        }

        // Sends every assignment of a group to its views again
        protected void RefreshGroup(SoftKeyGroupId groupId)
        {
            // Clearing happens first, so slots with no assignment stay blank after the refresh.
            ClearViews(groupId); 

            lock (this.syncRoot)
            {
                foreach (var keyPair in assignedFunctions.Where(n => n.Key.Item1 == groupId))
                {
                    var regular = keyPair.Key.Item2;
                    var function = keyPair.Value;

                    // GetDisplayName takes syncRoot again while it is already held. This works
                    // because Monitor locks are reentrant on the same thread.
                    var displayName = GetDisplayName(groupId, regular, function);

                    // The slotViews lock is taken inside syncRoot here. Code that takes them in
                    // the opposite order could deadlock.
                    lock (this.slotViews)
                    {
                        if (slotViews.ContainsKey(groupId))
                            foreach (var view in slotViews[groupId])
                            {
                                view.SetSlotFunction(regular, function.GetFunctionId(), true);
                                view.SetSlotName(regular, displayName);
                            }
                    }
                }
            }
        }

        // Sets or clears the user name of a slot and updates the views
        public virtual void RenameFunctionSlot(SoftKeyGroupId groupId, int index, string newName)
        {
            var key = Tuple.Create(groupId, index);
            SoftKeyFunctionMenuItem function;

            lock (this.syncRoot)
            {
                // A null name removes the user name, but an empty string is stored and still lets
                // the built name show.
                if (newName != null)
                    customNames[key] = newName;
                else
                    customNames.Remove(key);

                assignedFunctions.TryGetValue(key, out function);
            }

            // The flag is set even when the name did not change.
            isModified = true;

            var displayName = GetDisplayName(groupId, index, function);
            lock (this.slotViews)
                foreach (var view in slotViews[groupId])
                {
                    // A slot with no function gets null here, and GetDisplayName turns that into
                    // an empty name.
                    view.SetSlotName(index, displayName);
                }
        }

        // Registers a view for a group and sends it the current assignments
        public void AddView(SoftKeyGroupId groupId, ISoftKeySlotView view)
        {
            lock(this.slotViews)
                slotViews[groupId].Add(view);
            // Every view of the group is cleared and refilled, not only the new one.
            RefreshGroup(groupId);
        }

        // Assigns or clears the function of a slot and updates the views
        public virtual void ReplaceFunction(SoftKeyGroupId groupId, int index, SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true)
        {
            Tuple<SoftKeyGroupId, int> key;

            lock (this.syncRoot)
            {
                key = Tuple.Create(groupId, index);

                if (functionMenuItem != null)
                {
                    assignedFunctions[key] = functionMenuItem;
                }
                else
                {
                    // A cleared slot also loses its user name
                    assignedFunctions.Remove(key);
                    // Clearing the user name here means that assigning a new function later starts
                    // from the built name.
                    customNames.Remove(key);
                }
            }

            isModified = true;

            var displayName = GetDisplayName(groupId, index, functionMenuItem);
            lock (this.slotViews)
                foreach (var view in slotViews[groupId])
                {
                    if (functionMenuItem == null)
                        view.SetSlotFunction(index, null, reapplyFunctions);
                    else
                        view.SetSlotFunction(index, functionMenuItem.GetFunctionId(), reapplyFunctions);
                    // GetDisplayName returns an empty string for a null function, so a cleared
                    // slot shows no name.
                    view.SetSlotName(index, displayName, reapplyFunctions);
                }
        }
    }
}
