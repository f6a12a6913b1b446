using System.Collections.Generic;
using System.Linq;
using PRIRORA.LiveTabletBridge;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's layer navigation: the console's paths are dealt out to layers of five banks of
    /// the tablet's strips, in order; the slots past the last path are NotSet.
    /// </summary>
    public class LayerDataHelperTests
    {
        [Fact]
        public void PathsAreDealtToFiveBanksALayerAndTheRestAreNotSet()
        {
            var paths = Enumerable.Range(1, 13).Select(r => new RegularAndRegularity(AssignerRegularity.PerChan, r)).ToList();

            LayerDataHelper.GetLayerDataFromPaths(paths, 2, paths.Count, out List<LayerData> layers);

            Assert.True(layers.Count >= 2);
            Assert.Equal(new[] { 1, 2 }, layers.Take(2).Select(l => l.LayerRegular));
            Assert.All(layers, l => Assert.Equal(new[] { 1, 2, 3, 4, 5 }, l.Banks.Select(b => b.BankRegular)));
            Assert.Equal(new[] { 1, 2 }, layers[0].Banks[0].Regulars.Select(p => p.Regular));
            Assert.Equal(new[] { 9, 10 }, layers[0].Banks[4].Regulars.Select(p => p.Regular));
            Assert.Equal(new[] { 11, 12 }, layers[1].Banks[0].Regulars.Select(p => p.Regular));
            Assert.Equal(AssignerRegularity.PerChan, layers[1].Banks[1].Regulars[0].Regularity);
            Assert.Equal(13, layers[1].Banks[1].Regulars[0].Regular);
            Assert.Equal(RegularAndRegularity.NotSet, layers[1].Banks[1].Regulars[1]);
            Assert.All(layers[1].Banks.Skip(2), b => Assert.All(b.Regulars, p => Assert.Equal(RegularAndRegularity.NotSet, p)));
        }
    }
}
