/*
 * Builds the SrcIn assigner function bound to the audio engine's Dante SRC controller when the
 * MADI controller calls CreateSrcFunction. The function object is constructed here and not kept.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionSrcFunctionCreator
    {
        private const AssignerRegularity Regularity = AssignerRegularity.StandardAndStrictlyAdvisory;

        public DanteExpansionSrcFunctionCreator()
        {
        }


        /// <summary>
        /// This is looked up from the engine singleton on each access rather than captured at
        /// construction.
        /// </summary>
        private static IControlsSrc SrcController => AudioEngine.Instance.DanteBrooklynSrcController;

        public void CreateSrcFunction()
        {
            // The function id uses StandardAndStrictlyAdvisory, together with the Min of that same
            // regularity.
            new SrcInFunction(new FunctionId("SrcIn", AssignerRegularity.StandardAndStrictlyAdvisory, AssignerRegularityHelper.Min(Regularity)), SrcController);
        }
    }
}
