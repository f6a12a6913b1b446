using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// ConsoleIO's sub host IDs as the console labels and layers them: every ID of the current
    /// product has a default title, the scene and GPIO logic sub hosts hold only an I/O layer and the
    /// rest both DSP and I/O layers.
    /// </summary>
    public class ConsoleIOSubHostTests
    {
        [Fact]
        public void EverySubHostOfTheProductHasATitleAndItsLayers()
        {
            foreach (SubHostID id in SubHostIdExtensions.AllInCurrentProduct)
            {
                Assert.False(string.IsNullOrEmpty(id.GetDefaultTitle()));
            }

            Assert.Equal("Analogue", SubHostID.Analogue.GetDefaultTitle());
            Assert.Equal(Layers.Io, SubHostID.Scene.GetLayers());
            Assert.Equal(Layers.Io, SubHostID.GpioLogicBlock.GetLayers());
            Assert.Equal(Layers.Dsp | Layers.Io, SubHostID.Channel.GetLayers());
        }

        [Fact]
        public void AnIdOutsideTheEnumHasNoTitle()
        {
            Assert.Throws<KeyNotFoundException>(() => ((SubHostID)(-1)).GetDefaultTitle());
        }
    }
}
