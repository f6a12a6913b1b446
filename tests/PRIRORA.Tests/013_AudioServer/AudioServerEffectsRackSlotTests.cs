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
    /// both stored without their data part, compare as the same identity and value.
    /// </summary>
    public class AudioServerEffectsRackSlotTests
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Type s_slot = typeof(MementoFamilyId).Assembly.GetType("PRIRORA.AudioServer.EffectsRackLib.EffectsRackSlot", true);

        /// <summary>A memento of the slot with regular 3, stored with neither the slot's type nor its data.</summary>
        private static ISnapshotMemento NewMemento(object slot) =>
            (ISnapshotMemento)Activator.CreateInstance(s_slot.GetNestedType("EffectsRackSlotMemento", Instance), Instance, null,
                new object[] { slot, false, false }, null);

        [Fact]
        public void Two_mementos_of_a_slot_stored_without_data_are_the_same()
        {
            // The slot with only its regular: a memento without slot or data part reads nothing else.
            object slot = FormatterServices.GetUninitializedObject(s_slot);
            s_slot.GetField("regular", Instance).SetValue(slot, 3);

            Assert.True(NewMemento(slot).SameIdentityAndValue(NewMemento(slot)));
        }
    }
}
