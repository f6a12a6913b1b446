/*
 * A shared exported part that, when asked to publish, creates an SrcIn function bound to the audio
 * engine's Dante Brooklyn SRC controller and identified with the ZeroX regularity and its minimum.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class BookmarkTypeEditorSerializer
    {
        private const AssignerRegularity Regularity = AssignerRegularity.ZeroX;

        public BookmarkTypeEditorSerializer()
        {
        }

        private static IControlsSrc SrcController => AudioEngine.Instance.DanteBrooklynSrcController;

        public void PublishSelection()
        {
            // The new function is discarded, so any effect comes from its constructor, and each
            // call builds another one.
            _ = new SrcInFunction(new FunctionId("SrcIn", Regularity, Regularity.Min()), SrcController);
        }
    }
}
