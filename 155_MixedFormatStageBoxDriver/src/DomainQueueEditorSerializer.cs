/*
 * Gives the ParameterFactoryLookup base, through the ParameterFactories override, a one-entry
 * table for digital input pairs in which FilterActive is built as a switch. The static table is
 * shared by all instances.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DomainQueueEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.DigitalInputPairParameterId>
    {
        public DomainQueueEditorSerializer()
        {
        }

        /// <summary>
        /// Any other pair parameter id has no entry in this table.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> factories = new Dictionary<DigitalInputPairParameterId, Type>
        {
            { DigitalInputPairParameterId.FilterActive, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
        };

        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
