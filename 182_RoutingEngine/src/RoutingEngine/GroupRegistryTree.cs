/*
 * Registers a sequence of items on one terminal, giving each item its own slot number counted up
 * from firstSlot. The resulting token-to-item map goes to the set's LoadControl in a single call.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
    public static class GroupRegistryTree
    {
        public static void ConnectWindow<T>(this ConnectionSetRegistryTree<T> set,
                                       Terminal terminal,
                                       IEnumerable<T> items,
                                       uint firstSlot = 0)
        {
            // Slots start one after firstSlot: with firstSlot 4 and three items, they get slots 5,
            // 6 and 7.
            SelectionDictionaryRegistryTree<T, short> CreateEntry(T item, int index) => new SelectionDictionaryRegistryTree<T, short>(item,
                                                                                    (short)(firstSlot + index + 1));
            ControlTokenRegistryTree CreateToken(SelectionDictionaryRegistryTree<T, short> entry) => new ControlTokenRegistryTree(
                                                                   terminal,
                                                                   entry.terminalSlotNumber);

            // ToDictionary enumerates items once and throws if two tokens compare equal.
            var entries =
                items.Select(CreateEntry).ToDictionary(CreateToken,
                                                                 GetItem<T>);
            set.LoadControl(entries);
        }

        private static T GetItem<T>(SelectionDictionaryRegistryTree<T, short> entry)
        {
            return entry.objectToAssign;
        }
    }
}
