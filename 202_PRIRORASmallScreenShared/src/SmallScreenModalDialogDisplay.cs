/*
 * Chooses the window for each modal dialog on the small screen. When the app display is showing
 * and not minimised, surface-lock dialogs get a SurfaceLockWindow, password and password-change
 * prompts get a HeadlessModalDialog on the main window, and all others a ModalDialogWindow.
 * Otherwise every dialog goes headless. The chosen window is wrapped with its display data and
 * returned to the base display.
 */
using System.Windows;
using GUIFramework.ModalDialog;
using PRIRORA.GUIFramework.ModalDialog;
using PRIRORA.ModalDialogLib;
using PRIRORA.UIFramework;

namespace PRIRORA.SmallScreen.Shared
{
    public class SmallScreenModalDialogDisplay : GuiAppModalDialogDisplay
    {
        public SmallScreenModalDialogDisplay(Application parentApp) : base(parentApp)
        {
        }

        protected override DispatcherModalDialogDisplay.DataWrapper CreateDialogDisplayWrapper(DisplayData displayData)
        {
            IDialog window;
            // Both checks must hold; a shown but minimised display also falls to the headless
            // window below.
            if (AppDisplayShowing() && IsNotMinimised())
                switch (displayData.Type)
                {
                    case DialogType.SurfaceLock:
                        // Surface lock dialogs get the small surface lock window, with its logo
                        // and buttons.
                        window = new SurfaceLockWindow(displayData, true, false);
                        break;
                    // Password prompts go headless even when the display is visible and not
                    // minimised.
                    case DialogType.PasswordChangePrompt:
                    case DialogType.PasswordPrompt:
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
