using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    /// <summary>
    /// Base class for centre sections.
    ///
    /// Note that this class does not use the normal "Curiously recurring etc."
    /// pattern (as, for instance, <cref="CentreSectionProcessingBlock{TCentreSection, TBusses, TBasicProcessingBlockOlder}"/>)
    /// done this purely to avoid differences between Classic and DCP when retrieving the centre section singleton.
    /// </summary>
    /// <typeparam name="TCentreSection">Type created, with a single instance.</typeparam>
    public abstract class SingleInstanceCentreSection<TCentreSection, TEarlyAccessWrapper> : CentreSection
        where TCentreSection : SingleInstanceCentreSection<TCentreSection, TEarlyAccessWrapper>
        where TEarlyAccessWrapper : CentreSection.EarlyAccessWrapper
    {
        /// <summary>
        /// There is one centre section, so its regularity and regular are fixed to these constants.
        /// </summary>
        private const AssignerRegularity SingleCentreSectionRegularity = AssignerRegularity.PerConsole;
        private const int SingleCentreSectionRegular = 0;


        /// <summary>
        /// Set at the end of the constructor, so it is non-null before FullyInitialised becomes
        /// true.
        /// </summary>
        private static TCentreSection s_theCentreSection;
        protected MiscCentreSectionProcessingBlock MiscCentreSectionProcessingBlock { get; }

        /// <summary>
        /// Accessor for the centre section instance. An assert will be raised if the centre section has not yet been set.
        /// </summary>
        public static TCentreSection TheCentreSection
        {
            get
            {
                var value = s_theCentreSection;
                // A null instance and one not yet fully initialised are treated alike. Both trip
                // the assert below.
                if (value?.FullyInitialised != true)
                {
                    value = default;
                }

                PriroraAssert.Assert(value != null, "SingleInstanceCentreSection.TheCentreSection called before CentreSection is ready");

                // Returns the local, so after a failed assert the caller gets null rather than a
                // partly initialised instance.
                return value;
            }
        }


        public static TEarlyAccessWrapper EarlyAccess
        {
            get
            {
                // The cast to CentreSection reaches the base EarlyAccess member. A null instance
                // or a wrapper of the wrong type gives null.
                var value = ((CentreSection)s_theCentreSection)?.EarlyAccess as TEarlyAccessWrapper;
                PriroraAssert.Assert(value != null, "SingleInstanceCentreSection.EarlyAccess called before CentreSection is ready");

                return value;
            }
        }


        /// <summary>
        /// Will be true once the centre section has been created
        /// </summary>
        protected static bool InstanceCreated => s_theCentreSection != null;


        protected SingleInstanceCentreSection()
            : base(SingleCentreSectionRegularity, SingleCentreSectionRegular)
        {
            // A second construction trips this assert but continues and replaces the stored
            // instance.
            PriroraAssert.Assert(s_theCentreSection == null);

            // Derived centre section classes must be of type TCentreSection
            PriroraAssert.Assert(this is TCentreSection, $"{nameof(SingleInstanceCentreSection<TCentreSection, TEarlyAccessWrapper>)} is only intended to be created via derived classes of type {nameof(TCentreSection)}");

            // Registers this regularity and regular as the store's default centre section.
            Singleton<CentreSectionStore>.Instance.RegisterDefaultCentreSectionRegularityRegular(Regularity, Regular);

            MiscCentreSectionProcessingBlock = new MiscCentreSectionProcessingBlock(SingleCentreSectionRegularity, SingleCentreSectionRegular, LedColourType.Green);

            // The `as` cast gives null when the runtime type is not TCentreSection, so the
            // singleton stays unset.
            s_theCentreSection = this as TCentreSection;  // If someone creates more than one derived class we shouldn't crash/hang (derived-derived not allowed)
        }


        /// <summary>
        /// Complete the delayed-until-OpenAssignerPath processing-block init.
        ///
        /// This cannot currently be truly automatic due to the potential for the Centre Section to be
        /// created before the AudioServerControlPathNode but the added processing blocks to be depended
        /// on by the Centre Section's constructor.
        ///
        /// This is OK, as long as the Centre Section author remembers to complete the initialisation.
        /// </summary>
        public static void CompletePostPathInit()
        {
            // Uses the raw field because TheCentreSection asserts until FullyInitialised is true,
            // and this runs before that.
            PriroraAssert.Assert(s_theCentreSection != null); // not set until ctor has been called so TheCentreSection is not suitable
            s_theCentreSection.PerformPostPathInit();
        }


        public static void CallWhenCentreSectionFullyCreated(EventHandler theCallback)
        {
            // Defers to the store, keyed by the fixed single centre section regularity and
            // regular.
            Singleton<CentreSectionStore>.Instance.CallWhenCentreSectionFullyCreated(SingleCentreSectionRegularity, SingleCentreSectionRegular, theCallback);
        }
    }
}
