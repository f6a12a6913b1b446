/*
 * Two TreeNodeManager subclasses each register a handler for one DSP message and turn its payload
 * into DeviceDictionary entries passed to InsertTeltanex. OutlineFactory handles message 68 and
 * reads a fixed number of records, one per port, each with two version words, a device location
 * and an SRC flag. NetworkLayout handles message 65 only from the active connection, reading
 * version words for exactly ports 0 and 1. ClientSerializer maps raw ActivityTable codes to
 * SampleRate values for the Blacklight sample rate lookup.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Controls lifetime of (and association between) DanteDevice object and hardware.
    /// </summary>
    class OutlineFactory : TreeNodeManager
    {
        internal OutlineFactory(DspConnections dspConnections)
            : base(dspConnections)
        {
            // The handler is registered only after the base constructor has run.
            DspConnections.RegisterNetwork(68, IncreaseWindow);
        }

        internal override void IncreaseWindow(QueueLoader loader)
        {
            var dspRedundancyRank = loader.RegisterNetwork.DspRedundancyRank;

            // The record count comes from TreeNodeManager.categoryHeader, not from the message,
            // and each record's index becomes its port index.
            for(var entryIndex = 0; entryIndex < TreeNodeManager.categoryHeader; entryIndex++)
            {
                var lowerBits = loader.UnregisterResource();
                var upperBits = loader.UnregisterResource();
                // Cast to BlacklightDeviceLocation without a range check.
                var deviceLocation = loader.ResolveDatabase();
                // Only a value of exactly 1 counts as having SRC.
                var hasSrc = loader.ResolveDatabase() == 1;
                InsertTeltanex(new DeviceDictionary()
                                     {
                                        DspCoreRedundancyRank = dspRedundancyRank,
                                        BlacklightPortIndex = entryIndex, 
                                        LowerVer = lowerBits, 
                                        UpperVer = upperBits,
                                        DeviceLocation = (BlacklightDeviceLocation)deviceLocation,
                                        DeviceHasSrc = hasSrc
                                    });
            }
        }
    }

    static class ClientSerializer
    {
        /// <summary>
        /// Invalid, and every code not listed, has no entry, so its lookup fails. None maps to
        /// SampleRate.None and succeeds.
        /// </summary>
        private static readonly Dictionary<ActivityTable, SampleRate> mTagMap = new Dictionary<ActivityTable, SampleRate>
        {
            {ActivityTable.None, SampleRate.None},
            {ActivityTable.Rate32k, SampleRate.SampleRate32k},
            {ActivityTable.Rate44k1, SampleRate.SampleRate41k},
            {ActivityTable.Rate48k, SampleRate.SampleRate48k},
            {ActivityTable.Rate88k2, SampleRate.SampleRate88k2},
            {ActivityTable.Rate96k, SampleRate.SampleRate96k},
            {ActivityTable.Rate176k4, SampleRate.SampleRate176k},
            {ActivityTable.Rate192k, SampleRate.SampleRate192k},
            {ActivityTable.Rate352k8, SampleRate.SampleRate352k8},
            {ActivityTable.Rate384k, SampleRate.SampleRate384k},
        };

        /// <summary>
        /// Extension method, so callers write ((ActivityTable)raw).ClonePane(out rate); it returns
        /// false for any code without an entry.
        /// </summary>
        public static bool ClonePane(this ActivityTable srcRate, out SampleRate sampleRate)
        {
            return mTagMap.TryGetValue(srcRate, out sampleRate);
        }
    }

    internal class NetworkLayout : TreeNodeManager
    {
        internal NetworkLayout(DspConnections dspConnections)
            : base(dspConnections)
        {
            DspConnections.RegisterNetwork(65, IncreaseWindow);
        }

        internal override void IncreaseWindow(QueueLoader loader)
        {
            // Messages from a non-active connection are dropped before anything is read.
            if(!DspConnections.MessageSourceIsActiveConnection(loader.RegisterNetwork))
                return;

            // The payload gives both ports' lower words before both upper words, not one port at a
            // time.
            var firstPortLowerBits = loader.UnregisterResource();
            var secondPortLowerBits = loader.UnregisterResource();
            var firstPortUpperBits = loader.UnregisterResource();
            var secondPortUpperBits = loader.UnregisterResource();

            var dspRedundancyRank = loader.RegisterNetwork.DspRedundancyRank;

            // Both entries take the rank of the connection that sent the message.
            InsertTeltanex(new DeviceDictionary { BlacklightPortIndex = 0, LowerVer = firstPortLowerBits, UpperVer = firstPortUpperBits, DspCoreRedundancyRank = dspRedundancyRank });
            InsertTeltanex(new DeviceDictionary { BlacklightPortIndex = 1, LowerVer = secondPortLowerBits, UpperVer = secondPortUpperBits, DspCoreRedundancyRank = dspRedundancyRank });
        }

    }
}
