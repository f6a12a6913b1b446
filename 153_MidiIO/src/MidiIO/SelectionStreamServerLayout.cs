/*
 * Closes the generic TreeNodeConverterServerLayout over two types and adds no members.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine ;

namespace MidiIO
{
  public sealed class SelectionStreamServerLayout
    : TreeNodeConverterServerLayout<SelectionStackServerLayout, NetworkEditorServerLayout>
  {
  }
}
