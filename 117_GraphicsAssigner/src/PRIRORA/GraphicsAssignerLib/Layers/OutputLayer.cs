using PRIRORA.AssignerLib;
using static PRIRORA.AssignerLib.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Layers
{
    //--------------------------------------------------------------------------------------------
    // class OutputLayer
    //--------------------------------------------------------------------------------------------
    //! and overview layer that contains every output that can be instantiated
    //--------------------------------------------------------------------------------------------
    public class OutputLayer : BaseOverviewLayer
    {
        /// <summary>
        /// The broadcast family adds the VCA and monitor outputs but has no stem outputs.
        /// </summary>
        private static readonly AssignerRegularity[] broadcastRegularities = new AssignerRegularity[] { AssignerRegularity.PerStem, AssignerRegularity.PerMaster, AssignerRegularity.PerAux, AssignerRegularity.PerTrackBus, AssignerRegularity.PerMixMinus, AssignerRegularity.PerVca };
        private static readonly AssignerRegularity[] regularities = new AssignerRegularity[] { AssignerRegularity.PerStem, AssignerRegularity.PerDryStem, AssignerRegularity.PerAux, AssignerRegularity.PerDryAux,
                                                                                            AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster, AssignerRegularity.PerVca, AssignerRegularity.PerMatrixChan, AssignerRegularity.PerSoloChan };

        //! Constructor
        public OutputLayer(bool padded = false)
            : base(padded)
        {
        }
        /// <summary>
        /// The broadcast flag is read on every call, unlike the static arrays, which are fixed when
        /// the type initialises.
        /// </summary>
        protected override AssignerRegularity[] GetRegularities()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return broadcastRegularities;
            }
            return regularities;
        }

    }


    //--------------------------------------------------------------------------------------------
    // class OutputLayerAllAuxRegularities
    //--------------------------------------------------------------------------------------------
    //! This layer contains all AUX outputs (including all slave regulars)
    //--------------------------------------------------------------------------------------------
    public class OutputLayerAllAuxRegularities : BaseOverviewLayer
    {
        /// <summary>
        /// This order has the bus entry ahead of its stem entry.
        /// </summary>
        private static readonly AssignerRegularity[] auxRegularities = new AssignerRegularity[] { AssignerRegularity.PerAux, AssignerRegularity.PerDryAux }; // Location matters here (bus before stem)
        /// <summary>
        /// Padding is always on here, because every regularity listed shares one UI configuration.
        /// </summary>
        public OutputLayerAllAuxRegularities()
            : base(true) // All AUX regularities share the same UI Config, so they will all be padded in the overview
        {
        }
        protected override AssignerRegularity[] GetRegularities()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                // On broadcast consoles this returns a single default entry, not the aux
                // regularities.
                return new AssignerRegularity[1];
            }
            return auxRegularities;
        }
    }

    //--------------------------------------------------------------------------------------------
    // class OutputLayerAllMasterRegularities
    //--------------------------------------------------------------------------------------------
    //! This layer contains all Master outputs (including all slave regulars)
    //--------------------------------------------------------------------------------------------
    public class OutputLayerAllMasterRegularities : BaseOverviewLayer
    {
        /// <summary>
        /// This order has the bus entry ahead of its stem entry.
        /// </summary>
        private static readonly AssignerRegularity[] masterRegularities = new AssignerRegularity[] { AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster };		// Location matters here (bus before stem)
        public OutputLayerAllMasterRegularities()
            : base(true) // All Master regulars will share the same ui config
        {
        }
        protected override AssignerRegularity[] GetRegularities()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                // On broadcast consoles this returns a single default entry.
                return new AssignerRegularity[1];
            }
            return masterRegularities;
        }
    }

    //--------------------------------------------------------------------------------------------
    // class OutputLayerAllStemRegularities
    //--------------------------------------------------------------------------------------------
    //! This layer contains all Stem outputs
    //--------------------------------------------------------------------------------------------
    public class OutputLayerAllStemRegularities : BaseOverviewLayer
    {
        /// <summary>
        /// This order has the bus entry ahead of its stem entry.
        /// </summary>
        private static readonly AssignerRegularity[] stemRegularities = new AssignerRegularity[] { AssignerRegularity.PerStem, AssignerRegularity.PerDryStem };// Location matters here (bus before stem)
        public OutputLayerAllStemRegularities()
            : base(true) // All Stem regulars will share the same ui config
        {
        }
        protected override AssignerRegularity[] GetRegularities()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                // On broadcast consoles this returns a single default entry.
                return new AssignerRegularity[1];
            }
            return stemRegularities;
        }
    }

    //--------------------------------------------------------------------------------------------
    // class OutputLayerPerRegularity
    //--------------------------------------------------------------------------------------------
    //! This layer contains all regulars of the regularity requested, used for D&F when source is
    // A bus
    //--------------------------------------------------------------------------------------------

    public class OutputLayerPerRegularity : BaseOverviewLayer
    {
        /// <summary>
        /// Set in the constructor, so it is never null once construction finishes. The fallback
        /// below never runs for a constructed instance.
        /// </summary>
        private readonly AssignerRegularity[] regularities;
        public OutputLayerPerRegularity(AssignerRegularity regularity)
            : base(true) // All regulars of one regularity can be padded in the overview, since they will
        	//  all use the same ui config
        {
            regularities = new AssignerRegularity[] { regularity };
        }
        protected override AssignerRegularity[] GetRegularities()
        {
            return regularities ?? new AssignerRegularity[1];	
        }
    }
}
