/*
 * Creates the SRC input function on demand, bound to the audio engine's Dante SRC controller.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class DanteSrcFunctionRegistrar
    {
        static IControlsSrc SrcController
        {
            get { return AudioEngine.Instance.DanteBrooklynSrcController; }
        }

        public void CreateSrcInFunction()
        {
            // The function id pairs the name "SrcIn" with Autumn and the minimum that
            // AssignerRegularityHelper derives from Autumn, the same regularity the bulk IO
            // controller reports; the new object is not kept.
            new SrcInFunction(new FunctionId("SrcIn", AssignerRegularity.Autumn, AssignerRegularityHelper.Min(AssignerRegularity.Autumn)), SrcController);
        }
    }
}
