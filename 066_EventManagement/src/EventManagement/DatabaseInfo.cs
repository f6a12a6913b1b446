/*
 * Maps a product type and a slot to an assigner output function and, when fired, sends On or Off
 * followed by Release through each EventAssignerControl it has registered. Build first tears down
 * the existing controls. When the product is nonzero, it then creates one control for the slot,
 * assigns it through Assigner.TheAssigner.AssignById and keeps it in a dictionary keyed by its
 * NetworkFunctionId. Destroy prepares each kept control for destruction and empties that
 * dictionary. Configuration comes from a MenuItemService memento or from
 * AfvEventDestinationSettingsValueEventArgs, and each sets the invert flag before UncheckForm
 * rebuilds on a change of product or slot. CreateMemento and CollateEventArgs write product, slot
 * and invert back out.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class DatabaseInfo : EventDestinationHost
    {
        #region Constants

        /// <summary>
        /// Prefix of each control's id string; the slot is appended, so slot 4 gives
        /// "AfvEventDestinationHost4".
        /// </summary>
        private const string c_afvDestinationHostId = "AfvEventDestinationHost";

        #endregion

        #region Internal Properties
        /// <summary>
        /// Fire device product type.
        /// </summary>    
        protected AssignerRegularity m_fireDevProduct;

        /// <summary>
        /// Fire device slot.
        /// </summary>
        protected int m_fireDevSlot;

        /// <summary>
        /// Whether the command on fire should be inverted.
        /// </summary>
        private bool m_invert;
        #endregion

        #region Private Members
        /// <summary>
        /// Controls assigned by the last Build; it is empty while the product is 0 and after
        /// Destroy, and Fire sends to every entry.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion

        #region Construction

        /// <summary>
        /// Create a new AfvEventDestinationHost.
        /// </summary>
        /// <param name="routingId">The routing Id of the instance - this is assigned by the EventManager.</param>
        /// <param name="uniqueId">The unique Id of the instance - this is assigned by the user.</param>
        public DatabaseInfo(int routingId, int uniqueId)
          : base(routingId, uniqueId)
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The product type of the card to fire.
        /// </summary>
        public AssignerRegularity CloseVector
        {
            get { return m_fireDevProduct; }
        }

        /// <summary>
        /// The slot of the card to fire.
        /// </summary>
        public int BuildSolution
        {
            get { return m_fireDevSlot; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Build the Destination.
        /// </summary>
        public override void Build()
        {
            // Releasing the old controls first stops controls for a previous product or slot from
            // staying assigned and receiving Fire's sends.
            Destroy();

            base.Build();

            // 0 is no assignments so don't build the assigner controls if the fire type is null
            if (m_fireDevProduct != (AssignerRegularity)0)
            {
                // The array holds only the slot, so the loop below runs once per Build.
                int[] fireGroups = { m_fireDevSlot };

                foreach (int groupID in fireGroups)
                {
                    // The slot is used as the group of the output function, with the product type
                    // taken from the current configuration.
                    NetworkFunctionId fID = new NetworkFunctionId("AFVFire", m_fireDevProduct, groupID, 0, AssignerFunctionLocation.OutputFunction);
                    // The control id joins the prefix, the slot and this host's routing ids, so
                    // each slot gets its own id string.
                    ControlId cID = new ControlId(c_afvDestinationHostId + groupID, AssignerRegularity.AFVCue, m_eventRoutingId, m_parentRoutingId);
                    EventAssignerControl fireButtonControl = new EventAssignerControl(cID);
                    Assigner.TheAssigner.AssignById(fireButtonControl, fID, AssignerFunctionLocation.OutputFunction);

                    // Kept so that Destroy can release the control and Fire can send through it.
                    m_assignerControls.Add(fID, fireButtonControl);
                }
            }
        }

        /// <summary>
        /// Destroy the Destination.
        /// </summary>
        public override void Destroy()
        {
            foreach (AssignerControl assignerControl in m_assignerControls.Values)
            {
                // Each control is prepared before the dictionary is cleared, because after Clear
                // they can no longer be reached from here.
                assignerControl.PrepareForDestroy();
            }

            m_assignerControls.Clear();

            base.Destroy();
        }

        public void UncheckForm(AssignerRegularity product, int slot)
        {
            // The invert flag is not part of this check; a change to invert alone causes no
            // rebuild, and Fire picks it up because it reads the flag on every call.
            if (m_fireDevProduct != product || m_fireDevSlot != slot)
            {
                m_fireDevSlot = slot;
                m_fireDevProduct = product;
                Build();
            }
        }
        #endregion

        #region Protected Methods

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            if (memento is MenuItemService)
            {
                var afvm = memento as MenuItemService;
                // The flag is stored even when product and slot are unchanged and UncheckForm does
                // nothing.
                m_invert = afvm.CleanTeltanex;
                UncheckForm(afvm.OrderMenu, afvm.BatchBuildGroup);
            }
        }

        /// <summary>
        /// Takes an EventModuleSettingsValueEventArgs and uses it's data
        /// to configure this instance.
        /// </summary>
        /// <param name="args"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            // Settings of any other type are ignored and the configuration is left as it was.
            if (args is AfvEventDestinationSettingsValueEventArgs)
            {
                var evs = args as AfvEventDestinationSettingsValueEventArgs;
                m_invert = evs.Inverted;
                UncheckForm(evs.Regularity, evs.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Arguments follow the MenuItemService constructor order of product, slot and invert,
            // which map to proto members 1, 2 and 3.
            return new MenuItemService(m_eventRoutingId, m_parentRoutingId, m_fireDevProduct, m_fireDevSlot, m_invert);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            var evs = new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_fireDevProduct, m_fireDevSlot, m_invert);
            return evs;
        }

        /// <summary>
        /// Fire the Destination.
        /// </summary>
        protected override void Fire()
        {
            // A status that is not a BoolValueEventArgs sends nothing to the controls.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool fire = (CurrentStatus as BoolValueEventArgs).BoolValue;
                // Example: a true status with invert set sends Off, and a false status sends On.
                if (m_invert) fire = !fire;

                foreach (var assignerControl in m_assignerControls)
                {
                    // Each control gets On or Off followed by Release; with product 0 there are no
                    // controls, so nothing is sent.
                    assignerControl.Value.Send(fire ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    assignerControl.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }

        #endregion

        #region Serializable Class
        /// <summary>
        /// Serialized with protobuf-net; the empty constructor lets it create an instance before
        /// filling the readonly fields.
        /// </summary>
        [ProtoContract]
        public class MenuItemService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_ftype;

            [ProtoMember(2)]
            private readonly int m_fslot;

            [ProtoMember(3)]
            private readonly bool m_invert;

            public MenuItemService()
            { }

            public MenuItemService(int routingId, int uniqueId, AssignerRegularity fireType, int fireSlot, bool invert)
              : base(routingId, uniqueId)
            {
                m_ftype = fireType;
                m_fslot = fireSlot;
                m_invert = invert;
            }

            public AssignerRegularity OrderMenu
            {
                get { return m_ftype; }
            }

            public int BatchBuildGroup
            {
                get { return m_fslot; }
            }

            public bool CleanTeltanex
            {
                get { return m_invert; }
            }
        }

        #endregion

    }
}
