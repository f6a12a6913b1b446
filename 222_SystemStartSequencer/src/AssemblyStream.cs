namespace SystemStartSequencer
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Drawing;
    using System.ComponentModel;

    public class AssemblyStream : System.Windows.Application
    {
        readonly NotifyIcon m_NotifyIcon = new NotifyIcon();
        readonly ContextMenuStrip m_ContextMenuStrip = new ContextMenuStrip(new Container());
        readonly ToolStripMenuItem m_ToolStripMenuItem1 = new ToolStripMenuItem();

        readonly DeviceSerializer m_App = new DeviceSerializer();

        public AssemblyStream()
        {
        }

        private DeviceSerializer SplashScreenTalberenApp
        {
            get { return m_App; }
        }

        public NotifyIcon UncheckAssistant
        {
            get { return m_NotifyIcon; }
        }

        private void App_OnStartup(object sender, StartupEventArgs args)
        {
            m_NotifyIcon.ContextMenuStrip = m_ContextMenuStrip;
            m_NotifyIcon.Icon = OptionsStack.PRIRORA_Icon;
            m_NotifyIcon.Text = @"System Startup Sequencer";
            m_NotifyIcon.Visible = true;

            this.m_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.m_ToolStripMenuItem1 });
            this.m_ContextMenuStrip.Name = "m_ContextMenuStrip";
            this.m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);
            this.m_ToolStripMenuItem1.Name = "toolStripMenuItem1";
            this.m_ToolStripMenuItem1.Size = new System.Drawing.Size(92, 22);
            this.m_ToolStripMenuItem1.Text = @"Exit";
            this.m_ToolStripMenuItem1.Click += new System.EventHandler(SplashScreenTalberenApp.ShowDockingPane);

            SplashScreenTalberenApp.SortEditor(args);
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            m_NotifyIcon.Visible = false;
            m_NotifyIcon.Dispose();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        public void HideDeployment()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.App_OnStartup);
            this.Exit += new System.Windows.ExitEventHandler(this.App_OnExit);
        }
        
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        public static void DisconnectServer()
        {
            AssemblyStream app = new AssemblyStream();
            app.HideDeployment();
            app.Run();
        }
    }
}
