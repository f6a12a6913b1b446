/*
 * Splits the connectors it is given into a leading group, which is wired to consecutive TDM slot
 * blocks, and a remainder, which is disconnected. The constructor derives the block size and the
 * group size from the sample rate. CheckServerAndExtractControl then applies them to the connector
 * array in order.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Configures MADI ports for DSP audio I/O.
    /// </summary>
    internal class AddinStream : ServerService
    {
        private readonly int envHostDriveLength;
        private readonly ushort numAccessNamesPerMadiPort;

        public AddinStream(SampleRate register)
        {
            numAccessNamesPerMadiPort = register.MadiConnectionChannelCount();
            // Number of connectors that get slots: the Blacklight channel count divided by the
            // per-connector MADI channel count, with integer division dropping any remainder.
            envHostDriveLength = (register.BlacklightConnectionChannelCount())/numAccessNamesPerMadiPort;
        }

        public override void CheckServerAndExtractControl(IEnumerable<MadiConnector> env)
        {
            PriroraAssert.Assert(env != null);

            var madiConnectors = env.ToArray();

            // Configure the front ports
            var startSlot = madiConnectors.First().Index*numAccessNamesPerMadiPort;
            foreach (var madiConnector in madiConnectors.Take(envHostDriveLength))
            {
                madiConnector.ConfigureConnectionsToTdmSlots(numAccessNamesPerMadiPort, startSlot);
                startSlot += numAccessNamesPerMadiPort;
            }

            // Disconnect any other connections
            foreach (var madiConnector in madiConnectors.Skip(envHostDriveLength))
            {
                madiConnector.DisconnectFromTdmSlots();
            }
        }
    }
}
