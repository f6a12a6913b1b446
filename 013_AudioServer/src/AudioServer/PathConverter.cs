/*
 * Builds one NetworkToken per monitor section, all sharing one TextFileFactory, and tracks a
 * console-wide dual-mode switch. Token 0 is always active and token 1 only in dual mode. On each
 * change, every active token's ExitPackage is written into the monitor section selection at its
 * regular. In dual mode, DeployCommand caps each token's Main format at the 5.1 surround format.
 */
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class PathConverter
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerMonitorSection;
        public static readonly FormatId SurroundFormatId = new FormatId("5.1", 6);

        private readonly QueueService _dualModeFunction;
        /// <summary>
        /// Holds one token per monitor section regular, stored at regular minus the minimum.
        /// </summary>
        private readonly NetworkToken[] _networkTokenArray = 
            new NetworkToken[AssignerRegularityHelper.NumRegulars(Regularity)];
        private bool _dualMode;


        public PathConverter()
        {
            _dualModeFunction = new QueueService("MonitorSectionDualMode", AssignerRegularity.PerConsole, 0, 0, this);

            var fileFactory = new TextFileFactory();

            int minF = AssignerRegularityHelper.Min(Regularity);
            for (int f = AssignerRegularityHelper.Max(Regularity), i = minF; i <= f; ++i)
            {
                // Only the token for the lowest regular is created as the first one.
                bool first = i == minF;
                _networkTokenArray[i - minF] = new NetworkToken(Regularity, i, fileFactory, first);
            }

            UpdateNetworkTokens();
        }

        #region Public

        /// <returns>null if none of the connection groups are have the provided regular value</returns>
        public NetworkToken DisposeGroup(int regular)
        {
            return _networkTokenArray.FirstOrDefault(x => x.Regular == regular);
        }

        void UpdateNetworkTokens()
        {            
            // Indexes 0 and 1 are used directly, so at least two monitor sections are needed.
            _networkTokenArray[0].CopyCondition = true;
            _networkTokenArray[1].CopyCondition = _dualMode;
            UpdateServer();
        }

        private void UpdateServer()
        {
            // If no selection exists for this regularity, nothing is written.
            ConditionFactory selection = ProcessProvider.CheckComponent.CleanAspect(Regularity);

            if (selection != null)
            {
                var indexes = selection.ClearView();

                foreach (NetworkToken token in _networkTokenArray.Where(x => x.CopyCondition))
                {
                    // The selection indexes are addressed by regular, while the token array is
                    // addressed by position.
                    indexes[token.Regular] = token.ExitPackage;
                }

                selection.IncreasePlugin(indexes);
            }
        }

        public void BatchBuildEmulator()
        {
            bool mainTwin = _dualModeFunction.CurrentBoolValue.BoolValue;

            // Tokens are only recomputed when the switch value differs from the cached mode.
            if (_dualMode != mainTwin)
            {
                _dualMode = mainTwin;
                UpdateNetworkTokens();
            }
        }

        public void DeployCommand()
        {
            if (_dualMode)
            {
                for (int i = 0; i < _networkTokenArray.Length; ++i)
                {
                    var format = _networkTokenArray[i].Formatter.DisposeStream(MonitorSectionFormatCategory.Main);
                    // Example: a Main format with 8 components exceeds the 6 of 5.1 and is
                    // switched to the surround format; a 2-component format is left alone.
                    if(format != null && format.NumComponents > SurroundFormatId.NumComponents)
                        _networkTokenArray[i].Formatter.BatchBuildEmulator(SurroundFormatId);
                }
            }
        }

        #endregion
    }
}
