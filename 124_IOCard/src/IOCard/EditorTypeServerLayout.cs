/*
 * Constructor-only class: for every card hosted by the given layout it passes the first enumerator
 * to RegisterReference and the second to EnableVector. The same two enumerator objects go to every
 * card, in that order.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using System.Collections.Generic;

    public sealed class EditorTypeServerLayout
    {
        public EditorTypeServerLayout(PartitionAttributeServerLayout nextPropStore, IEnumerator<MenuContextServerLayout> syncObjectCache, IEnumerator<MenuContextServerLayout> activeManager)
        {
            foreach (TextFileTokenServerLayout layout in nextPropStore.HostedIOCards)
            {
                layout.RegisterReference(syncObjectCache);
                layout.EnableVector(activeManager);
            }
        }
    }
}
