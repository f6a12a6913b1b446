/*
 * Sets up a system-tray icon with a one-item context menu when the application starts, then passes
 * the startup arguments to a PathEditor instance. The menu's Exit item is wired to that same
 * instance's SaveIcon handler, and the tray icon is hidden and disposed when the application
 * exits.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace SystemStartSequencer
{
	public partial class ActivatorDesigner : System.Windows.Application
	{
		public ActivatorDesigner()
		{

		}

		private readonly NotifyIcon _mNotifyIcon = new NotifyIcon();
		private readonly ContextMenuStrip _mContextMenuStrip = new ContextMenuStrip(new Container());
		private readonly ToolStripMenuItem _mExitMenuItem = new ToolStripMenuItem();

		/// <summary>
		/// A single PathEditor is created with the application and serves as both the Exit click
		/// target and the receiver of the startup arguments.
		/// </summary>
		private PathEditor SplashScreenTalberenApp { get; }= new PathEditor();

		public NotifyIcon CloneLine => _mNotifyIcon;

		private void App_OnStartup(object sender, StartupEventArgs args)
		{
			_mNotifyIcon.ContextMenuStrip = _mContextMenuStrip;
			_mNotifyIcon.Icon = AssemblyStack.PRIRORA_Icon;
			_mNotifyIcon.Text = "System Startup Sequencer";
			_mNotifyIcon.Visible = true;

			_mContextMenuStrip.Items.AddRange(new ToolStripItem[] {
				_mExitMenuItem } );
			_mContextMenuStrip.Name = "m_ContextMenuStrip";
			_mContextMenuStrip.Size = new System.Drawing.Size(93, 26);

			_mExitMenuItem.Name = "toolStripMenuItem1";
			_mExitMenuItem.Size = new System.Drawing.Size(92, 22);
			_mExitMenuItem.Text = "Exit";
			_mExitMenuItem.Click += SplashScreenTalberenApp.SaveIcon;


			// Runs after the tray icon and menu are fully configured, so they exist before the
			// startup arguments are handled.
			SplashScreenTalberenApp.HideRegistry(args);
		}
		private void App_OnExit(object sender, ExitEventArgs e)
		{
			// Hiding before disposal removes the icon from the tray straight away.
			_mNotifyIcon.Visible = false;
			_mNotifyIcon.Dispose();
		}
	}
}
