/*
 * Defines an assigner function that passes its name, regularity, regular value, index and event
 * manager to the base class, always displayed as input.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

using PRIRORA.EventManagement;


namespace EventManagement
{
    internal class AssemblySiteDirectoryManager : EventManagerAssignerFunction
    {
        public AssemblySiteDirectoryManager(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.Input, eventManager)
        {
        }
    }
}
