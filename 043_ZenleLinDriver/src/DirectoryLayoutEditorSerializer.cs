/*
 * Maps the three GPI output parameter ids to factory types: Function gets the switch factory,
 * while OwnerName and OwnershipState get the owner-name and local-ownership-state factories.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace ZenleLin.Driver
{
    internal sealed class DirectoryLayoutEditorSerializer : ParameterFactoryLookup<GpiOutputParameterId>
    {
        public DirectoryLayoutEditorSerializer() { }

        /// <summary>
        /// An id missing from this static table gets no factory from this lookup, so each new GPI
        /// output parameter needs a row here.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> factories = new Dictionary<GpiOutputParameterId, Type>()
        {
            { GpiOutputParameterId.Function, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get { return DirectoryLayoutEditorSerializer.factories; }
        }
    }
}
