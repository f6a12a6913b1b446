/*
 * Maps the GPI output parameter ids, namely state, owner name and local ownership state, to their
 * factory types. The class is exported to MEF as a shared ParameterFactoryLookup. Its namespace is
 * DanteStageBox.Driver, without the PRIRORA prefix the other lookups use.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter;

namespace DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// The ownership factories are fully qualified because both imported ownership namespaces
        /// declare a type named Factory.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, System.Type> parameterFactories
            = new Dictionary<GpiOutputParameterId, System.Type>
            {
                {
                    GpiOutputParameterId.State,
                    typeof(SwitchParameterFactory)
                },
                {
                    GpiOutputParameterId.OwnerName,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                },
                {
                    GpiOutputParameterId.LocalOwnershipState,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                }
            };

        /// <summary>
        /// Returns the same static dictionary on every call.
        /// </summary>
        protected override Dictionary<GpiOutputParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
