/*
 * Builds a diagnostic command named SHOWMDR, passed to the module obtained under "MODAL", whose
 * handler calls the relay's FormatIcon to print its channels, dialogs and sequence numbers to the
 * console.
 */
using PRIRORA.CmdInterp;

namespace Project
{
  public class ServerTree
  {
    private readonly CommandCollection relay;

    public ServerTree(CommandCollection relay)
    {
      this.relay = relay;
      RegisterCommands();
    }

    private void RegisterCommands()
    {
      var module = PRIRORA.UtilsLib.Singleton<ControlToken>.Instance.DisposePlugin("MODAL", "Modal dialog diagnostic");
      module.ToggleConnection(new Symbol("SHOWMDR", 
                                         "Show current state of modal dialog relay",
                                         new MenuItemSite(ShowState)));
    }

    private void ShowState()
    {
      relay.FormatIcon();
    }
  }
}
