/*
 * Shared MEF part built from the editor table and template list parts, which its importing
 * constructor passes to EmulatorHelperServerLayout.DisconnectAspect; it adds no members beyond
 * FileListServerLayout.
 */
namespace RehearseMode {
  using PRIRORA.AssignerLib;
  using PRIRORA.Severity;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using System.ComponentModel.Composition;
  using Utils;
  using PRIRORA.RoutingEngine;

  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class DeploymentSerializerServerLayout: FileListServerLayout {
    [ImportingConstructor]
    DeploymentSerializerServerLayout(
      [Import] EditorTableServerLayout    editorTable,
      [Import] TemplateListServerLayout templateList
    ) {
      EmulatorHelperServerLayout.DisconnectAspect(editorTable, templateList);
    }
  }
}
