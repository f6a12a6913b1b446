using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.ZenleLin.Driver
{
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        public GpiOutputParameterFactoryLookup()
        {
        }

        /// <summary>
        /// OwnerName and LocalOwnershipState expose the ownership state that GpiOutput enforces,
        /// along with the State switch.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> Factories =
            new Dictionary<GpiOutputParameterId, Type>
            {
                {GpiOutputParameterId.State, typeof (SwitchParameterFactory)},
                {GpiOutputParameterId.OwnerName, typeof (OwnerNameDeviceParameter.Factory)},
                {GpiOutputParameterId.LocalOwnership, typeof (LocalOwnershipStateDeviceParameter.Factory)}
            };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get { return Factories; }
        }
    }
}
