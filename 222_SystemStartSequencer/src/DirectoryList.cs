/*
 * Sets up a tray icon with a single Exit menu item on startup, passes the startup arguments to a
 * GroupSettings instance, and hides and disposes the icon on exit. The Exit item's click is wired
 * to that same readonly instance, so one object receives both the startup arguments and the exit
 * request.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using PRIRORA.UtilsLib;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using MessageBox = System.Windows.MessageBox;
using Size = System.Drawing.Size;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace SystemStartSequencer
{
    public partial class DirectoryList : System.Windows.Application
    {
        private readonly NotifyIcon m_NotifyIcon = new NotifyIcon();
        private readonly ContextMenuStrip m_ContextMenuStrip = new ContextMenuStrip(new System.ComponentModel.Container());
        private readonly ToolStripMenuItem m_ExitMenuItem = new ToolStripMenuItem();

        /// <summary>
        /// Expression-bodied alias for m_SplashScreenApp; both names reach the one instance created
        /// at construction.
        /// </summary>
        private GroupSettings SplashScreenTalberenApp => m_SplashScreenApp;
        private readonly GroupSettings m_SplashScreenApp = new GroupSettings();

        /// <summary>Gets the main tray icon for the application.</summary>
        public NotifyIcon PublishView => m_NotifyIcon;

        private void App_OnStartup( object sender, StartupEventArgs args )
        {
            m_NotifyIcon.ContextMenuStrip           = m_ContextMenuStrip;
            m_NotifyIcon.Icon                       = WindowProvider.PRIRORA_Icon;
            m_NotifyIcon.Text                       = "System Startup Sequencer";
            m_NotifyIcon.Visible                    = true;
            m_ContextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[]{ m_ExitMenuItem } );
            m_ContextMenuStrip.Name                 = "m_ContextMenuStrip";
            m_ContextMenuStrip.Size                 = new Size( 93, 26 );
            m_ExitMenuItem.Name                     = "toolStripMenuItem1";
            m_ExitMenuItem.Size                     = new Size( 92, 22 );
            m_ExitMenuItem.Text                     = "Exit";
            // The handler is attached before CopyBitmap is called, so Exit already routes to the
            // instance when the startup arguments are passed on.
            m_ExitMenuItem.Click += SplashScreenTalberenApp.InsertStream;

            SplashScreenTalberenApp.CopyBitmap( args );
        }

        private void App_OnExit( object sender, ExitEventArgs e )
        {
            // The icon is hidden before it is disposed, so it leaves the notification area as the
            // application exits.
            m_NotifyIcon.Visible = false;
            m_NotifyIcon.Dispose();
        }
    }
}
