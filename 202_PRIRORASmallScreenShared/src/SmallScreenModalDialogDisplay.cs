using System.Windows;
using GUIFramework.ModalDialog;
using PRIRORA.GUIFramework.ModalDialog;
using PRIRORA.ModalDialogLib;
using PRIRORA.UIFramework;

namespace PRIRORA.SmallScreen.Shared
{
    /// <summary>
    /// Chooses the dialog window type per request; a visible window is created only when the app is
    /// showing and not minimised.
    /// </summary>
    public class SmallScreenModalDialogDisplay : GuiAppModalDialogDisplay
    {
        public SmallScreenModalDialogDisplay(Application parentApp) : base(parentApp)
        {
        }

        protected override DispatcherModalDialogDisplay.DataWrapper CreateDialogDisplayWrapper(DisplayData displayData)
        {
            IDialog window;
            if (AppDisplayShowing() && IsNotMinimised())
                switch (displayData.Type)
                {
                    case DialogType.ModalFlashingBorderBackground:
                        // Flashing-border dialogs get a surface lock window that can lock the
                        // surface and does not stay visible.
                        window = new SurfaceLockWindow(displayData, canLockSurface: true, staysVisible: false);
                        break;
                    case DialogType.Invisible:
                    case DialogType.IndeterminateStatus:
                        window = new HeadlessModalDialog(m_app.MainWindow);
                        break;
                    default:
                        window = new ModalDialogWindow(displayData);
                        break;
                }
            else window = new HeadlessModalDialog(m_app.MainWindow);

            return new DataWrapper(window, displayData);
        }
    }
}
