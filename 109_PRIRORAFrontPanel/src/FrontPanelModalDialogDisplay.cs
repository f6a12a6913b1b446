/*
 * Chooses which window class shows a modal dialog, by dialog type, and then passes the request to
 * the dispatcher-based base display. Dialogs open only while the application's main window is
 * visible; otherwise, and when opening throws, the failure is only traced.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.GUIFramework.ModalDialog;
using PRIRORA.ModalDialogLib;

namespace PRIRORA.FrontPanel
{
    public class FrontPanelModalDialogDisplay : DispatcherModalDialogDisplay
    {

        public FrontPanelModalDialogDisplay(Dispatcher dispatcher)
            : base(dispatcher)
        {}

        protected override void OpenDialog(DisplayData displayData)
        {
            // Nothing is shown while the owner window is hidden.
            if (Application.Current.MainWindow.IsVisible)
            {
                try
                {
                    // Login and SurfaceBusy share LoginDialog; any type not listed falls to the
                    // generic ModalDialogWindow.
                    switch (displayData.Type)
                    {
                        case DialogType.Panel:
                            Dialog = new SurfaceLockWindow(displayData,false);
                            break;
                        case DialogType.Login:
                        case DialogType.SurfaceBusy:
                            Dialog = new LoginDialog(displayData);
                            break;
                        default:
                            Dialog = new ModalDialogWindow(displayData);
                            break;
                    }
                    // The chosen window is stored in Dialog before the base method runs.
                    base.OpenDialog(displayData);
                }
                catch (Exception ex)
                {
                    // Errors are traced and not rethrown, so the caller is not told the dialog
                    // failed.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error,0,"FrontPanelModalDialogDisplay.OpenDialog threw: {0}",ex);
                }
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FrontPanelModalDialogDisplay.OpenDialog: Cannot show Dialog when owner Window is not visible.");
            }
        }
    }
}
