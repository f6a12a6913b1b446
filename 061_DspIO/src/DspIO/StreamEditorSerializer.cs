/*
 * Registers the DSPIO command level with the command interpreter at server start-up. The class is
 * exported through MEF as an IServerBootstrapComponent and receives the DspSignalRouter through
 * its importing constructor. It creates the level, adds it to the interpreter singleton, and then
 * attaches three commands: TERMSLOT, ROUTables, and one built from the shared DspIoRegistry
 * instance together with the router.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DspIO
{
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class StreamEditorSerializer : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private StreamEditorSerializer(DspSignalRouter router)
        {
            var level = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");

            Singleton<Interp>.Instance.AddCmd(level);

            var dspIoRegistry = DspIoRegistry.Instance;

            var dockingPaneSerializerEditorSerializer = new DockingPaneSerializerEditorSerializer();

            level.AddCmd(dockingPaneSerializerEditorSerializer.OrderAssistant);

            var addinSettingsEditorSerializer = new AddinSettingsEditorSerializer(dspIoRegistry);

            level.AddCmd(addinSettingsEditorSerializer.AllocateEditor);

            var serverSerializerEditorSerializer = new ServerSerializerEditorSerializer(dspIoRegistry, router);

            level.AddCmd(serverSerializerEditorSerializer.AllocateEditor);
        }
    }
}
