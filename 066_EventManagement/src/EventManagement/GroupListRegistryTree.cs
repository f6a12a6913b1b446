/*
 * Assigner function shown as an event list display that hands each non-null input to a delegate
 * given at construction, rather than calling the EventManager itself.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    public class GroupListRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors
        
        public GroupListRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager, Action<ValueEventArgs> handler)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtListDisplay, eventManager)
        {
            inputHandler = handler;
        }

        #endregion

        #region Overrides of AssignerFunction

        protected override void Input(ValueEventArgs e)
        {
            // Null inputs are dropped, so the handler never receives null.
            if (e != null)
                inputHandler.Invoke(e);
        }

        #endregion

        private readonly Action<ValueEventArgs> inputHandler;
    }
}
