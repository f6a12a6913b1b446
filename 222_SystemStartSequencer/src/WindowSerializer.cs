/*
 * WPF application that, on startup, shows a tray icon with a single Exit menu item wired to
 * FileSet.EnableFile, then hands the startup arguments to FileSet.InsertProject. On exit, it hides
 * and disposes the tray icon.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using PRIRORA.Severity;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for App.xaml.cs
    /// </summary>
    public partial class WindowSerializer : System.Windows.Application
    {
        private readonly NotifyIcon m_NotifyIcon = new System.Windows.Forms.NotifyIcon();
        private readonly ContextMenuStrip m_ContextMenuStrip = new ContextMenuStrip(new Container());
        private readonly System.Windows.Forms.ToolStripMenuItem m_MenuItem = new ToolStripMenuItem();
        /// <summary>
        /// A single FileSet instance receives both the Exit click and the startup arguments.
        /// </summary>
        private readonly FileSet m_SystemStartSequencerProxy = new FileSet();

        public WindowSerializer()
        {
        }

        private FileSet SystemStartSequencerProxy
        {
            get
            {
                return m_SystemStartSequencerProxy;
            }
        }

        public System.Windows.Forms.NotifyIcon ExitXmlFile
        {
            get
            {
                return m_NotifyIcon;
            }
        }


        private void App_OnStartup(object sender, StartupEventArgs args)
        {
            // The menu strip is assigned by reference, so items added to it below still appear in
            // the tray menu.
            ExitXmlFile.ContextMenuStrip = m_ContextMenuStrip;
            ExitXmlFile.Icon = TemplateEventArgs.PRIRORA_Icon;
            ExitXmlFile.Text = @"System Startup Sequencer";
            ExitXmlFile.Visible = true;

            m_ContextMenuStrip.Items.AddRange(new ToolStripItem[] { this.m_MenuItem });
            m_ContextMenuStrip.Name = @"m_ContextMenuStrip";
            m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);

            m_MenuItem.Name = @"toolStripMenuItem1";
            m_MenuItem.Size = new System.Drawing.Size(92, 22);
            m_MenuItem.Text = @"Exit";
            // Clicking Exit only forwards to the FileSet handler; this class does not shut down
            // the application itself.
            m_MenuItem.Click += SystemStartSequencerProxy.EnableFile;

            // Runs after the tray icon and menu are set up, so the Exit item is already wired
            // before startup arguments are processed.
            this.SystemStartSequencerProxy.InsertProject(args);
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Hiding before disposal removes the icon from the notification area instead of
            // leaving it behind after exit.
            ExitXmlFile.Visible = false;
            ExitXmlFile.Dispose();
        }
    }
}
