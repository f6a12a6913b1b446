/*
 * Puts an icon in the Windows notification area when the WPF application starts, and removes it
 * when the application exits. The icon carries a context menu with a single Exit item, whose Click
 * is routed to the PrintCommand handler of a BitmapStream instance. The startup arguments are then
 * passed to that same instance's SelectMenu.
 */
using System.Windows;
using System.Windows.Forms;


namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class PartitionEventArgs : System.Windows.Application
    {
        private readonly NotifyIcon                  notifyIcon = new NotifyIcon();
        private readonly ContextMenuStrip            contextMenuStrip = new ContextMenuStrip( new System.ComponentModel.Container() );
        private readonly ToolStripMenuItem           exitMenuItem  = new ToolStripMenuItem();
        private readonly BitmapStream splashScreen = new BitmapStream();

        private BitmapStream SplashScreenTalberenApp
        {
            get { return this.splashScreen; }
        }

        public NotifyIcon SelectDirectory
        {
            get { return this.notifyIcon; }
        }

        private void App_OnStartup(object sender, StartupEventArgs args)
        {
            // The menu strip is attached and the icon made visible before the strip and its item
            // are filled in below; the icon only reads them when the user opens the menu.
            notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            notifyIcon.Icon = global::SystemStartSequencer.Resources.PRIRORA_Icon;
            notifyIcon.Text = "System Startup Sequencer"; // NB: this must be < 64 chars
            notifyIcon.Visible = true;

            contextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] { this.exitMenuItem } );
            contextMenuStrip.Name = "m_ContextMenuStrip";
            contextMenuStrip.Size = new System.Drawing.Size( 93, 26 );

            exitMenuItem.Name = "toolStripMenuItem1";
            exitMenuItem.Size = new System.Drawing.Size( 92, 22 );
            exitMenuItem.Text = "Exit";
            exitMenuItem.Click += this.SplashScreenTalberenApp.PrintCommand;

            // Called last, after the tray icon and its menu are fully wired.
            SplashScreenTalberenApp.SelectMenu( args );
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // The icon is hidden before Dispose so it is taken out of the notification area first,
            // rather than left for the shell to clean up.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
