using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The short physical device names of local domain names (LocalDomainNameDisplayHandlers): each local
    /// subhost formats the slot and I/O parts of a 'host.subhost.slot.io' name its own way.
    /// </summary>
    public class AudioServerLocalDomainNameDisplayTests
    {
        [Fact]
        public void LocalSubHostsFormatTheirDomainNames()
        {
            var channel = new DomainName("Desk.Chan.12 Vox.Output");
            Assert.Equal("Chan 12 Op", LocalDomainNameDisplayHandlers.Handlers[SubHostID.Channel](channel));

            var aux = new DomainName("Desk.Aux.3 Foldback.Output");
            Assert.Equal("Aux 3", LocalDomainNameDisplayHandlers.Handlers[SubHostID.Aux](aux));

            var rack = new DomainName("Desk.FX.Rack 1, Slot 4 \nWrite.In");
            Assert.Equal("Write (R1,S4)", LocalDomainNameDisplayHandlers.Handlers[SubHostID.EffectsRack](rack));

            var madi = new DomainName("Desk.MADI.1.7");
            Assert.Equal("MADI 7", LocalDomainNameDisplayHandlers.Handlers[SubHostID.Madi](madi));
        }
    }
}
