/*
 * Creates the global sample rate converter input assigner function for the Dante Brooklyn SRC
 * controller when ShowNetwork is called. The Dante Expansion controller calls it from its
 * FinishInit.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    /// <summary>
    /// Adds a global sample rate converter `in` assigner function for the Dante Brooklyn interface.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class WindowFactoryOutlineAttribute
    {
        public WindowFactoryOutlineAttribute() { }

        private const AssignerRegularity FunctionRegularity = AssignerRegularity.PublicRegular;

        private static IControlsSrc SrcController
        {
            get { return AudioEngine.Instance.DanteBrooklynSrcController; }
        }

        public void ShowNetwork()
        {
            // The third argument is the minimum AssignerRegularityHelper gives for the
            // PublicRegular regularity.
            FunctionId initialFunctionId = new FunctionId("SrcIn", AssignerRegularity.PublicRegular, AssignerRegularityHelper.Min(FunctionRegularity));

            // The created function is not kept in a field, and each call constructs another one.
            new SrcInFunction(initialFunctionId, SrcController);
        }
    }
}
