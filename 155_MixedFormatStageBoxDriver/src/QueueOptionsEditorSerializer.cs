/*
 * Gives the ParameterFactoryLookup base, through the ParameterFactories override, a one-entry
 * static table for GPIO inputs, shared by all instances.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class QueueOptionsEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.GpioInputParameterId>
    {
        public QueueOptionsEditorSerializer()
        {
        }

        /// <summary>
        /// Only Active is mapped, as a switch, and other GPIO input ids have no entry.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> factories = new Dictionary<GpioInputParameterId, Type>
        {
            { GpioInputParameterId.Active, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
        };

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
