/*
 * Assigner function for the event manager. It passes name, regularity, range and a fixed DisplayAs
 * value cast from 77 to its base.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.EventManagement;

namespace PRIRORA.EventManagement
{
    class ServerCollectionEditorSerializer : EventManagerAssignerFunction
    {
        public ServerCollectionEditorSerializer(string name, AssignerRegularity regularity, int minimum, int maximum, EventManager manager)
            : base(name, regularity, minimum, maximum, (DisplayAs)77, manager) { }

        /// <summary>
        /// The body is empty, so values delivered through Input trigger nothing in this class.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
