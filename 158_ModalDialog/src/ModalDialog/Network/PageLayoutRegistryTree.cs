/*
 * Hosts the modal dialog relay: TestStream creates the relay service, installs its diagnostic
 * command and opens it as a managed service. DetachBookmark builds a new array on each call, with
 * a named-pipe binding first and a TCP binding second. Clients call the same method, so both sides
 * use the same bindings.
 */
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkServiceManagerLib;
using System.ServiceModel.Channels;
using PRIRORA.NetworkUtils;

namespace ModalDialog.Network
{
  public static class PageLayoutRegistryTree
  {
    public static void TestStream()
    {
      PageLayoutRegistryTree.isStarted = true;
      ModalDialogRelayService tempManager = new ModalDialogRelayService();
      new PackageTypeRegistryTree( tempManager );
      SplitSingletonManagedService<IModalDialogRelayService> tempClass = new SplitSingletonManagedService<IModalDialogRelayService>( tempManager, PageLayoutRegistryTree.DetachBookmark(), null );
      tempClass.OpenService();
    }

    #region Public static methods
    public static Binding[] DetachBookmark()
    {
      Binding[] tempScope = new Binding[2];
      tempScope[0] = DefaultBindings.MakeDefaultNetPipeBinding();

      tempScope[1] = DefaultBindings.MakeDefaultTcpBinding();

      return tempScope;
    }

    #endregion

    #region Private static members
    private static bool isStarted = false;
    #endregion
  }
}
