/*
 * Bootstrap component whose generic base is parameterised with QueueContextEditorSerializer, the
 * type the usage-display parts export; its constructor only traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TextFileStackEditorSerializer : InitComponentImporter<QueueContextEditorSerializer>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private TextFileStackEditorSerializer()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
