/*
 * Holds the provider's MADI IO range and forwards that range's sample-rate status. The range is
 * created once per instance from the remote MADI connector indices, the console sample-rate status
 * and a TDM scheme chosen by option.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using ConsoleIO;
    using PRIRORA.IODevice;
    using UtilsLib;

    public sealed partial class BlacklightIOProvider
    {
        /// <summary>
        /// The static MadiTdmScheme is evaluated when this field is initialised, so a later change
        /// of the option does not alter an existing range.
        /// </summary>
        private readonly BulkIO.GenericControl.MadiIoRange madiIoRange =
            new BulkIO.GenericControl.MadiIoRange(AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices,
                                                   AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices,
                                                   AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices,
                                                   ConsoleSampleRateStatus.Instance,
                                                   MadiTdmScheme);

        public BulkIO.GenericControl.MadiIoRange MadiIoRange
        {
            get { return this.madiIoRange; }
        }

        private static BulkIO.TdmScheme MadiTdmScheme
        {
            get
            {
                if (!Options.Options.CanLockToMadiOverBlacklight)
                {
                    return BulkIO.TdmScheme.InterleavedPorts;
                }

                return BulkIO.TdmScheme.Block;
            }
        }

        public SampleRateStatus SampleRateStatus
        {
            get { return this.MadiIoRange.SampleRateStatus; }
        }

        public IControlsSrc SrcController
        {
            // Always null, so callers get no IControlsSrc from this provider.
            get { return null; }
        }
    }
}
