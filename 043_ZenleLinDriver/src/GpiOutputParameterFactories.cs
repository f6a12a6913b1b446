/*
 * Maps GPI output parameter ids to factories: the state uses the switch factory, while the owner
 * name and the local ownership state each get their own ownership parameter factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class GpiOutputParameterFactories : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Static and shared; one factory type per id, and a duplicate key would make Add throw
        /// when the class is first used.
        /// </summary>
        static readonly Dictionary<GpiOutputParameterId, Type> ParameterFactoriesInstance = new Dictionary<GpiOutputParameterId, Type>
                    {
                          { GpiOutputParameterId.StateId, typeof(SwitchParameterFactory) }
                        , { GpiOutputParameterId.OwnershipOwnerName, typeof(OwnerNameDeviceParameter.Factory) }
                        , { GpiOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
                    };
        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories { get { return ParameterFactoriesInstance; } }
    }
}
