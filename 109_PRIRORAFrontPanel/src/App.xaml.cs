using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel
{
    public partial class App
    {
        private static FrontPanelApp FrontPanelApp { get; } = new FrontPanelApp();

        /// <summary>
        /// Called by the Application.Startup event handler. Our responsibility is to set up the main application window
        /// </summary>
        /// <param name="sender">Standard parameter as per EventHandler, we pass it on through to the one in FrontPanelApp</param>
        /// <param name="args">Standard parameter as per EventHandler, we pass it on through to the one in FrontPanelApp</param>
        private void App_OnStartup(object sender, StartupEventArgs args)
        {
            // Off a console there is no guaranteed graphics hardware, so WPF is forced to software
            // rendering before any window is created.
            if (!ProcessUtil.IsOnAConsole)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            // Window creation and connection setup are handed to FrontPanelApp; this handler only
            // picks the render mode first.
            FrontPanelApp.AppStartup(this, sender, args);
        }

        internal void OnMakeInitialAssignments()
        {
            // Static event, so subscribers do not need an App instance; raising it with no
            // subscribers does nothing.
            MakeInitialAssignments?.Invoke(this, EventArgs.Empty);
        }

        public static event EventHandler MakeInitialAssignments;
    }
}
