/*
 * An assigner function bound to an event manager and displayed as a mix fader gain; its Input
 * override does nothing with incoming values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    class DirectoryEditorDatabaseEditor : EventManagerAssignerFunction
    {
        public DirectoryEditorDatabaseEditor(string name,
            AssignerRegularity regularity, int number, int index, EventManager manager) 
            : base(name, regularity, number, index, DisplayAs.MixFaderGain, manager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
