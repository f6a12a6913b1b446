using System.Runtime.CompilerServices;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib.Network
{
    /// <summary>
    /// Exposes relay state through the command interpreter; construction registers the command as a
    /// side effect.
    /// </summary>
    public class ModalDialogRelayDiags
    {
        private readonly ModalDialogRelayService _mdr;

        /// <summary>
        /// Constructor for ModalDialogRelayDiags
        /// </summary>
        public ModalDialogRelayDiags(ModalDialogRelayService mdr)
        {
            _mdr = mdr;
            AddCommand();
        }

        /// <summary>
        /// Add command to CmdIntp
        /// </summary>
        private void AddCommand()
        {
            // FindOrAddLevel lets several components share the MODAL level without creating it
            // twice.
            UtilsLib.Singleton<Interp>.Instance.FindOrAddLevel("MODAL", "Modal dialog diagnostic")
                .AddCmd(new Cmd("SHOWMDR", "Show current state of modal dialog relay", CheckComponent));
        }

        /// <summary>
        /// Print the current state of the relay
        /// </summary>
        private void CheckComponent()
        {
            _mdr.PrintInfo();
        }
    }
}
