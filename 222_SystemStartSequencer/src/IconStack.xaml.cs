/*
 * Owns a system-tray NotifyIcon with a one-item context menu, and a DirectoryLayout instance. The
 * constructor only creates these objects. App_OnStartup then fills in the icon, adds an Exit item
 * whose Click goes to DirectoryLayout.GenerateDockingPane, and passes the startup arguments to its
 * CopyEmulator. App_OnExit hides and disposes the icon, and SplitPackage exposes the icon to other
 * code.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace SystemStartSequencer
{
	/// <summary>
	///     Interaction logic for IconStack.xaml
	/// </summary>
	public partial class IconStack
	{
		private readonly DirectoryLayout _splashScreenTalberenApp;

		private readonly NotifyIcon         m_NotifyIcon = new NotifyIcon();
		private readonly ContextMenuStrip   m_ContextMenuStrip;
		private readonly ToolStripMenuItem  m_toolStripMenuItem3;

		/// <summary>
		///     Constructor
		/// </summary>
		public IconStack()
		{
			_splashScreenTalberenApp = new DirectoryLayout();

			m_ContextMenuStrip = new ContextMenuStrip( new System.ComponentModel.Container() );
			m_toolStripMenuItem3 = new ToolStripMenuItem();
		}

		private DirectoryLayout SplashScreenTalberenApp
		{
			get { return _splashScreenTalberenApp; }
		}

		public NotifyIcon SplitPackage
		{
			get { return m_NotifyIcon; }
		}

		private void App_OnStartup( object sender, StartupEventArgs args )
		{
			// The strip is assigned by reference, so items added to it below still appear in this
			// icon's menu.
			m_NotifyIcon.ContextMenuStrip = m_ContextMenuStrip;
			m_NotifyIcon.Icon = EmulatorSerializer.PRIRORA_Icon;
			m_NotifyIcon.Text = "System Startup Sequencer";
			m_NotifyIcon.Visible = true;
			//
			// m_ContextMenuStrip
			//
			m_ContextMenuStrip.Items.AddRange( new ToolStripItem[] { m_toolStripMenuItem3 } );
			m_ContextMenuStrip.Name = "m_ContextMenuStrip";
			m_ContextMenuStrip.Size = new System.Drawing.Size( 93, 26 );
			//
			// toolStripMenuItem3
			//
			m_toolStripMenuItem3.Name = "toolStripMenuItem1";
			m_toolStripMenuItem3.Size = new System.Drawing.Size( 92, 22 );
			m_toolStripMenuItem3.Text = "Exit";
			m_toolStripMenuItem3.Click += SplashScreenTalberenApp.GenerateDockingPane;

			//
			// Process the app based on the command line options
			//
			SplashScreenTalberenApp.CopyEmulator( args );
		}

		private void App_OnExit( object sender, ExitEventArgs e )
		{
			// Visibility is cleared before Dispose so the icon leaves the tray together with the
			// object.
			m_NotifyIcon.Visible = false;
			m_NotifyIcon.Dispose();
		}
	}
}
