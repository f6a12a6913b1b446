using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

using PRIRORA.AudioServer.Common.AudioUtils;


namespace AudioServer
{
    /// <summary>
    /// Two-input, one-output summer that can feed the solo bus.
    /// </summary>
    class ReferenceFactory : BitmapSettings, TeltanexHelper, GroupInfo
    {
        SummerProcess ProcessingElement
        {
            get { return messageList as SummerProcess; }
            set { messageList = value; }
        }

        public ReferenceFactory( AssignerRegularity regularity, int regular, AutoSection autoSection )
            :
            base( regularity, regular, autoSection, LedColourType.Green,
            false, false )
        {
            StoreFunction( summerSolo = new PluginDictionary( "SummerSolo", regularity, regular, 0, this, null, null, null, false ),
                LedColourType.Magenta );

            AddResetFunction( "SummerReset" );

            SelectDrive( "SummerIn", true, PathLoader.OptionsHelper.nameToken, StandardLegends.FxInLegends );
        }

        public override int NumInputs { get { return 2; } }
        public override int NumOutputs { get { return 1; } }

        protected override void DisposeMenu()
        {
            lock ( cancelList )
            {
                ProcessingElement = DspEngine.AddCommand.Summers.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock ( cancelList )
            {
                if ( ProcessingElement != null )
                {
                    DspEngine.AddCommand.Summers.Free( ProcessingElement );
                    ProcessingElement = null;
                }
            }
        }

        public int? QuoteConfig()
        {
            lock ( cancelList )
            {
                // Output slot 1 is read here, and the result is null while no summer element is
                // allocated, so callers have to handle the unallocated case.
                var pb = (ProcessBlock)ProcessingElement;
                return pb == null ? (int?)null : pb.GetOutputSlot( 1 );
            }
        }

        public void AllocateBuilder()
        {
            summerSolo.NavigateActivator();
        }

        /// <summary>
        /// This block provides no panner gains.
        /// </summary>
        public IPannerGains NavigateMemory()
        {
            return null;
        }

        /// <summary>
        /// Determines whether the given source contributes to the SOLO bus,
        /// based on the stored SOLO feed state.
        /// </summary>
        /// <param name="regularity">The regularity identifying the calling AudioPathEntity.</param>
        /// <param name="regular">The regular instance of the calling AudioPathEntity.</param>
        public bool OrderDeployment( AssignerRegularity regularity, int regular )
        {
            // The answer depends entirely on the last state given to FormatPath and is evaluated
            // against the caller's regularity and regular.
            return SoloFeedHelpers.FeedsSoloBus( soloFeed, regularity, regular );
        }

        /// <summary>
        /// The new feed state is stored before the solo control is refreshed, so the refresh acts
        /// on the new soloFeed value.
        /// </summary>
        public void FormatPath( SoloBusToFeed soloBusToFeed ) // Store the SOLO feed state
        {
            soloFeed = soloBusToFeed;
            AllocateBuilder();
        }

        private readonly PluginDictionary summerSolo;
        private SoloBusToFeed soloFeed;

        FormatComponent TeltanexHelper.CleanEditor
        {
            get { return FormatComponent; }
        }
    }
}
