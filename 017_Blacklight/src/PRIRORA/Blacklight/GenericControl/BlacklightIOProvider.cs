/*
 * Exports the shared Blacklight IO provider. It splits the MADI IO range into fixed blocks of
 * connectors per Blacklight port and looks up each port's Dante sample-rate status from the audio
 * engine.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using AudioEngineLib;
    using BulkIO;
    using BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using NetworkTypes;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IBlacklightEnvironment))]
    [Export(typeof(IProvidesBlacklightBridgeMadiResources))]
    public sealed partial class BlacklightIOProvider : IBlacklightEnvironment,
                                                      IProvidesBlacklightBridgeMadiResources,
                                                      IProvidesDualDomainMadiResources
    {
        private const int maxMadiConnectorsPerBlacklightPort = 8;

        public IEnumerable<MadiConnector> GetMadiConnectors(int blacklightPortIndex)
        {
            // Port n gets connectors n*8 to n*8+7; for example, port 2 skips 16 and takes the next
            // 8. Past the end of the range the result is short or empty, not an error.
            return this.MadiIoRange.MadiConnectors.Skip(blacklightPortIndex * maxMadiConnectorsPerBlacklightPort)
                       .Take(maxMadiConnectorsPerBlacklightPort);
        }

        public SampleRateStatus GetDanteSampleRateStatus(int blacklightPortIndex)
        {
            var dspIndex = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, blacklightPortIndex);
            return AudioEngine.Instance.GetActiveDspBlacklightDeviceDanteSampleRateStatus(dspIndex);
        }
    }
}
