/*
 * Maps the single GPIO input parameter, id 0, to a switch factory. GPIO inputs have no ownership
 * entries, unlike GPIO outputs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioInputParameterFactoryLookup : ParameterFactoryLookup<GpioInputParameterId>
    {
        /// <summary>
        /// One static map is shared by every instance.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> factories = new Dictionary<GpioInputParameterId, Type>() {
            {
                (GpioInputParameterId)0,
                typeof(SwitchParameterFactory)
            }
        };

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories
        {
            get
            {
                return GpioInputParameterFactoryLookup.factories;
            }
        }
    }
}
