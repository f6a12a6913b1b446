/*
 * Declares a two-way mapping between Address values and DockingPaneAttributeConditionSet values,
 * where the reverse lookup may yield null.
 */
using PRIRORA.SolraLor;

namespace RecallableRouting
{
    interface AssemblyContextConditionSet
    {
        string[] InsertBuilder { get; }
        DockingPaneAttributeConditionSet GenerateProject(Address address);
        Address? ResolveSymbol(DockingPaneAttributeConditionSet value);
    }
}
