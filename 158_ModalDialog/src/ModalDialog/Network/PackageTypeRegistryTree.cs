/*
 * Registers a MODAL diagnostic command group with a SHOWMDR command whose handler calls
 * AttachPackage on the relay service given to the constructor. Registration happens inside the
 * constructor, so creating an instance is enough to install the command.
 */
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace ModalDialog.Network
{
  public class PackageTypeRegistryTree
  {
    public PackageTypeRegistryTree( ModalDialogRelayService relayService )
    {
      this.relayService = relayService;
      this.RegisterCommands();
    }

    #region Private Methods

    private void RegisterCommands()
    {
      var tempScope = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream( "MODAL", "Modal dialog diagnostic" );
      tempScope.HideMethod( new TeltanexScope( "SHOWMDR",
                                                 "Show current state of modal dialog relay",
                                                 new PartitionInfo( this.ShowRelayState ) ) );
    }

    private void ShowRelayState()
    {
      this.relayService.AttachPackage();
    }

    #endregion

    #region Private Property

    private readonly ModalDialogRelayService relayService;
    #endregion Private Property
  }
}
