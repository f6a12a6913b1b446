/*
 * Registers through MEF a single shared lookup from each CompensatedDeviceParameterId to the
 * factory type that builds its parameter. Sample rate uses an integer factory, phantom power and
 * Version use switch factories, the two gain-set ids use a logical-OR factory, and the domain
 * ownership ids use the owner-name and local ownership-state factories.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class ProjectToken
        : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Initialized once per type; a duplicate key would throw when the type is first used, and
        /// the trailing comma after the last entry is valid C#.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<CompensatedDeviceParameterId, Type> parameterFactories =
            new System.Collections.Generic.Dictionary<CompensatedDeviceParameterId, Type>
                {
                    { CompensatedDeviceParameterId.SampleRate, typeof(IntParameterFactory) },
                    { CompensatedDeviceParameterId.PhantomPower12V, typeof(SwitchParameterFactory) },
                    { CompensatedDeviceParameterId.GainSetAnalogue, typeof(LogicalOrParameterFactory) },
                    { CompensatedDeviceParameterId.GainSetUsb, typeof(LogicalOrParameterFactory) },
                    { CompensatedDeviceParameterId.DomainOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                    { CompensatedDeviceParameterId.DomainOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                    { CompensatedDeviceParameterId.Version, typeof(SwitchParameterFactory) },
                };

        protected override System.Collections.Generic.Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
