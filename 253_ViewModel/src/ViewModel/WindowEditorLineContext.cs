using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.Messaging;
using Events = PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    /// <summary>
    /// Currently the event allocation control does *not* assign itself to a function,
    /// we almost certainly need to do this in some way, perhaps no one will care though (This is a hardware specific function that almost has nothing to do
    /// with the intention of the Assigner). Read actions - no worries, the list of interested parties administrated by the Assigner is also the
    /// list of notification recipients upon receipt of a read action.
    /// </summary>
    sealed class WindowEditorLineContext
    {
        /// <summary>
        /// Set after the first build so a second SortStore call throws instead of registering a
        /// second control.
        /// </summary>
        bool captionID = false;

        private readonly Dictionary<int, string> firstAddress = new Dictionary<int, string>();
        public event EventHandler rootLog;

        /// <summary>
        /// Returns the live dictionary, not a copy; it is cleared and refilled on every event list
        /// update.
        /// </summary>
        public Dictionary<int, string> AllLabels { get { return firstAddress; } }

        /// <summary>
        /// Registers the user-keys event control with the Assigner so the event list and its name
        /// changes reach DisconnectEditor; may only run once.
        /// </summary>
        public void SortStore()
        {
            if (captionID)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            EventAssignerControl usernModule =
                new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.Console, 0, 0);
            // The handler is attached before AssignById, so an update sent during assignment is
            // not missed.
            usernModule.DisplayChanged += DisconnectEditor;
            FunctionId usernId = new FunctionId("EventManagerUserKeys", AssignerRegularity.Console, 0, 0);
            Assigner.TheAssigner.AssignById(usernModule, usernId,
                AssignerFunctionLocation.EventEditor);

            captionID = true;
        }

        private void DisconnectEditor(object captionID, ValueEventArgs firstAddress)
        {
            Events.EventListValueEventArgs eventDatumEvent = firstAddress as Events.EventListValueEventArgs;

            if (eventDatumEvent != null)
            {
                // A full list replaces the labels, so events missing from the new list drop out.
                this.firstAddress.Clear();

                foreach (Events.EventValueEventArgs miscEvent in eventDatumEvent.EventList)
                {
                    // Keyed by routing id; a repeated id keeps the last name.
                    this.firstAddress[miscEvent.RoutingId] = miscEvent.Name;
                }
                // Fires only for a full event list; other value types are ignored.
                BatchBuildServer();
            }
        }

        private void BatchBuildServer()
        {
            EventHandler handler = rootLog;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
