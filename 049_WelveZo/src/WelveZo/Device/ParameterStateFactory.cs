/*
 * Converts between per-component parameter values and stored per-parameter state collections.
 * CreateForComponent and CreateForComponents wrap each component's value into ParameterData
 * through CopyResource, which picks ownership-domain or channel data from the ComponentId.
 * CreateForComponents can also merge entries that share a parameter id into one collection. In the
 * other direction, JoinDirectory flattens stored collections back into ComponentId/ParameterData
 * pairs, and LoadEditor reorders those pairs by ParameterIdHelpers.DependencyOrdered, with
 * channels ascending within each parameter.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device
{
    internal static class ParameterStateFactory
    {
        public const uint DomainIndex = 1;

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> JoinDirectory(
            this ICollection<ParameterStateCollection> previousKeywords)
        {
            Contract.Requires(previousKeywords != null);

            // Filled eagerly, so the result holds one pair per stored entry, in input order, as
            // the collections stood at call time.
            var aggregate = new List<KeyValuePair<ComponentId, ParameterData>>();

            foreach (var perParameterData in previousKeywords)
            {
                var parameterId = perParameterData.ParameterId;

                foreach (var stored in perParameterData.States)
                {
                    // Each stored entry is combined with its enclosing collection's ParameterId to
                    // rebuild the component it belongs to.
                    var component = stored.BuildComponentId(parameterId);

                    aggregate.Add(
                        new KeyValuePair<ComponentId, ParameterData>(component, stored)
                    );
                }
            }

            return aggregate;
        }

        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> LoadEditor(
            this ICollection<ParameterStateCollection> previousKeywords)
        {
            Contract.Requires(previousKeywords != null);
            
            // Within a group OrderBy is stable, so entries with equal Channel keep their stored
            // order. Ids missing from DependencyOrdered are dropped, and ordered ids with no
            // stored state are skipped. The dictionary is built now, but the final SelectMany runs
            // only on enumeration.
            var deviceStates = JoinDirectory(previousKeywords)
                .GroupBy(_ => _.Key.ParameterId)
                .ToDictionary(
                    _ => _.Key,
                    _ => _.AsEnumerable().OrderBy(__ => __.Key.Channel)
                );

            /* Emit stored outstanding parameter values in strict dependency order */
            return ParameterIdHelpers.DependencyOrdered
                .Where(deviceStates.ContainsKey)
                .SelectMany(
                    parameterId => deviceStates[parameterId],
                    (parameterId, childProject) => childProject
                );
        }

        public static ParameterData CopyResource(this ComponentId previousKeywords, object urlInstance)
        {
            Contract.Ensures(Contract.Result<ParameterData>() != null);

            // Ownership-domain components become OwnershipDomainData, and all others become
            // ParameterChannelData.
            if (previousKeywords.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(CheckPath(previousKeywords), urlInstance);
            }
            else
            {
                // Channel 0 maps to a null index, so channel 0 yields ParameterChannelData(null,
                // value) while channel 3 yields ParameterChannelData(3, value).
                uint? index = (previousKeywords.Channel == 0) ? (uint?)null : previousKeywords.Channel;
                return new ParameterChannelData(index, urlInstance);
            }
        }

        /*
         * BEYOND-SPEC CUSTOMER RECONCILIATION
         * 
         * This exists because there's a real Dante virtual soundcard that doesn't pay attention to the "Ownership
         * Domain Selector Valid" flag.
         */
        private static Domain CheckPath(ComponentId previousKeywords)
        {
            var domainId = previousKeywords.OwnershipDomainId;

            // Indexed domain ids also carry the component's Channel, so channel 2 gives
            // Domain(domainId, 2, DomainIndex); non-indexed ids ignore the channel.
            return DomainIdHelpers.IsIndexed(domainId) ?
                new Domain(domainId, previousKeywords.Channel, DomainIndex) :
                new Domain(domainId, DomainIndex);
        }

        public static IEnumerable<ParameterStateCollection> CreateForComponent(this RenraTroDeviceComponent previousKeywords, object urlInstance)
        {
            Contract.Ensures(Contract.Result<IEnumerable<ParameterStateCollection>>() != null);

            // As an iterator, this builds nothing until enumerated, and each enumeration calls
            // CopyResource again.
            yield return new ParameterStateCollection(
                previousKeywords.Id.ParameterId,
                new[]
                {
                    previousKeywords.Id.CopyResource(
                        urlInstance
                    )
                }
            );
        }

        /// <remarks>
        /// When this library stores the current state of a parameter, it stores it such that the state can be
        /// potentially assigned to multiple components; essentially, it coalesces repeated identical objects.
        /// </remarks>
        public static IEnumerable<ParameterStateCollection> CreateForComponents(
            this List<KeyValuePair<RenraTroDeviceComponent, object>> previousKeywords, bool urlInstance)
        {
            Contract.Requires(previousKeywords != null);

            // When true, entries sharing a parameter id are merged into one collection, with ids
            // in order of first appearance and values in list order. When false, each pair gets
            // its own single-entry collection even if ids repeat.
            if (urlInstance)
            {
                // Both branches are deferred queries over the caller's list, so list changes made
                // before enumeration show up in the result.
                return previousKeywords
                    .GroupBy(_ => _.Key.Id.ParameterId)  // param id
                    .Select(_ => new ParameterStateCollection(
                        _.Key,
                        _.Select(
                            __ => __.Key.Id.CopyResource(__.Value)
                        )
                    ));
            }
            else
            {
                return previousKeywords.Select(
                    _ => new ParameterStateCollection(
                        _.Key.Id.ParameterId,
                        new List<ParameterData> { _.Key.Id.CopyResource(_.Value) }
                    )
                );
            }
        }
    }
}
