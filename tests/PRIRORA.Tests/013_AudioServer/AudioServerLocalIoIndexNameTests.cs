using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The compact IO index names of local domain names (LocalIoIndexNameDisplayHandler): a channel shows its
    /// outputs as "Op", an aux leaves a plain output out, the monitor section shortens every "Insert".
    /// </summary>
    public class AudioServerLocalIoIndexNameTests
    {
        [Fact]
        public void IoIndexNamesAreShortenedPerSubHost()
        {
            Assert.Equal("Op", LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Channel, "Output"));
            Assert.Equal("Rec", LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Channel, "Record Send"));
            Assert.Equal(string.Empty, LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Aux, "Output"));
            Assert.Equal("Ins Return", LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.MonitorSection, "Insert Return"));
            Assert.Equal("Output", LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Gpi, "Output"));
        }
    }
}
