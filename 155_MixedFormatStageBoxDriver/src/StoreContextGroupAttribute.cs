/*
 * Gives GPIO input channels a single Gpi parameter, which is created by the switch factory and has
 * no owner or ownership state entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StoreContextGroupAttribute : ParameterFactoryLookup<GpioInputParameterId>
    {
        /// <summary>
        /// The trailing comma after the only entry is legal C#.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> Factories = new Dictionary<GpioInputParameterId, Type>
            {
                {GpioInputParameterId.Gpi, typeof(SwitchParameterFactory)},
            };

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }

}
