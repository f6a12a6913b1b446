using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

namespace SystemStartSequencer
{
    public class DialogProvider : System.Windows.Application
    {
        #region Fields 

        private readonly NotifyIcon m_NotifyIcon = new NotifyIcon();
        private readonly ContextMenuStrip m_ContextMenuStrip = new ContextMenuStrip(new Container());
        private readonly ToolStripMenuItem m_ExitToolStripMenuItem = new ToolStripMenuItem();
        private readonly MenuItemStream m_MenuItemStream = new MenuItemStream();

        #endregion

       #region Properties

        private MenuItemStream SplashScreenTalberenApp
        {
            get { return m_MenuItemStream; }
        }

        public NotifyIcon ClearComponent
        {
            get { return m_NotifyIcon; }
        }

        #endregion

       #region Private Methods

        private void App_OnStartup(object sender, StartupEventArgs startupEventArgs)
        {
            m_NotifyIcon.ContextMenuStrip = m_ContextMenuStrip;
            m_NotifyIcon.Icon = TemplateToken.PRIRORA_Icon;
            m_NotifyIcon.Text = "System Startup Sequencer";
            m_NotifyIcon.Visible = true;
            
            m_ContextMenuStrip.Items.AddRange(new ToolStripItem[] {m_ExitToolStripMenuItem});
            m_ContextMenuStrip.Name = "m_ContextMenuStrip";
            m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);

            m_ExitToolStripMenuItem.Name = "toolStripMenuItem1";
            m_ExitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            m_ExitToolStripMenuItem.Text = "Exit";
            m_ExitToolStripMenuItem.Click += SplashScreenTalberenApp.CloseAssistant;

            SplashScreenTalberenApp.RemoveView(startupEventArgs);
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            m_NotifyIcon.Visible = false; 
            m_NotifyIcon.Dispose();
        }

        #endregion

       #region Methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void CloseDirectory()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.App_OnStartup);
            this.Exit += new System.Windows.ExitEventHandler(this.App_OnExit);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            DialogProvider app = new DialogProvider();
            app.CloseDirectory();
            app.Run();
        }

        #endregion
    }
}
