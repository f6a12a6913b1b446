/*
 * Configures the FX front panel's function groups by overriding the build hooks of its base
 * builder. Function groups run the base build before the FX function-panel bay groups. Helper
 * functions are deferred through a callback registered with the rack object builder. Selection
 * functions set up the swapper for function-panel slot contents.
 */
using NetworkTypes = PRIRORA.NetworkTypes;
using GraphicsAssignerLib = PRIRORA.GraphicsAssignerLib;
using static PRIRORA.GraphicsAssignerLib.EffectFunctionGroup;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared;
using static PRIRORA.GraphicsAssignerLib.GroupHelpers.InsertRackObjectBuilder;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class FXFPFunctionsGroups : DetailsFPFunctionsGroupBuilder
    {

        public const int NumGraphicEQPages = 3;
        public const int NumMEQPages = 3;
        public const int NumDrawEQPages = 3;

        public const int NumPEQBands = 10;
        public const int NumPEQ6Bands = 6;

        public FXFPFunctionsGroups()
        {
            
        }

      

        protected override void BuildControlGroups()
        {
         
        }

        protected override void BuildFunctionGroups()
        {
            // The base groups are built before the FX function-panel bay groups are added.
            base.BuildFunctionGroups();
            BuildFXFunctionPanelBayFunctionGroups();   
        }

        protected override void BuildHelperFunctions()
        {
            // Nothing is built here. The builder calls BuildHelperFunctionsWhenRackObjectsUsed
            // when a rack object is first used.
            RackObjectBuilder.RegisterCallbackWhenRackObjectUsedForFirstTime(  BuildHelperFunctionsWhenRackObjectsUsed );
        }

        protected override void BuildSelectionFunctions()
        {
            BuildFunctionPanelSlotContentGroupSwapper();
        }


        /// <summary>
        /// Maps each of the six reverb hall variants to its panel title; any other rack type yields
        /// an empty string.
        /// </summary>
        private static string GetReverbHallFunctionPanelTitle(EffectsRackType reverbHallType)
        {
            string reverbHallTitle;
            switch (reverbHallType)
            {
                case (EffectsRackType.ReverbHall): reverbHallTitle = "Hall Reverb"; break;
                case (EffectsRackType.ReverbHallRecordingRoom): reverbHallTitle = "RecRoom"; break;
                case (EffectsRackType.ReverbHallStadium): reverbHallTitle = "Stadium"; break;
                case (EffectsRackType.ReverbHallCathedral): reverbHallTitle = "Cathedral"; break;
                case (EffectsRackType.ReverbHallTight): reverbHallTitle = "Tight"; break;
                case (EffectsRackType.ReverbHallAmbient): reverbHallTitle = "Ambient"; break;
                default: reverbHallTitle = string.Empty; break;
            }
            return reverbHallTitle;
        }

    }
}
