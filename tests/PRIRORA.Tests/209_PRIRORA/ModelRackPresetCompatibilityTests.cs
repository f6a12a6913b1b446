using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class ModelRackPresetCompatibilityTests
    {
        /// <summary>
        /// Rack presets load from the console's own model and every other model of its family, never from the
        /// other family's.
        /// </summary>
        [Fact]
        public void RackPresetsLoadFromTheConsolesModelFamily()
        {
            Model current = ConsoleModelViewer.Made.CurrentModel.GetValue();
            Model other = current == Model.L300 ? Model.L500 : Model.L300;

            var models = ModelRackPresetCompatibility.ModelsToLoadFrom;

            Assert.True(current.IsInLiveFamily());
            Assert.Contains(current, models);
            Assert.Contains(other, models);
            Assert.DoesNotContain(Model.BroadcastT80, models);
            Assert.True(models.All(m => m.IsInLiveFamily()));
        }
    }
}
