/*
 * Builds one RouterCardHost for each MADI connector in a range set up from the audio engine's
 * internal connector indices. Each host gets the shared environment and the connector's position
 * in the base range's connector sequence.
 */
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;

namespace PRIRORA.LocalIO
{
    internal sealed class BookmarkManagerConditionInfo : MadiIoRange
    {
        private readonly IEnvironment environment;

        /// <summary>
        /// The console sample rate status is cast straight to SampleRateStatus, and the range is
        /// created with TdmScheme.Invalid.
        /// </summary>
        public BookmarkManagerConditionInfo(IEnvironment environment, ConsoleSampleRateStatus sampleRateStatus):base(AudioEngine.InternalMadiConnectorIndices, (SampleRateStatus) sampleRateStatus, TdmScheme.Invalid)
        {
            this.environment = environment;
        }

        #region Operations
        public RouterCardHost[] LoadCondition()
        {
            return MadiConnectors.Select(CreateHost).ToArray();
        }
        /// <summary>
        /// The index comes from the indexed Select overload, so it is the zero-based position in
        /// MadiConnectors.
        /// </summary>
        private RouterCardHost CreateHost(MadiConnector connector, int index)
        {
            return new RouterCardHost(index, environment, connector);
        }
        #endregion
    }
}
