/*
 * Holds the filter terms of a routing query and tests candidates against them. The IO style and
 * subject sample rate are fixed when the filter is built, and the group, addressing, signal, layer
 * and tag terms can be set afterwards. Each Filter method is a separate predicate on one kind of
 * candidate. Every term except the layer filter lets everything through while it is unset.
 * IsSampleRateCompatible takes the candidate's rate as a callback, so that rate is only read when
 * the check actually applies.
 */
namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    using System;
    using System.Linq;

    using SolraLor;
    using SolraLor.Domains;

    using NetworkTypes;
    using NetworkTypes.RoutingAssignerArgs;

    using UtilsLib;

    /// <summary>
    ///     Encapsulates filter terms.
    /// </summary>
    public sealed class QueryFilters
    {
        #region Fields

        private string[] groupNames;

        private AddressingScope addressingScope;

        private readonly IoStyle ioStyle;

        private readonly SampleRate subjectsSampleRate;

        private Signals carriedSignals;

        private Layers layerFilter;

        private string[] tagFilters;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Only the IO style and sample rate are set here; the other terms keep their default
        /// values (null arrays, null scope, zero flags) until they are assigned.
        /// </summary>
        public QueryFilters(IoStyle ioStyle, SampleRate subjectsSampleRate)
        {
            // A filter must describe some IO style; None is rejected.
            PriroraAssert.Assert(ioStyle != IoStyle.None);

            this.ioStyle = ioStyle;
            this.subjectsSampleRate = subjectsSampleRate;
        }

        #endregion

        #region Public Properties

        public string[] GroupNames
        {
            get
            {
                return this.groupNames;
            }

            set
            {
                this.groupNames = value;
            }
        }

        public AddressingScope AddressingScope
        {
            get
            {
                return this.addressingScope;
            }

            set
            {
                this.addressingScope = value;
            }
        }

        public IoStyle IOStyle => this.ioStyle;

        public SampleRate SubjectsSampleRate => this.subjectsSampleRate;

        public Signals CarriedSignals
        {
            get
            {
                return this.carriedSignals;
            }

            set
            {
                this.carriedSignals = value;
            }
        }

        public Layers LayerFilter
        {
            get
            {
                return this.layerFilter;
            }

            set
            {
                this.layerFilter = value;
            }
        }

        public string[] TagFilters
        {
            get
            {
                return this.tagFilters;
            }

            set
            {
                this.tagFilters = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// A null or empty GroupNames accepts any groupable; otherwise the group's name must equal
        /// one entry exactly, using default string equality, so "Mix" does not match "mix".
        /// </summary>
        public bool FilterByGroup(SolraLor.Groups.IGroupable groupable)
        {
            if (this.GroupNames == null || this.GroupNames.Length == 0)
            {
                return true;
            }

            return this.GroupNames.Contains(groupable.GroupingID.GroupName);
        }

        /// <summary>
        /// Without an addressing scope every addressee is accepted; otherwise the scope alone
        /// decides.
        /// </summary>
        public bool FilterByAddress(IAddressed addressee)
        {
            return this.AddressingScope == null || this.AddressingScope.AddressIsInScope(addressee);
        }

        /// <summary>
        /// Passes when the entity and the filter share at least one layer bit, e.g. entity bits
        /// 0110 with filter bits 0010 give 0010, which is nonzero. There is no unset case here, so
        /// while LayerFilter is still zero every entity is rejected.
        /// </summary>
        public bool FilterByLayer(NetEntity netEntity)
        {
            return (netEntity.Layers & this.LayerFilter) != 0;
        }

        /// <summary>
        /// Only a null TagFilters skips the check; an empty array is still handed to HasTags.
        /// </summary>
        public bool FilterByTags(NetEntity netEntity)
        {
            return this.TagFilters == null || netEntity.HasTags(this.TagFilters);
        }

        /// <summary>
        /// A null carrier, or a filter of None, accepts everything; otherwise the carrier must
        /// carry the queried signal flags.
        /// </summary>
        public bool FilterBySignalCompatibility(ICarriesSignals signalCarrier)
        {
            if (signalCarrier == null)
            {
                return true;
            }

            var querySignals = this.CarriedSignals;
            if (querySignals == Signals.None)
            {
                return true;
            }

            return signalCarrier.CarriedSignals.HasBitFlag(querySignals);
        }

        /// <summary>
        /// The global option is checked first and accepts everything, so no other term matters
        /// while it is on. The check then applies only when the filter carries Audio and the
        /// subject has a known rate. A candidate reporting NoSampleRate passes, so only two known
        /// rates that differ cause a rejection.
        /// </summary>
        internal bool IsSampleRateCompatible(Func<SampleRate> getSampleRate)
        {
            if (Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
            {
                return true;
            }

            // The comparison is an exact equality with Signals.Audio, so a filter that combines
            // Audio with other flags skips the rate check.
            if (this.CarriedSignals != Signals.Audio || this.SubjectsSampleRate == SampleRate.NoSampleRate)
            {
                return true;
            }

            var sampleRate = getSampleRate();

            if (sampleRate != SampleRate.NoSampleRate && sampleRate != this.SubjectsSampleRate)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
