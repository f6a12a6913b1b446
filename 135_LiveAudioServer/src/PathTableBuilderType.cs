/*
 * A shared part whose IncreaseProcess builds an SrcIn function bound to the audio engine's Src
 * controller. The new object is not stored here, so any effect comes from its constructor.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;

    [Export,
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathTableBuilderType
    {
        public PathTableBuilderType()
        {
        }

        private static IControlsSrc SrcController
        {
            get
            {
                return AudioEngine.Instance.DanteBrooklynSrcController;
            }
        }

        /// <summary>
        /// 3 &lt;&lt; 4 is 48, cast to AssignerRegularity. IncreaseProcess passes this value along
        /// with the helper's minimum for it.
        /// </summary>
        private const AssignerRegularity SrcRegularity = (AssignerRegularity)(3 << 4);

        public void IncreaseProcess()
        {
            new SrcInFunction(new FunctionId("SrcIn",PathTableBuilderType.SrcRegularity, AssignerRegularityHelper.Min(PathTableBuilderType.SrcRegularity)), SrcController);
        }
    }
}
