/*
 * Builds a dialog manager for the given component type and invoker and hands it to the shared
 * TemplateTableRegistryTree singleton.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace ModalDialog.Network
{
  public static class AddinProviderRegistryTree
  {
    public static void ConnectWindow( ComponentType componentType, AddinInvokerRegistryTree invoker )
    {
      Singleton<TemplateTableRegistryTree>.Instance.ChangeXmlFileAndTestStream( new LineTreeRegistryTree( invoker, componentType ) );
    }
  }
}
