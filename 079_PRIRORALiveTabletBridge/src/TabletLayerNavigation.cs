using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
// ReSharper disable UnusedMember.Local

namespace PRIRORA.LiveTabletBridge
{
    /// <summary>
    /// Data that contains info on the name of a Layer
    /// </summary>
    public class LayerData
    {
        public int LayerRegular { get; set; }
        /// <summary>
        /// If we have layer names in the console config this will be filled in
        /// </summary>
        public string LayerName;

        /// <summary>
        /// A list of all of our banks that build the interface
        /// </summary>
        public List<BankData> Banks { get; set; }
    }

    /// <summary>
    /// Data to help us build the interface, specifically which out routes belong to which bank
    /// </summary>
    public class BankData
    {
        /// <summary>
        /// Which bank we are. A1 would be Bank 1 etc
        /// </summary>
        public int BankRegular { get; set; }
        public string BankDisplayName { get; set; }

        /// <summary>
        /// All of the out routes that make up this Bank.
        /// Note that these may be the 'Not Set' value if there is no strip there for us to display
        /// </summary>
        public List<RegularAndRegularity> Regulars { get; set; }
    }

    public static class LayerDataHelper
    {
        /// <summary>
        /// Splits the paths into layers of five banks, each bank holding numStrips slots, so one
        /// layer takes 5 * numStrips paths. Slots past numPaths become NotSet. Layers keep being
        /// added while paths remain, and until NumRegulars(Layer) layers exist, so there is always
        /// at least one. For example, with 8 strips and 50 paths, layer 1 holds paths 0-39 and
        /// layer 2 holds paths 40-49 followed by 30 NotSet slots. numStrips must be positive and
        /// numPaths must not exceed pathsIn.Count.
        /// </summary>
        public static void GetLayerDataFromPaths(List<RegularAndRegularity> pathsIn, int numStrips, int numPaths, out List<LayerData> layerData)
        {
            var pathsIndex = 0;
            var layerIndex = 0;

            layerData = new List<LayerData>();
            
            //instead of base 0 lists, our layers and bank regulars are base 1, so they will start at 1 here
            while (pathsIndex < numPaths || (pathsIndex == 0 || layerIndex < AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerLayer)))
            {
                layerIndex++;
                var newLayer = new LayerData()
                {
                    LayerRegular = layerIndex,
                    Banks = new List<BankData>()
                };

                // Every layer has exactly five banks, numbered 1 to 5.
                int numBanks = 5;

                for (int bankIndex = 0; bankIndex < numBanks; bankIndex++)
                {
                    var bankRegulars = new List<RegularAndRegularity>();

                    for (int stripIndex = 0; stripIndex < numStrips; stripIndex++)
                    {
                        if (pathsIndex < numPaths)
                        {
                            var type = pathsIn[pathsIndex].Regularity;
                            var reg = pathsIn[pathsIndex].Regular;
                            bankRegulars.Add(new RegularAndRegularity(type, reg));
                        }
                        else
                        {
                            bankRegulars.Add(RegularAndRegularity.NotSet);
                        }

                        // Advances for NotSet slots too, so slot positions stay aligned across
                        // banks and layers even after the paths run out.
                        pathsIndex++;
                    }

                    var newBank = new BankData()
                    {
                        BankRegular = bankIndex + 1,
                        Regulars = bankRegulars
                    };

                    newLayer.Banks.Add(newBank);
                }

                layerData.Add(newLayer);
            }
        }
    }
}
