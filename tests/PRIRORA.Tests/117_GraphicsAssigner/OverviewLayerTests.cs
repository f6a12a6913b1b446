using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Tests.RalneRenPlatform;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The overview layers (every visible path of their regularities, in whole rows) and the bank
    /// names and colours the layer manager gives its factory and query layers. Of the path
    /// regularities only the DAW channels have a range that the code gives, so they are the paths here.
    /// </summary>
    public class OverviewLayerTests : IDisposable
    {
        /// <summary>The path number map viewer, with the DAW channels' map as the audio server publishes it.</summary>
        private readonly PathNumMapFixture m_maps;

        private static RegularAndRegularity Daw(int regular) => new RegularAndRegularity(AssignerRegularity.PerDawChan, regular);

        public OverviewLayerTests()
        {
            m_maps = new PathNumMapFixture(AssignerRegularity.PerDawChan);
        }

        public void Dispose() => m_maps.Dispose();

        [Fact]
        public void AnOutputLayerOfOneRegularityListsItsPathsInWholeRowsOfTwelve()
        {
            int dawChannels = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerDawChan);
            var layer = new OutputLayerPerRegularity(AssignerRegularity.PerDawChan);

            Assert.True(layer.IsPopulated);
            int rows = (dawChannels + 11) / 12;
            Assert.Equal(rows * 12, layer.GetNumberOfRegulars());
            Assert.True(layer.GetRegular(5, out int regular, out AssignerRegularity regularity));
            Assert.Equal(Daw(5), new RegularAndRegularity(regularity, regular));
            Assert.Equal(dawChannels - 1, layer.IndexOfRegular(0, dawChannels - 1, AssignerRegularity.PerDawChan));
            Assert.False(layer.GetRegular(rows * 12, out regular, out regularity));

            List<RegularAndRegularity> paths = layer.GetPathsOfRegularity(AssignerRegularity.PerDawChan);
            Assert.Equal(Enumerable.Range(0, dawChannels).Select(Daw), paths.Take(dawChannels));
            Assert.All(paths.Skip(dawChannels), path => Assert.Equal(RegularAndRegularity.Empty, path));
            Assert.Empty(layer.GetPathsOfRegularity(AssignerRegularity.PerDawControlMidiPort));
        }

        [Fact]
        public void ABankIsNamedAfterTheRangeOfItsPathsAndAMixedOrEmptyBankIsNot()
        {
            var layer = new HeterogeneousLayer();
            layer.Add(new List<RegularAndRegularity> { Daw(0), Daw(1), Daw(2), Daw(3), Daw(7) });
            layer.FillToNextBank(12);
            layer.Add(new List<RegularAndRegularity> { Daw(9), new RegularAndRegularity(AssignerRegularity.PerDawControlMidiPort, 1) });
            layer.FillToNextBank(12);

            Assert.Equal(2, layer.NoOfBanks());
            Assert.Equal("PerDawChan 0-3,7", layer.DefaultBankName(1));
            Assert.Equal(AssignerLayerExtensions.MiscBankName, layer.DefaultBankName(2));
            Assert.Equal(AssignerLayerExtensions.MiscBankColour, layer.DefaultBankColour(1));
            Assert.Equal(Daw(9), layer.BankContent(2)[0]);
            Assert.Equal(12, layer.BankContent(2).Count);
            Assert.Null(layer.BankContent(3));
            Assert.Equal(string.Empty, new HeterogeneousLayer(new List<RegularAndRegularity> { RegularAndRegularity.Empty }).DefaultBankName(1));
        }

        [Fact]
        public void APartialBankIsPaddedToTwelveAndARunAfterASingleNumberIsNamedAsARange()
        {
            var layer = new HeterogeneousLayer();
            layer.Add(new List<RegularAndRegularity> { Daw(0), Daw(2), Daw(3) });

            Assert.Equal("PerDawChan 0,2-3", layer.DefaultBankName(1));
            List<RegularAndRegularity> content = layer.BankContent(1);
            Assert.Equal(12, content.Count);
            Assert.Equal(RegularAndRegularity.Empty, content[11]);
        }
    }
}
