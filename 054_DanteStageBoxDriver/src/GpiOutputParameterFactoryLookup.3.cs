/*
 * Maps each GPI output parameter ID to the factory type that builds that parameter. One static
 * table is exposed through the base lookup's ParameterFactories property.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using System;
    using System.Collections.Generic;

    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        public GpiOutputParameterFactoryLookup()
        {
        }

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }

        /// <summary>
        /// Shared by every instance. The initializer adds entries one at a time, so a repeated ID
        /// would throw during type initialization. Each ID must therefore appear only once.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>()
        {
            { GpiOutputParameterId.Index, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.LocalOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };
    }
}
