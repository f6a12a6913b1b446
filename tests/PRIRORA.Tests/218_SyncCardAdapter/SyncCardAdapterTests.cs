using System.Collections.Generic;
using PRIRORA.SyncCardAdapterLib.Midi;
using PRIRORA.SyncCardInterface;
using Xunit;
using MidiMessage = PRIRORA.NetworkTypes.MidiLib.MidiMessage;

namespace PRIRORA.Tests.SyncCardAdapter
{
    /// <summary>
    /// The sync card adapter's MIDI input driver, which the adapter subscribes to the card's raw MIDI
    /// (ISyncCard.RawMidiDataArrived): the card's bytes, however the card splits them, reach the MIDI
    /// routing as whole messages.
    /// </summary>
    public class SyncCardAdapterTests
    {
        [Fact]
        public void CardsRawMidiReachesTheMidiRoutingAsWholeMessages()
        {
            var driver = new InputDriver();
            var routed = new List<MidiMessage>();
            driver.GeneratedActivity += (s, e) => routed.Add((MidiMessage)e.Data);

            // A note-on split across two reports, then a controller change.
            driver.OnRawMidiDataArrived(null, new RawMidiDataEventArgs { RawMidiData = new byte[] { 0x91, 0x40 } });
            Assert.Empty(routed);
            driver.OnRawMidiDataArrived(null, new RawMidiDataEventArgs { RawMidiData = new byte[] { 0x7F, 0xB1, 0x07, 0x64 } });

            Assert.Equal(2, routed.Count);
            Assert.Equal(MidiMessage.Command.NoteOn, routed[0].CommandType);
            Assert.Equal(1, routed[0].Channel);
            Assert.Equal(0x40, routed[0].GetNote());
            Assert.Equal(new byte[] { 0xB1, 0x07, 0x64 }, routed[1].Message);
        }
    }
}
