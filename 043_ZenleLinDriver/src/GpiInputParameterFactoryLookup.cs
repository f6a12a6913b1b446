using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        public GpiInputParameterFactoryLookup()
        {
        }

        /// <summary>
        /// State is the only mapped id, backed by the shared switch factory.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> Factories =
            new Dictionary<GpiInputParameterId, Type>
            {
                {
                    GpiInputParameterId.State,
                    typeof (SwitchParameterFactory)
                    }
            };

        /// <summary>
        /// One static map shared by all instances, so it must not be changed at runtime.
        /// </summary>
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get { return Factories; }
        }
    }
}
