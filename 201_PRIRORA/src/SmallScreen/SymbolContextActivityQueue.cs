/*
 * Builds the Small Screen effects screen's assigner groups on top of GroupBuilder: one control
 * group, plus one function group for each generic-counter specifier. Each of these groups holds a
 * "DSPDeallocated" entry followed by one child group per rack type in a fixed list. The
 * BuildControlGroups and BuildFunctionGroups overrides each hand off to one private builder. Child
 * groups come from SharedSmallScreenEffectsGroups, except FxAutoBpm, which is built locally as an
 * empty control group and an EffectFunctionGroup. Both builders walk the same static list, so
 * their children line up by rack type.
 */
using System;

namespace SmallScreen
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders;

    /// <summary>
    /// This class builds control and function groups for Small Screen.
    /// </summary>
    internal class SymbolContextActivityQueue :
        GroupBuilder
    {
        /// <summary>
        /// Name passed to each specifier's ToFunctionGroupId, so every function group built in
        /// BuildFxScreenFunctions shares this name and differs only by its specifier.
        /// </summary>
        public const string optionsInitialized = "SSFXFunctions";
        /// <summary>
        /// Id of the screen control group; its Regularity, Regular and Index values also seed the
        /// specifier for every child control group, so changing them moves all children as well.
        /// </summary>
        public static readonly ControlGroupId outputAvailable = new ControlGroupId( "SSFXScreen" , AssignerRegularity.Update , 1 , 0 );

        public SymbolContextActivityQueue()
        {
            return;
        }


        /// <summary>
        /// Both builders iterate this array in this order, so child control groups and child
        /// function groups come out in the same sequence; adding a type here adds it to both sides,
        /// and FxAutoBpm is routed to the local builders instead of the shared ones.
        /// </summary>
        private static readonly EffectsRackType[] pathHandle = new EffectsRackType[]
        {
            EffectsRackType.Limiter,
            EffectsRackType.FxAutoBpm,
            EffectsRackType.EQFourBand,
            EffectsRackType.EQThreeBand,
            EffectsRackType.EQTwoBand,
            EffectsRackType.EQParamTwoBand ,
            EffectsRackType.EQParamNameTwoBand,
            EffectsRackType.EQTwoBandMode,
            EffectsRackType.Impairment,
            EffectsRackType.ImpairmentTwoBand,
            EffectsRackType.PreampAndFilters,
            EffectsRackType.Gain,
            EffectsRackType.InputDelay,
            EffectsRackType.Insert,
            EffectsRackType.Filters,
            EffectsRackType.Preamp,
            EffectsRackType.DirectOut,
            EffectsRackType.Gate,
            EffectsRackType.Expander,
            EffectsRackType.Ducker,
            EffectsRackType.Sidechain,
            EffectsRackType.Reverb,
            EffectsRackType.ReverbParams,
            EffectsRackType.Chorus,
            EffectsRackType.Flanger,
            EffectsRackType.Phaser,
            EffectsRackType.Pitch,
            EffectsRackType.DeEsser,
            EffectsRackType.Input,
            EffectsRackType.Echo,
            EffectsRackType.EchoTempoSync,
            EffectsRackType.EchoDualTimeFreeEnhanced,
            EffectsRackType.EchoDualTimeFreeBasic,
            EffectsRackType.EchoFeedback,
            EffectsRackType.MbComp,
            EffectsRackType.MbCompPlus,
            EffectsRackType.Eq,
            EffectsRackType.EQParams,
            EffectsRackType.EQParamNames,
            EffectsRackType.Compressor,
            EffectsRackType.InsertA,
            EffectsRackType.InsertB,
            EffectsRackType.Transient,
            EffectsRackType.Saturation,
            EffectsRackType.Exciter,
            EffectsRackType.DualCompressor,
            EffectsRackType.LowCut,
            EffectsRackType.HighCut,
            EffectsRackType.Dynamics,
            EffectsRackType.Routing,
            EffectsRackType.Sends,
            EffectsRackType.AuxSends,
            EffectsRackType.AuxParams,
            EffectsRackType.Returns,
            EffectsRackType.AutoGain,
            EffectsRackType.Aux,
            EffectsRackType.VcaAux,
            EffectsRackType.Pipeline,
            EffectsRackType.Automix,
            EffectsRackType.DynamicAutomix,
            EffectsRackType.VCA,
            EffectsRackType.TrackControl,
            EffectsRackType.ChannelName,
            EffectsRackType.Panner,
            EffectsRackType.WidthBasic,
            EffectsRackType.WidthEnhacned,
            EffectsRackType.WidthM50PhaseToSide,
        };


        protected override void BuildControlGroups()
        {
            // Build controls
            BuildFxScreenControls();

            return;
        }


        protected override void BuildFunctionGroups()
        {
            // Build entries
            BuildFxScreenFunctions();

            return;
        }


        private void BuildFxScreenControls()
        {
            ControlGroup controlGroup = new ControlGroup( outputAvailable )
                .AddControl( "DSPDeallocated" );

            // The specifier copies the parent id's fields so each child id derived through
            // ToControlGroupId carries the same regularity, regular flag and index as the screen
            // group.
            ControlGroupSpecifier specifier = new ControlGroupSpecifier( outputAvailable.Regularity , outputAvailable.Regular , outputAvailable.Index );


            foreach ( EffectsRackType type in pathHandle )
            {
                // DeletePane picks the builder for this type, and the result is nested under the
                // screen group in array order.
                controlGroup.AddControlGroup( DeletePane( type , specifier ) );
            }


            return;
        }


        private void BuildFxScreenFunctions()
        {
            AssignerRegularity regularity = AssignerRegularity.GenericCounter;

            // One function group is built per specifier returned for GenericCounter; the two null
            // arguments are passed through unchanged.
            foreach ( FunctionGroupSpecifier specifier in GroupBuilder.GetFunctionGroupSpecifiers( regularity , null , null ) )
            {
                // Each group starts with a remote "DSPDeallocated" function, matching the
                // "DSPDeallocated" control on the screen control group.
                FunctionGroup flowGroup = new FunctionGroup( specifier.ToFunctionGroupId( optionsInitialized ) )
                    .AddFunction( "DSPDeallocated" , AssignerRegularity.GenericCounter , null , 0 , AssignerFunctionLocation.Remote );


                foreach ( EffectsRackType type in pathHandle )
                {
                    flowGroup.AddFunctionGroup( AttachGroup( type , specifier ) );
                }
            }


            return;
        }

        /// <summary>
        /// For FxAutoBpm this returns a group from SelectStub; every other type goes to
        /// SharedSmallScreenEffectsGroups.BuildControlGroup with the unchanged specifier.
        /// </summary>
        private ControlGroup DeletePane( EffectsRackType queryHeader , ControlGroupSpecifier currentKeywords )
        {
            if ( queryHeader == EffectsRackType.FxAutoBpm )
            {
                return SelectStub( currentKeywords );
            }
            return SharedSmallScreenEffectsGroups.BuildControlGroup( queryHeader , currentKeywords );
        }
        /// <summary>
        /// Function-side counterpart of DeletePane, with the same FxAutoBpm split, so both sides
        /// treat that type alike.
        /// </summary>
        private FunctionGroup AttachGroup( EffectsRackType queryHeader , FunctionGroupSpecifier currentKeywords )
        {
            if ( queryHeader == EffectsRackType.FxAutoBpm )
            {
                return SelectConfig( currentKeywords );
            }
            return SharedSmallScreenEffectsGroups.BuildFunctionGroup( queryHeader , currentKeywords );
        }

        /// <summary>
        /// Returns a group named "FxAutoBpm" under the given specifier, with no controls added.
        /// </summary>
        private static ControlGroup SelectStub( ControlGroupSpecifier queryHeader )
        {
            return new ControlGroup( queryHeader.ToControlGroupId( "FxAutoBpm" ) );
        }
        /// <summary>
        /// Wraps the FxAutoBpm type in an EffectFunctionGroup named "FxAutoBpmFunctions"; no
        /// functions are added here, and the third argument is passed as null.
        /// </summary>
        private static FunctionGroup SelectConfig( FunctionGroupSpecifier queryHeader )
        {
            return new EffectFunctionGroup( queryHeader.ToFunctionGroupId( "FxAutoBpmFunctions" ) , EffectsRackType.FxAutoBpm , null );
        }
    }
}
