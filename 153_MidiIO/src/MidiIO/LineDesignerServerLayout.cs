/*
 * Base for output-side MIDI streams. It owns a SelectionStreamServerLayout and subscribes to its
 * activeManager event. For each item that event delivers, it passes the data, cast to MidiMessage,
 * to the subclass's HandleMessage, then re-raises the same item through
 * keywordsDisposedAndsyncObjectCache. It reports the name "Output" at RoutingPoint.Output with the
 * index given at construction. Dispose detaches from and disposes the owned stream.
 */
using System;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace MidiIO
{
    // Handles MIDI messages which are sent from the service to clients
    // (IN == "Received from the computer hosting the service")
    public abstract class LineDesignerServerLayout : IDisposable, MenuManagerServerLayout, ViewProviderServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout>, PathLayoutServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int>
    {
        private readonly int _index;
        public event EventHandler<NetworkEditorServerLayout> keywordsDisposedAndsyncObjectCache;
        private TreeNodeConverterServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout> _source;
        protected readonly SeverityTraceSource traceTarget;
        /// <summary>
        /// Receives null when the arriving data is not a MidiMessage, because the caller uses an as
        /// cast.
        /// </summary>
        protected abstract void HandleMessage(MidiMessage message);

        protected LineDesignerServerLayout(int index, SeverityTraceSource traceTarget)
        {
            _index = index;
            this.traceTarget = traceTarget;
            SourceSummer = new SelectionStreamServerLayout();
            // The handler is detached again in CopyBookmark; until then the owned stream holds a
            // reference back to this object.
            SourceSummer.activeManager += _source_DataOutput;
        }
        public TreeNodeConverterServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout> SourceSummer
        {
            get { return _source; }
            private set
            {
                _source = value;
            }
        }

        protected void OnMessageReceived(NetworkEditorServerLayout message)
        {
            // Copying the delegate to a local keeps a subscriber that leaves between the check and
            // the call from causing a null invocation.
            var handler = keywordsDisposedAndsyncObjectCache;
            if (handler != null) handler(this, message);
        }

        private void _source_DataOutput(object sender, LineSetServerLayout<NetworkEditorServerLayout> e)
        {
            // HandleMessage runs before subscribers are notified, so an exception thrown there
            // skips the notification.
            HandleMessage(e.Activity.Data as MidiMessage);
            OnMessageReceived(e.Activity);
        }

        int PaneSettingsServerLayout<int>.Index
        {
            get { return _index; }
        }

        string FormSetServerLayout.JoinEditor
        {
            get { return "Output"; }
        }

        RoutingPoint FormSetServerLayout.DisableDevice
        {
            get { return RoutingPoint.Output; }
        }
        #region IDisposable Members

        ~LineDesignerServerLayout()
        {
            // From the finalizer, CopyBookmark receives false and returns at once, so the owned
            // stream is not touched during finalization.
            CopyBookmark(false);
        }

        /// <summary>
        /// Disposes this stream.
        /// </summary>
        public void Dispose()
        {
            CopyBookmark(true);
            // After explicit disposal there is nothing left for the finalizer to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resources (if <paramref name="disposing"/> is <see
        /// langword="true"/>).
        /// </summary>
        protected virtual void CopyBookmark(bool disposing)
        {
            if (!disposing)
                return;
            var source = SourceSummer;
            if (source != null)
            {
                source.activeManager -= _source_DataOutput;
                source.Dispose();
            }
            // Clearing the property makes a second Dispose skip the stream, because the null check
            // above fails.
            SourceSummer = null;
        }
        #endregion
    }
}
