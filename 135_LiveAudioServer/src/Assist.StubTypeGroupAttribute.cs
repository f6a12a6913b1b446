/*
 * Creates the SRC input function for the dual-domain main MADI source, bound to the audio engine's
 * SRC controller.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EditorTypeGroupAttribute
    {
        private const AssignerRegularity mainMadiSource = AssignerRegularity.DualDomainMadiMainSource;

        public EditorTypeGroupAttribute()
        {
        }

        /// <summary>
        /// Read from the audio engine on each access rather than cached.
        /// </summary>
        private static IControlsSrc SrcController { get { return AudioEngine.Instance.DanteBrooklynSrcController; } }

        public void AttachConnection()
        {
            // The function id names "SrcIn" on the main source, starting at the source's minimum
            // value, with 0 as the final argument.
            new SrcInFunction(
                    new FunctionId(
                        "SrcIn",
                        mainMadiSource,
                        mainMadiSource.Min(),
                        0),
                    SrcController);      
        }
    }
}
