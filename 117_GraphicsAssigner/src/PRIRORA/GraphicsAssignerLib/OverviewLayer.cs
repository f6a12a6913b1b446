using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Types.Graphics;
using PRIRORA.UtilsLib;
using System.Linq;
using ASControl = PRIRORA.NetworkTypes.Types.AudioSessiona.EventRecorder.Control;
using BBCControl = PRIRORA.NetworkTypes.Types.Broadcasting.BroadcastCoverageControl;
using DRControl = PRIRORA.NetworkTypes.Types.Dynamics.ControlType;
using GPControl = PRIRORA.NetworkTypes.Types.GPioManager.ControlType;
using MixerControl = PRIRORA.NetworkTypes.Types.Mixers.Control;
using SyncControl = PRIRORA.NetworkTypes.Types.Synchronisation.ControlType;
using TCAControl = PRIRORA.NetworkTypes.Types.TimeCodeAbstraction.TimeCodeGeneratorControl;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// In charge of storing a list of all Device IDs
    /// </summary>
    public class OverviewLayer : BaseOverviewLayer
    {
        public OverviewLayer(bool padded = true) : base(padded)
        { }

        /// <summary>
        /// Built once during static initialisation, so the transport control entry depends on
        /// HasDawControl as it was at that moment; later option changes are not reflected.
        /// </summary>
        private static readonly AssignerRegularity[] broadcasting = new AssignerRegularity[]
        {
            AssignerRegularity.mcr_Mixer,
            AssignerRegularity.mcr_TimeCodeGenerator,
            AssignerRegularity.mcr_SyncReference,
            AssignerRegularity.mcr_IRIS_DRCCTRL,
            AssignerRegularity.mcr_BroadcastMonitor,
            AssignerRegularity.mcr_BroadcastMonitorOutput,
            AssignerRegularity.mcr_TimeCodeAbstraction
        }
            .Concat(Options.Options.HasDawControl ? new AssignerRegularity[] { AssignerRegularity.mcr_TransportControl } : new AssignerRegularity[0])
            .ToArray();

        /// <summary>
        /// The live list also carries per-matrix channels and, depending on HasDawControl and
        /// SupportsOscControl at static initialisation, transport control and GPO setup.
        /// </summary>
        private static readonly AssignerRegularity[] live = new AssignerRegularity[]
        {
            AssignerRegularity.mcr_Mixer,
            AssignerRegularity.mcr_MixerOutput,
            AssignerRegularity.mcr_TimeCodeGenerator,
            AssignerRegularity.mcr_BroadcastCoverageControl,
            AssignerRegularity.mcr_SyncReference,
            AssignerRegularity.mcr_SyncConvertor,
            AssignerRegularity.mcr_IRIS_DRCCTRL,
            AssignerRegularity.mcr_IRIS_DRCCTRL_ProcChain,
            AssignerRegularity.mcr_TimeCodeAbstraction,
            AssignerRegularity.mcr_PerMatrixChannels,
            AssignerRegularity.mcr_TimeCodeAbstractionGenerator,
            AssignerRegularity.mcr_AudioSessionEventRecorder
        }
            .Concat(Options.Options.HasDawControl ? new AssignerRegularity[] { AssignerRegularity.mcr_TransportControl } : new AssignerRegularity[0])
            .Concat(Options.Options.SupportsOscControl ? new AssignerRegularity[] { AssignerRegularity.mcr_GPOSetup } : new AssignerRegularity[0])
            .ToArray();

        protected override AssignerRegularity[] GetRegularities()
        {
            // Live is checked first, so a console flagged as both live and broadcast gets the live
            // list.
            if (Options.Options.IsLiveFamily)
                return live;
            else if (Options.Options.IsBroadcastFamily)
                return broadcasting;

            PriroraAssert.Assert(false);
            return null;
        }
    }
}
