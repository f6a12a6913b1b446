/*
 * Assigner function shown as event list actions that forwards only cue-action inputs to the
 * EventManager, passing itself along with the message; any other input is ignored.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    public class IconAttributeRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public IconAttributeRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtListActions, eventManager)
        {

        }

        #endregion

        #region Overrides of AssignerFunction

        protected override void Input(ValueEventArgs e)
        {
            // The type test comes before the as cast, so the message passed on is never null.
            if (e is EventCueActionValueEventArgs)
                childWrapper.SearchSolutionAndTestStream(this, e as EventCueActionValueEventArgs);
        }

        #endregion
    }
}
