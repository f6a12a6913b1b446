/*
 * Supplies the factory table for GPIO input parameters through the ParameterFactories override
 * read by the inherited lookup.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class NodeManagerDatabaseEditor : ParameterFactoryLookup<GpioInputParameterId>
    {
        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// State is the only entry and is built as a switch. Unlike the GPIO output table, no
        /// ownership ids are mapped.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> factories = new Dictionary<GpioInputParameterId, Type>
        {
            { GpioInputParameterId.State, typeof(SwitchParameterFactory) }
        };
    }
}
