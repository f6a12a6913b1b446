using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides extension members of <see cref="OptionsAttributeServerLayout"/> for IO device parameter tuples.
    /// </summary>
    public static class EditorTreeServerLayout
    {
        /// <summary>
        /// Gets the IO slot collection with a specific name or returns <see langword="null"/>.
        /// </summary>
        /// <param name="settings">
        /// The settings collection to search the IO slot collection within.
        /// </param>
        /// <param name="name">
        /// The name to search for within the specified <paramref name="settings"/>.
        /// </param>
        /// <returns>
        /// If the IO slot collection was found, the collection with matching <paramref name="name"/>; otherwise, <see langword="null"/>.
        /// </returns>
        public static PluginTypeServerLayout SearchPartition(this OptionsAttributeServerLayout settings,
            string name)
        {
            // Names are compared by exact, case-sensitive Equals; a null name throws here.
            return
                settings.DeviceIOCollections.FirstOrDefault(collection => name.Equals(collection.CheckMenuItem));
        }

        internal static IEnumerable<MenuContextServerLayout> DeployIcon(this OptionsAttributeServerLayout settings,
            string name, PluginTypeServerLayout.IoSlotId ioSlotId)
        {
            var collection = settings.SearchPartition(name);

            if (collection != null)
            {
                var slots = collection.PrintStub(ioSlotId);

                // A null slot list is normalized to empty so callers can always enumerate.
                return slots ?? Enumerable.Empty<MenuContextServerLayout>();
            }

            return Enumerable.Empty<MenuContextServerLayout>();
        }

        internal static MenuContextServerLayout[] PrintStub(this PluginTypeServerLayout collection,
            PluginTypeServerLayout.IoSlotId ioSlotId)
        {
            switch (ioSlotId)
            {
                case PluginTypeServerLayout.IoSlotId.Input:
                    return collection.NavigateDialog.ToArray();
                case PluginTypeServerLayout.IoSlotId.Output:
                    return collection.CopyEmulator.ToArray();
                default:
                    // Only Input and Output are valid; any other value throws rather than
                    // returning nothing.
                    throw new ArgumentOutOfRangeException("ioSlotId");
            }
        }

        internal static MenuContextServerLayout DeployIcon(this OptionsAttributeServerLayout settings,
            string name, PluginTypeServerLayout.IoSlotId ioSlotId, int number)
        {
            var collection = settings.SearchPartition(name);

            if (collection != null)
            {
                var slots = collection.PrintStub(ioSlotId);

                if (slots != null)
                {
                    // Slot numbers are 1-based: number 1 maps to index 0, and 0 or anything past
                    // the end yields null.
                    var index = number - 1;

                    return index < 0 || slots.Length <= index ? null : slots[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all of the IO slots defined in the settings collection.
        /// </summary>
        /// <param name="settings">
        /// The settings collection to get the IO slots from.
        /// </param>
        /// <returns>
        /// The enumeration of all of the IO slots defined in the settings collection.
        /// </returns>
        public static IEnumerable<MenuContextServerLayout> DisconnectAspect(this OptionsAttributeServerLayout settings)
        {
            // Each collection contributes its input slots first, then its output slots.
            return settings.DeviceIOCollections.SelectMany<PluginTypeServerLayout, MenuContextServerLayout>(GetSlots);
        }

        /// <summary>
        /// Gets the parameters of all the events in an IO slot.
        /// </summary>
        /// <param name="slot">
        /// The IO slot to get the parameters from.
        /// </param>
        /// <returns>
        /// A new parameter enumeration containing the paramters of the events in the IO slot.
        /// </returns>
        public static ToolbarTypeServerLayout<Parameter> QuoteReference(this MenuContextServerLayout slot)
        {
            var events = slot.ViewForm;

            // Events without a usable parameter may be dropped by LoadPage before the array is
            // made.
            return
                new ToolbarTypeServerLayout<Parameter>(events.Select<GroupEventArgsServerLayout, Parameter>(GetParameter).LoadPage().ToArray());
        }

        private static IEnumerable<MenuContextServerLayout> GetSlots(PluginTypeServerLayout collection)
        {
            return new IEnumerable<MenuContextServerLayout>[] { collection.NavigateDialog, collection.CopyEmulator }.EnablePane();
        }

        private static Parameter GetParameter(GroupEventArgsServerLayout groupEvent)
        {
            return groupEvent.NetParameter;
        }
    }
}
