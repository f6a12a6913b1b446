/*
 * Gives the ParameterFactoryLookup base, through the ParameterFactories override, a one-entry
 * static table for GPIO outputs without ownership, shared by all instances.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class MethodEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.GpioOutputWithoutOwnershipParameterId>
    {
        public MethodEditorSerializer()
        {
        }

        /// <summary>
        /// Only Active is mapped, as a switch, and this table has no Owner or ExternalControl
        /// entries.
        /// </summary>
        private static readonly Dictionary<GpioOutputWithoutOwnershipParameterId, Type> factories = new Dictionary<GpioOutputWithoutOwnershipParameterId, Type>
        {
            { GpioOutputWithoutOwnershipParameterId.Active, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
        };

        protected override Dictionary<GpioOutputWithoutOwnershipParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
