/*
 * Input-side stream built on DockingPaneStreamServerLayout with a one-byte message header passed
 * to the base. It owns its own SelectionStreamServerLayout. Each item from that stream's
 * activeManager event is wrapped in a new NetworkEditorServerLayout, which turns a NoteOn with
 * velocity 0 into a NoteOff, and is then raised through keywordsDisposedAndsyncObjectCache.
 */
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;
using PRIRORA.RoutingEngine;
namespace MidiIO
{
    public class ResourceEditorServerLayout : DockingPaneStreamServerLayout, MenuManagerServerLayout, ViewProviderServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout>, PathLayoutServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int>
    {
        public const int MessageHeaderSize = 1;

        public event EventHandler<NetworkEditorServerLayout> keywordsDisposedAndsyncObjectCache;

        private TreeNodeConverterServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout> _source;
        
        public ResourceEditorServerLayout(int index) : base(index, MessageHeaderSize)
        {
            SourceSummer = new SelectionStreamServerLayout();
            SourceSummer.activeManager += _source_DataOutput;
            
        }
        string FormSetServerLayout.JoinEditor
        {
            // Index comes from the base class, so an index of 2 gives "Input 2".
            get { return "Input " + Index; }
        }
        public RoutingPoint DisableDevice
        {
            // Fixed at InputA, whatever the index.
            get {  return RoutingPoint.InputA; }
        }
        public TreeNodeConverterServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout> SourceSummer
        {
            get { return _source; }
            private set
            {
                _source = value;
            }
        }

        private void OnMessageReceived(NetworkEditorServerLayout message)
        {
            var handler = keywordsDisposedAndsyncObjectCache;
            if (handler != null) handler(this, message);
        }
        private void _source_DataOutput(object sender, LineSetServerLayout<NetworkEditorServerLayout> e)
        {
            // Unlike the output side, the data is rewrapped rather than forwarded as the same
            // event args, so the velocity-0 NoteOn conversion applies to everything raised here.
            OnMessageReceived(new NetworkEditorServerLayout( e.Activity.Data as MidiMessage));
        }
        protected override void CopyBookmark(bool disposing)
        {
            // The finally ensures the base class disposes its own state even if disposing the
            // owned stream throws.
            try
            {
                if (!disposing)
                    return;
                var source = SourceSummer;
                if (source != null)
                {
                    source.activeManager -= _source_DataOutput;
                    source.Dispose();
                }
                // Nulling the property makes a repeated Dispose skip the stream.
                SourceSummer = null;
            }
            finally
            {
                // The base also receives disposing=false, so it decides for itself what to do on
                // the finalizer path.
                base.CopyBookmark(disposing);
            }
        }
    }
}
