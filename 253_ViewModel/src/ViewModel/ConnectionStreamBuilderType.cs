/*
 * Keeps a table of event names keyed by routing id and turns it into an "Event Select" menu of
 * trigger-event soft keys. AspectTableBuilderType registers one event assigner control when
 * AllocateTemplate is called. Whenever that control reports an event list, it replaces the table
 * and raises activeQuery. ConnectionStreamBuilderType listens to that, drops its cached branch and
 * raises its own activeQuery. The next read of EventSelectBranch rebuilds the branch through
 * ToggleControl. EnableAction has to be called for any names to arrive, and calling it a second
 * time throws.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class AspectTableBuilderType
    {

        /// <summary>
        /// Maps each event's RoutingId to its Name. AllLabels returns this same instance rather
        /// than a copy, so readers see later refills and can also modify it.
        /// </summary>
        private readonly Dictionary<int, string> labels = new Dictionary<int, string>();

        public Dictionary<int, string> AllLabels { get { return this.labels; } }

        /// <summary>
        /// Set only after AssignById returns, so if registration throws, AllocateTemplate can be
        /// called again.
        /// </summary>
        private bool controlsBuilt;
        public void AllocateTemplate()
        {
            if (this.controlsBuilt)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            var eventManagerUserKeysControl = new PRIRORA.AssignerLib.EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.SingleControllerInterface, 0, 0);
            eventManagerUserKeysControl.DisplayChanged += EventManagerUserKeys;
            var eventManagerFunctionId = new FunctionId("EventManagerUserKeys", AssignerRegularity.SingleControllerInterface, 0, 0);

            // Tell the assigner to assign us.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(eventManagerUserKeysControl, eventManagerFunctionId, AssignerFunctionLocation.EveryWhere);

            this.controlsBuilt = true;
        }

        /// <summary>
        /// Only EventListValueEventArgs payloads are handled; any other argument type is ignored
        /// and no change is reported. The table is cleared before it is refilled, so events missing
        /// from the new list disappear, and if two events share a RoutingId the later name wins.
        /// </summary>
        private void EventManagerUserKeys(object cmdOk, ValueEventArgs evArgs)
        {
            if (evArgs is EventListValueEventArgs vArg)
            {
                this.labels.Clear();

                foreach (var e in vArg.EventList)
                {
                    this.labels[e.RoutingId] = e.Name;
                }
                OnMenuItemsChanged();
            }
        }

        public event EventHandler activeQuery;

        private void OnMenuItemsChanged()
        {
            EventHandler handler = this.activeQuery;
            handler?.Invoke(this, EventArgs.Empty);
        }

    }

    internal class ConnectionStreamBuilderType : MenuProviderBuilderType
    {
        private readonly AspectTableBuilderType eventManager;
        private MenuListNode eventSelectBranch;

        public ConnectionStreamBuilderType()
        {
            this.eventManager = new AspectTableBuilderType();
            this.eventManager.activeQuery += this.HandleEventUsersChanged;
        }

        /// <summary>
        /// Builds the branch on first read after a reset; stays null while the table is empty,
        /// because ToggleControl then creates nothing.
        /// </summary>
        public MenuListNode EventSelectBranch
        {
            get
            {
                if (this.eventSelectBranch == null)
                {
                    this.ToggleControl();
                }
                return this.eventSelectBranch;
            }
        }

        /// <summary>
        /// Discarding the cached branch makes the next EventSelectBranch read build it again from
        /// the refreshed table before listeners query it.
        /// </summary>
        private void HandleEventUsersChanged(object sender, EventArgs e)
        {
            this.eventSelectBranch = null;
            OnMenuItemsChanged();
        }

        public void EnableAction()
        {
            this.eventManager.AllocateTemplate();
        }

        public void ToggleControl()
        {
            var users = this.eventManager.AllLabels;
            // An empty table leaves eventSelectBranch unchanged, including null.
            if (users != null && users.Count > 0)
            {
                if (this.eventSelectBranch == null)
                {
                    this.eventSelectBranch = MenuProviderBuilderType.SortCondition("Event Select");
                }

                foreach (var user in users)
                {
                    var found = false;

                    // allow for display name changes  
                    var existingMenuItem = this.eventSelectBranch.FindMenuItemWithRegular(user.Key);
                    // Matching by routing id lets a renamed event update its existing item instead
                    // of adding a second one.
                    if (existingMenuItem != null)
                    {
                        existingMenuItem.DisplayName = user.Value;
                        found = true;
                    }

                    if (!found)
                    {
                        this.eventSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(user.Value,
                            "TriggerEvent",
                            AssignerRegularity.EventManager,
                            user.Key, 0, AssignerFunctionLocation.EveryWhere, false, user.Value,"")));
                    }
                }

                // The node returned by FragmentNodeItems, given the 12 limit, replaces the branch,
                // so later reads and updates work on that returned node.
                this.eventSelectBranch = this.eventSelectBranch.FragmentNodeItems(PathTreeBuilderType.AssignMoreTolerefMaximumDestinations);
            }
        }

        public event EventHandler activeQuery;

        private void OnMenuItemsChanged()
        {
            EventHandler handler = this.activeQuery;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
