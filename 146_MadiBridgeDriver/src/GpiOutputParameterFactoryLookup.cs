/*
 * Maps the GPI output's parameter ids to factory types. State uses the generic switch factory,
 * while OwnerName and LocalOwnership use the same ownership parameter factories as the
 * device-level lookup.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// GpiOutputParameterFactoryLookup
    /// </summary>
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        public GpiOutputParameterFactoryLookup()
        {
        }

        /// <summary>
        /// The two ownership entries let each output expose its owner name and local ownership
        /// state, alongside the enforcer it builds in its constructor.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories
            = new Dictionary<GpiOutputParameterId, Type>
            {
                { GpiOutputParameterId.State, typeof( SwitchParameterFactory ) },
                { GpiOutputParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory ) },
                { GpiOutputParameterId.LocalOwnership, typeof( LocalOwnershipStateDeviceParameter.Factory ) },
            };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
