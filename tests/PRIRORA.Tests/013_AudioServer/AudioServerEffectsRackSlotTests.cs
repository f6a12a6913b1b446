using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.GenericFunctionLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack slot's memento (EffectsRackSlot.EffectsRackSlotMemento): two mementos of the same slot,
    /// both stored without their data part, compare as the same identity and value; a memento stored without its
    /// data part gets one when the slot's data is stored into it later.
    /// </summary>
    public class AudioServerEffectsRackSlotTests
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Type s_slot = typeof(MementoFamilyId).Assembly.GetType("PRIRORA.AudioServer.EffectsRackLib.EffectsRackSlot", true);

        /// <summary>A memento of the slot, stored with or without the slot's type and never with its data.</summary>
        private static ISnapshotMemento NewMemento(object slot, bool storeSlot = false) =>
            (ISnapshotMemento)Activator.CreateInstance(s_slot.GetNestedType("EffectsRackSlotMemento", Instance), Instance, null,
                new object[] { slot, storeSlot, false }, null);

        [Fact]
        public void Two_mementos_of_a_slot_stored_without_data_are_the_same()
        {
            // The slot with only its regular: a memento without slot or data part reads nothing else.
            object slot = FormatterServices.GetUninitializedObject(s_slot);
            s_slot.GetField("regular", Instance).SetValue(slot, 3);

            Assert.True(NewMemento(slot).SameIdentityAndValue(NewMemento(slot)));
        }

        [Fact]
        public void Storing_data_into_a_memento_stored_without_it_creates_the_data_part()
        {
            // An empty slot: no type, no format, no multi block.
            object slot = FormatterServices.GetUninitializedObject(s_slot);
            ISnapshotMemento memento = NewMemento(slot, true);
            Type type = memento.GetType();

            Assert.True((bool)type.GetMethod("ReplaceVector", Instance).Invoke(memento, new[] { slot }));
            Assert.NotNull(type.GetProperty("CloseReference").GetValue(memento));
            Assert.NotNull(type.GetProperty("EditProject").GetValue(memento));
        }
    }
}
