/*
 * Defines one interface that joins a generic view-provider contract with PathLayoutServerLayout
 * and adds an event carrying NetworkEditorServerLayout values.
 */
using System ;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine ;

namespace MidiIO
{
  public interface MenuManagerServerLayout
    : ViewProviderServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout>,
      PathLayoutServerLayout
  {
    event EventHandler<NetworkEditorServerLayout> keywordsDisposedAndsyncObjectCache ;
  }
}
