/*
 * Groups the enumerated parameters of one enum type by the ParameterId declared on their enum
 * entries and yields one RenraTroDeviceParameter per distinct id, each in the Device domain at
 * instance 0. Attribute and version-history lookups per enum value are built once per closed
 * generic type in static dictionaries and read during grouping. BuildRenraTroDeviceParameters is
 * an iterator, so the query runs only when the result is enumerated. The result must therefore be
 * enumerated before Dispose clears the provider reference.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Builder
    ///     renraTroParameters
    ///
    /// </summary>
    public sealed class RenraTroDeviceParametersBuilder<TDeviceParamId> : IBuildsRenraTroDeviceParameters, IDisposable where TDeviceParamId : struct
    {
        /// <summary>
        ///     Provider of device driver param.
        /// </summary>
        private EnumeratedParametersCollection<TDeviceParamId> deviceParamIdProvider;

        /// <summary>
        /// Static per closed TDeviceParamId type, so the reflection work happens once; the query
        /// indexes it with every enum key it meets.
        /// </summary>
        private static readonly Dictionary<TDeviceParamId, ParameterIdAttribute> parameterIdAttributes = AttributeHelpers.GetFromEnumEntries<TDeviceParamId, ParameterIdAttribute>();
        /// <summary>
        /// Read with only the first member's key in each group, so every parameter sharing a
        /// ParameterId gets that member's history.
        /// </summary>
        private static readonly Dictionary<TDeviceParamId, VersionedActionHistory> versionedActionHistories = VersioningExtensions.GetVersionedActionHistories<TDeviceParamId>();

        public RenraTroDeviceParametersBuilder(EnumeratedParametersCollection<TDeviceParamId> enumeratedParameters)
        {
            // Rejects a null collection up front, because the iterator would otherwise fail only
            // later, on enumeration.
            PriroraAssert.Assert(enumeratedParameters != null);
            this.deviceParamIdProvider = enumeratedParameters;
        }
        public IEnumerable<RenraTroDeviceParameter> BuildRenraTroDeviceParameters()
        {
            // Entries whose enum value has no ParameterIdAttribute are dropped; the rest are
            // grouped by id, so enum values A and B that both declare id 5 become one group
            // holding two parameters.
            IEnumerable<IGrouping<ParameterId, KeyValuePair<TDeviceParamId, DeviceParameter>>> paramGroups =
                from deviceParamId in deviceParamIdProvider
                select new SelectionConverterMethodTree<KeyValuePair<TDeviceParamId, DeviceParameter>, ParameterIdAttribute>(
                    deviceParamId, parameterIdAttributes[deviceParamId.Key]) into paramEntry
                where paramEntry.renraTroParamIdAttribute != null
                group paramEntry.deviceParamIdAndParamDriver by paramEntry.renraTroParamIdAttribute.ParameterId;

            foreach (IGrouping<ParameterId, KeyValuePair<TDeviceParamId, DeviceParameter>> paramGroup in paramGroups)
            {
                // Every group gets instance 0 in the Device domain, so one component id is
                // produced per distinct ParameterId.
                ComponentId compId = ComponentId.Build(paramGroup.Key, 0, DomainId.Device);
                // Materialized so the first key can be read; a LINQ group is never empty, so index
                // 0 always exists.
                KeyValuePair<TDeviceParamId, DeviceParameter>[] parameterIds = paramGroup.ToArray();
                yield return new RenraTroDeviceParameter(
                    compId,
                    parameterIds.Select(param => param.Value),
                    versionedActionHistories[parameterIds[0].Key]);
            }
        }
        public void Dispose()
        {
            ReleaseReferences(disposeUnmanagedOnly: true);
        }

        private void ReleaseReferences(bool disposeUnmanagedOnly)
        {
            // Dispose always passes true, so the only effect is dropping the provider reference;
            // the false path does nothing.
            if (disposeUnmanagedOnly)
            {
                deviceParamIdProvider = null;
            }
        }


    }
}
