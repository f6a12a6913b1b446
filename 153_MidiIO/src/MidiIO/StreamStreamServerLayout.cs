/*
 * Acts as an output endpoint. Each MIDI output action becomes one or more
 * NetworkEditorServerLayout events, and the endpoint reports the display name "Output " plus its
 * Index and the Hub routing point.
 */
using System ;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity ;
using PRIRORA.NetworkTypes ;
using PRIRORA.NetworkTypes.OutputActionLib ;
using PRIRORA.NetworkTypes.MidiLib ;
using PRIRORA.RoutingEngine ;

namespace MidiIO
{
  public class StreamStreamServerLayout
    : DockingPaneStreamServerLayout, SelectionStackServerLayout
  {
    /// <summary>
    /// This constant is passed as the second base-constructor argument by every instance.
    /// </summary>
    public const int messageHeaderAndsyncObjectCache = 1 ;

    public StreamStreamServerLayout(int nextPropStore)
      : base(nextPropStore, messageHeaderAndsyncObjectCache)
    {
    }

    string FormSetServerLayout.JoinEditor {
      get {
        return "Output " + Index ;
      }
    }

    RoutingAssignerArgs.RoutingPoint FormSetServerLayout.DisableDevice {
      get {
        return RoutingAssignerArgs.RoutingPoint.Hub ;
      }
    }

    public event EventHandler<NetworkEditorServerLayout> pathCacheAndsyncObjectCache ;

    private void ReduceGroup(NetworkEditorServerLayout nextPropStore)
    {
      // Copying the handler into a local first means an unsubscribe made after the null check
      // cannot turn the call into a null invocation.
      EventHandler<NetworkEditorServerLayout> ThingProcessed
        = pathCacheAndsyncObjectCache ;
      if (ThingProcessed != null) {
        ThingProcessed(this, nextPropStore) ;
      }
    }

    public void NavigateImage(MidiOutputActionEventArgs nextPropStore)
    {
      MidiMessage keywordsDisposed = nextPropStore.Message ;
      // When the action targets all channels, the message is cloned on channels 0 through 15, so
      // sixteen events are raised in order. Otherwise a single event carries the original message.
      if (nextPropStore.SendToAllChannels) {
        for (byte wrapperDisposed = 0 ;
             wrapperDisposed <= 15 ; ++ wrapperDisposed) {
          keywordsDisposed = keywordsDisposed.CloneOnChannel(wrapperDisposed) ;
          ReduceGroup(new NetworkEditorServerLayout(keywordsDisposed)) ;
        }
      }
      else {
        ReduceGroup(new NetworkEditorServerLayout(keywordsDisposed)) ;
      }
    }

    /// <summary>
    /// The base call sits in finally, so it runs even if the event reset throws.
    /// </summary>
    protected override void CopyBookmark(bool nextPropStore)
    {
      try {
        // Only the true path drops every subscriber to the event.
        if (nextPropStore) {
          pathCacheAndsyncObjectCache = null ;
        }
      }
      finally {
        base.CopyBookmark(nextPropStore) ;
      }
    }
  }
}
