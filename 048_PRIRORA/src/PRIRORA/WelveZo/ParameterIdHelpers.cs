using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Helpers associated with <see cref="ParameterId"/>: the rules its entries' attributes state,
    /// read once by reflection.
    /// </summary>
    public static class ParameterIdHelpers
    {
        private static readonly ReadOnlyCollection<ParameterId> DefinedIds =
            Array.AsReadOnly(Enum.GetValues(typeof(ParameterId)).Cast<ParameterId>().ToArray());

        private static readonly HashSet<ParameterId> PerChannelIds = Flagged<PerChannelAttribute>(a => a.IsPerChannel);
        private static readonly HashSet<ParameterId> OwnershipDomainIds = Flagged<DereferencedByOwnershipDomainAttribute>(a => a.IsDereferencedByOwnershipDomain);
        private static readonly HashSet<ParameterId> ResettableIds = Flagged<ResettableAttribute>(a => a.IsResettable);
        private static readonly HashSet<ParameterId> BypassBufferingIds = Flagged<BypassBufferingAttribute>(a => a.ShouldBypassBuffering);
        private static readonly HashSet<ParameterId> StatelessStreamIds = Flagged<StatelessStreamAttribute>(a => a.IsStatelessStream);

        /// <summary>
        /// Summed work cost of the ids that state one; ids without one take
        /// <see cref="WorkCostAttribute.DefaultWorkCostMs"/> at the time of asking.
        /// </summary>
        private static readonly Dictionary<ParameterId, uint> WorkCostsInMs =
            AttributeHelpers.GetMultiFromEnumEntries<ParameterId, WorkCostAttribute>()
                .Where(entry => entry.Value != null)
                .ToDictionary(entry => entry.Key, entry => entry.Value.Aggregate(0U, (sum, attribute) => sum + attribute.WorkCostInMs));

        /// <summary>
        /// Built on first use, as the ordering reads the helpers above.
        /// </summary>
        private static readonly Lazy<ReadOnlyCollection<ParameterId>> DependencyOrder =
            new Lazy<ReadOnlyCollection<ParameterId>>(() => Array.AsReadOnly(new ParameterIdDependencyOrder().ToArray()));

        /// <summary>
        /// Every named <see cref="ParameterId"/>, in value order.
        /// </summary>
        public static IEnumerable<ParameterId> Defined
        {
            get { return DefinedIds; }
        }

        /// <summary>
        /// Every named <see cref="ParameterId"/>, each after the ids it depends on, so that applying
        /// values in this order applies dependencies first.
        /// </summary>
        public static IEnumerable<ParameterId> DependencyOrdered
        {
            get { return DependencyOrder.Value; }
        }

        public static bool IsDefined(this ParameterId parameterId)
        {
            return DefinedIds.Contains(parameterId);
        }

        public static bool IsDereferencedByChannel(this ParameterId parameterId)
        {
            return PerChannelIds.Contains(parameterId);
        }

        public static bool IsDereferencedByOwnershipDomain(this ParameterId parameterId)
        {
            return OwnershipDomainIds.Contains(parameterId);
        }

        public static bool IsResettable(this ParameterId parameterId)
        {
            return ResettableIds.Contains(parameterId);
        }

        public static bool ShouldBypassBuffering(this ParameterId parameterId)
        {
            return BypassBufferingIds.Contains(parameterId);
        }

        public static bool UsesStatelessStream(this ParameterId parameterId)
        {
            return StatelessStreamIds.Contains(parameterId);
        }

        /// <summary>
        /// Estimated milliseconds that changing one state of the parameter costs the device.
        /// </summary>
        public static uint CalculateWorkCostInMs(this ParameterId parameterId)
        {
            uint workCostInMs;
            return WorkCostsInMs.TryGetValue(parameterId, out workCostInMs) ? workCostInMs : WorkCostAttribute.DefaultWorkCostMs;
        }

        /// <summary>
        /// The ids whose <typeparamref name="TAttribute"/> is present and says true.
        /// </summary>
        private static HashSet<ParameterId> Flagged<TAttribute>(Func<TAttribute, bool> isSet)
            where TAttribute : Attribute
        {
            return new HashSet<ParameterId>(
                from entry in AttributeHelpers.GetFromEnumEntries<ParameterId, TAttribute>()
                where entry.Value != null && isSet(entry.Value)
                select entry.Key);
        }
    }
}
