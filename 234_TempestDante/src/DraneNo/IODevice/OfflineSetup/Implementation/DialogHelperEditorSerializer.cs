/*
 * Exports one shared server bootstrap component built on InitComponentImporter over
 * IOfflineSetupInitComponent, which traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DialogHelperEditorSerializer : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
  {
    [ImportingConstructor]
    private DialogHelperEditorSerializer()
    {
      // Tracing happens in the constructor, so with the Shared creation policy it runs once per
      // container.
      TraceConstruction();
    }
    public void TraceConstruction()
    {
      this.TraceConstructionExtension();
    }
  }
}
