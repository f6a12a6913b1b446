using System;
using AudioEngine;
using PRIRORA.AudioEngineLib;
using Xunit;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The engine's fixed maps (DSP route slots, shared memory offsets with Blacklight) and the
    /// command body writer. Options selects the live DSP, so the live layouts apply.
    /// </summary>
    public class AudioEngineTests
    {
        [Fact]
        public void FixedRoutesAcceptOnlySlotsOfTheLiveLayout()
        {
            Assert.Equal(0, FixedRoutes.SILENCE);
            Assert.Equal(128, FixedRoutes.IO_START_SLOT);
            Assert.True(FixedRoutes.IsValidFixedRoute(FixedRoutes.SILENCE));
            Assert.True(FixedRoutes.IsValidFixedRoute(FixedRoutes.PSE_DUCK_SC_START_SLOT));
            // Past the last live block, below zero, and a broadcast-only block left at the sentinel.
            Assert.False(FixedRoutes.IsValidFixedRoute(17136));
            Assert.False(FixedRoutes.IsValidFixedRoute(-1));
            Assert.False(FixedRoutes.IsValidFixedRoute(FixedRoutes.LT_RT_DECODER_START_SLOT));
        }

        [Fact]
        public void SharedMemoryOffsetsFollowTheLiveEngine()
        {
            Assert.Equal(14320, ResourceQueue.propStore);
            Assert.True(ResourceQueue.ExitBookmark(ResourceQueue.propStore));
            Assert.False(ResourceQueue.ExitBookmark(14336));
            Assert.False(ResourceQueue.ExitBookmark(ResourceQueue.parentQuery));
        }

        [Fact]
        public void CommandBodyIsWrittenLittleEndianAndCannotGrow()
        {
            ConfigQueue queue = ConfigQueue.UnregisterEditor(42, 8);
            queue.DisconnectDialog(5);
            queue.QuoteOptions(true);
            queue.SplitStore(0xAB);

            Assert.Equal(42, queue.CommandNum);
            Assert.Equal(6, queue.LoadControl);
            Assert.Equal(new byte[] { 5, 0, 0, 0, 1, 0xAB }, new ArraySegment<byte>(queue.InsertPane, 0, queue.LoadControl));
            Assert.Throws<NotSupportedException>(() => queue.DisconnectDialog(1));
        }
    }
}
