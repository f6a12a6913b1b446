using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Builds a list of <see cref="RenraTroDeviceParameter" /> objects given a list of
    ///     <see cref="ChannelParameters" /> objects that use <see cref="ChannelParameterId" /> values as
    ///     keys.
    /// </summary>
    /// <typeparam name="TChannelParamId">
    ///     Some type of <see cref="Enum" /> whose declared entries have been treated
    ///     with <see cref="ParameterIdAttribute" />.
    /// </typeparam>
    public sealed class RenraTroDeviceChannelParametersBuilder<TChannelParamId> :
        IBuildsRenraTroDeviceParameters, IDisposable where TChannelParamId : struct
    {
        /// <summary>
        ///     The enumerable collection of channel parameters used to build the list.
        /// </summary>
        private EnumeratedParametersCollection<TChannelParamId> parameters;

        /// <summary>
        ///     The channel number the parameters pertain to.
        /// </summary>
        private readonly ushort channelNumber;

        /// <summary>
        ///     The ownership domain associated with the channel.
        /// </summary>
        private readonly DomainId? ownershipDomainId;

        /// <summary>
        /// Filled once per closed generic type from the enum's declared entries, so every builder
        /// for the same TChannelParamId shares this table.
        /// </summary>
        private static readonly Dictionary<TChannelParamId, ParameterIdAttribute> paramIdAttributes =
            AttributeHelpers.GetFromEnumEntries<TChannelParamId, ParameterIdAttribute>();

        /// <summary>
        /// Built once per closed generic type and shared by all instances; the lookup below throws
        /// if an identifier has no history entry.
        /// </summary>
        private static readonly Dictionary<TChannelParamId, VersionedActionHistory> versionedActionHistories =
            VersioningExtensions.GetVersionedActionHistories<TChannelParamId>();

        /// <summary>
        ///     Initializes the builder with a reference to a <see
        ///     cref="EnumeratedParametersCollection{T}" />
        ///     instance holding <see cref="DeviceParameter" />s that adhere to a particular
        ///     version of an <see cref="RenraTroDevice" />
        ///     vendor interface.
        /// </summary>
        /// <param name="enumeratedParameters">
        ///     A reference to a <see
        ///     cref="EnumeratedParametersCollection{T}" /> instance
        ///     holding <see cref="DeviceParameter" />s that adhere to a particular version of an
        ///     <see cref="RenraTroDevice" />
        ///     vendor interface.
        /// </param>
        /// <param name="channelNumber">
        ///     The channel number the parameters in <paramref
        ///     name="enumeratedParameters" /> pertain
        ///     to.
        /// </param>
        /// <param name="ownershipDomainId">
        ///     Indicates which domain the channel pertains to, if  <see
        ///     langword="null" /> indicates the device-level parameters object namespace will
        ///     be used.
        /// </param>
        public RenraTroDeviceChannelParametersBuilder(
            EnumeratedParametersCollection<TChannelParamId> enumeratedParameters, ushort channelNumber,
            DomainId? ownershipDomainId = null)
        {
            // Checked here because the query only dereferences the collection when its result is
            // enumerated, far from this call.
            PriroraAssert.Assert(enumeratedParameters != null);
            // A present domain must not be DomainId.Device; an absent domain is the only way to
            // select the device-level namespace, so Device is never passed on to ComponentId.Build.
            PriroraAssert.Assert(!ownershipDomainId.HasValue ||
                             ownershipDomainId.Value != DomainId.Device);
            parameters = enumeratedParameters;
            this.channelNumber = channelNumber;
            this.ownershipDomainId = ownershipDomainId;
        }

        /// <summary>
        ///     Builds a <see cref="RenraTroDeviceParameter" /> instance for each <see
        ///     cref="ParameterIdAttribute" />
        ///     treated member of the <typeparamref name="TChannelParamId" />
        ///     <see cref="Enum" />
        ///     type that is in the associated <see
        ///     cref="EnumeratedParametersCollection{TChannelParamId}" />
        ///     instance, and returns them.
        /// </summary>
        public IEnumerable<RenraTroDeviceParameter> BuildRenraTroDeviceParameters()
        {
            // The query is lazy: it reads the collection only when enumerated, so enumerating
            // after Dispose has cleared the reference throws, and each enumeration rebuilds every
            // descriptor anew. The dictionary lookup by key throws if an enum entry is absent from
            // paramIdAttributes; the null-attribute filter below only removes entries whose mapped
            // attribute is null.
            return parameters
                .Select(channelParameter => new ProjectMethodTree<
                    KeyValuePair
                        <TChannelParamId, DeviceParameter>,
                    ParameterIdAttribute>(channelParameter, paramIdAttributes[channelParameter.Key])) //*1
                .Where(pairing => pairing.renraTroParamIdAttribute != null)
                .GroupBy(pairing => pairing.renraTroParamIdAttribute.ParameterId,
                    pairing => pairing.channelParamIdAndParamDriver) //*2
                .Select(group => new PluginAttributeMethodTree<
                    IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>>,
                    ComponentId>(group,
                    ComponentId.Build(group.Key, channelNumber, ownershipDomainId))) //*3
                .Select(component => new FileOptionsMethodTree<
                    PluginAttributeMethodTree<
                        IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>>, ComponentId>,
                    KeyValuePair<TChannelParamId, DeviceParameter>[]>(component, component.grp.ToArray())) //*4
                .Select(grouped => new LineLayoutMethodTree<
                    FileOptionsMethodTree<
                        PluginAttributeMethodTree<
                            IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>>, ComponentId>,
                        KeyValuePair<TChannelParamId, DeviceParameter>[]>, VersionedActionHistory>(grouped,
                    RenraTroDeviceChannelParametersBuilder<TChannelParamId>.versionedActionHistories[grouped.paramDrivers[0].Key])) //*5
                .Select(versioned => new RenraTroDeviceParameter(
                    versioned.transparentIdentifier2.transparentIdentifier1.componentId,
                    versioned.transparentIdentifier2.paramDrivers.Select(channelParameter => channelParameter.Value),
                    versioned.paramVersionActionHistory))
                ; //*6
        }

        /// <summary>
        ///     Reset the object state.
        /// </summary>
        public void Dispose() => Dispose(true);

        /// <summary>
        ///     Releases the reference to the channel parameters.
        /// </summary>
        /// <param name="disposing">Releases the reference if <see langword="true" />.</param>
        private void Dispose(bool disposing)
        {
            // Clearing the reference is the only cleanup; a later
            // BuildRenraTroDeviceParameters call or pending enumeration fails on the null
            // collection.
            if (disposing)
                parameters = null;
        }

        /// <summary>
        ///     Creates a <see cref="ComponentId" /> from a <see cref="ParameterId" /> of a
        ///     parameter, <see
        ///     cref="channelNumber" />, and <see cref="ownershipDomainId" />.
        /// </summary>
        private PluginAttributeMethodTree<IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>>,
            ComponentId> CreateComponent(IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>> group) =>
            new PluginAttributeMethodTree<IGrouping<ParameterId, KeyValuePair<TChannelParamId, DeviceParameter>>,
                ComponentId>(group, ComponentId.Build(group.Key, channelNumber, ownershipDomainId));
    }
}

// Footnotes:
// 
// *1 Pairs each channel parameter with the ParameterId attribute declared on its identifier.
// 
// *2 Drops parameters whose identifier has no ParameterId attribute, then groups the rest by
//    ParameterId; several identifiers can share one.
// 
// *3 Creates a ComponentId for each group from its ParameterId, the channel number and the
//    ownership domain.
// 
// *4 Collects the parameters of each group into an array.
// 
// *5 Attaches the versioned action history of the first identifier in each group.
// 
// *6 Builds a RenraTroDeviceParameter from the component id, the group's device parameters and
//    the versioned action history.
