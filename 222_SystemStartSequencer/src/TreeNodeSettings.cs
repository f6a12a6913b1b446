/*
 * A hidden form (zero opacity, minimized) with a tray icon drives start-up. On Load it starts the
 * sequencer host on a worker task and hands it ReportProgress as the progress callback. The
 * constructor shows PaneLayout splash windows whose bars follow that progress. The splashes close
 * when progress reaches 100 or when a 30-second timer finds an interval with no report. Exit can
 * come from the tray menu, the sequencer's previousSession event or the form closing. The
 * termination flag makes UnregisterTeltanex run once across these paths, and bShutDown blocks a
 * second shutdown while one is running. Every access to the splash list locks the list itself.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using JetBrains.Annotations;

    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Defines an infrastructure for displaying splash screens while the start sequencer launches the applications.
    /// </summary>
    public class TreeNodeSettings : Form
    {
        #region Private Constants

        /// <summary>
        /// This value in milliseconds serves as the watchdog timer interval and as the longest wait
        /// for pending output during shutdown.
        /// </summary>
        private const int ThirtySeconds = 30000;

        #endregion Private Constants

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MainForm", SourceLevels.Information, true, false);
        /// <summary>
        /// Set while PerformShutdown is running or has finished, so a repeated call returns at
        /// once. It is reset when the user declines the exit confirmation.
        /// </summary>
        private Boolean bShutDown = false;
        /// <summary>
        /// Ensures UnregisterTeltanex is called at most once, whether the closing handler or
        /// PerformShutdown gets there first.
        /// </summary>
        private Boolean termination;
        /// <summary>
        /// Every ReportProgress call sets this flag and every watchdog tick clears it. A tick that
        /// finds it false therefore means no progress arrived during a whole 30-second interval.
        /// </summary>
        private Boolean progressReported;
        private IContainer components;
        private NotifyIcon m_NotifyIcon;
        private ContextMenuStrip m_ContextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem1;
        /// <summary>
        /// Entries are created in the constructor and disposed only through CloseSplashScreens,
        /// which also empties the list.
        /// </summary>
        private readonly List<PaneLayout> splashScreens = new List<PaneLayout>();
        private delegate void ExitDelegate(Boolean shutdownAfterExit);

        #region Construction and Destruction

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public TreeNodeSettings(Boolean isServer)
        {
            // The watchdog is linked to this form before anything else, but its timer is attached
            // only after the splash screens exist.
            var watchdog = new ProgressWatchdog();
            watchdog.owner = this;
            this.InitializeComponent();
            if (isServer)
            {
                // In server mode the tray icon is hidden, and with it the Exit menu item.
                this.m_NotifyIcon.Visible = false;
            }

            foreach (ScreenSettings splashScreenScreen in Singleton<ScreenConfiguration>.Instance.GetScreens())
            {
                // When CopyMethod is set, every screen gets a splash covering its full bounds.
                // Otherwise only the primary screen gets one, as a centered 800x450 window.
                if (ProcessUtil.CopyMethod || splashScreenScreen.Primary)
                {
                    Rectangle splashScreenBounds;
                    if (ProcessUtil.CopyMethod)
                    {
                        splashScreenBounds = splashScreenScreen.Bounds;
                    }
                    else
                    {
                        //Limited windowed test mode
                        splashScreenBounds = new Rectangle(
                            splashScreenScreen.Bounds.Left + (splashScreenScreen.Bounds.Width - 800) / 2,
                            splashScreenScreen.Bounds.Top + (splashScreenScreen.Bounds.Height - 450) / 2,
                           800,
                           450);
                    }
                    var currentSplashScreen = new PaneLayout(splashScreenBounds);
                    this.splashScreens.Add(currentSplashScreen);
                    // Show is non-modal, so the loop goes on and each splash stays open until
                    // CloseSplashScreens disposes it.
                    currentSplashScreen.Show();
                }
            }



            ProgressWatchdog currentWatchdog = watchdog;
            {
                // A Windows Forms timer raises Tick on the UI thread, so OnTick does not run at
                // the same time as other UI handlers. It keeps firing every 30 seconds until
                // OnTick stops it.
                var progressTimer = new System.Windows.Forms.Timer
                {
                    Interval = TreeNodeSettings.ThirtySeconds
                };
                currentWatchdog.timer = progressTimer;
                watchdog.timer.Tick += watchdog.OnTick;
                watchdog.timer.Start();
            }
        }

        /// <summary>
        /// Closes and disposes all splash screens.
        /// </summary>
        private void CloseSplashScreens()
        {
            Boolean lockTaken = false;
            List<PaneLayout> buffer = default(List<PaneLayout>);
            try
            {
                // Passing lockTaken by reference lets the finally block release the lock only if
                // it was actually acquired. The locked object is kept in buffer, so Exit releases
                // that same object.
                Monitor.Enter(buffer = this.splashScreens, ref lockTaken);
                foreach (var splashScreen in this.splashScreens)
                {
                    splashScreen.Dispose();
                }
                // After the clear, Any() is false, so later 100% reports and watchdog ticks skip
                // closing and only log.
                this.splashScreens.Clear();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(buffer);
                }
            }
        }

        /// <summary>
        /// Shows the specified progress on the splash screens, closing them once it reaches 100 percent.
        /// </summary>
        /// <param name="progressPerCent">Percent of files processed.</param>
        private void ReportProgress(Int32 progressPerCent)
        {
            // The flag is set before the thread check, so a report counts for the watchdog as soon
            // as the worker calls in, before the update is marshalled.
            this.progressReported = true;
            if (this.InvokeRequired)
            {
                // Invoke re-enters this method on the UI thread and blocks the calling thread
                // until the progress bars are updated.
                this.Invoke(new Action<Int32>(this.ReportProgress), progressPerCent);
            }
            else
            {
                // Values of 100 or more close the splashes. Anything lower is passed to every
                // remaining progress bar.
                if (progressPerCent >= 100)
                {
                    Boolean lockTaken = false;
                    List<PaneLayout> buffer = default(List<PaneLayout>);
                    Boolean hasSplashScreens;
                    try
                    {
                        Monitor.Enter(buffer = this.splashScreens, ref lockTaken);
                        hasSplashScreens = this.splashScreens.Any();
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(buffer);
                        }
                    }

                    // Only the emptiness check runs under the lock. CloseSplashScreens takes the
                    // lock again itself.
                    if (hasSplashScreens)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}%.", progressPerCent);
                        this.CloseSplashScreens();
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Overall progress has reached {0}% but splash screens have already closed.", progressPerCent);
                    }
                }
                else
                {
                    Boolean lockTaken = false;
                    List<PaneLayout> buffer = default(List<PaneLayout>);
                    try
                    {
                        Monitor.Enter(buffer = this.splashScreens, ref lockTaken);
                        foreach (var splashScreen in this.splashScreens)
                        {
                            splashScreen.PublishAssembly(progressPerCent);
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(buffer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Load event of the MainForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainFormLoad([NotNull] Object sender, [NotNull] EventArgs e)
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "MainForm_Load");

                // The task keeps Load from blocking the message loop. Exceptions thrown inside the
                // task are not seen by this catch, so InitStartSequencer handles its own.
                Task.Factory.StartNew(this.InitStartSequencer);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Start Sequencer exception: " + ex);
                this.Close();
            }
        }

        private void InitStartSequencer()
        {
            try
            {
                // The host receives ReportProgress as its callback, which is why ReportProgress
                // has to cope with calls from threads other than the UI thread.
                PackageSerializer localHost = new PackageSerializer(this.ReportProgress);
                DiskAttribute.RebuildStream.CopyMethod(localHost);

                DiskAttribute.RebuildStream.previousSession += this.OnSequencerExit;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + ex);
                // This runs on the worker task, so Close is posted to the UI thread without
                // waiting for it.
                this.BeginInvoke(new Action(this.Close));
            }
        }

        private void OnSequencerExit(Boolean shutdownAfterExit)
        {
            var d = new ExitDelegate(this.ExitOnUiThread);
            // Invoke blocks the thread that raised the event until PerformShutdown has finished on
            // the UI thread, including the confirmation dialog and the output wait.
            this.Invoke(d, new Object[] { shutdownAfterExit });
        }

        private void ExitOnUiThread(Boolean shutdownAfterExit)
        {
            this.PerformShutdown(shutdownAfterExit);
        }

        /// <summary>
        /// Handles the FormClosing event of the MainForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void MainFormClosing(Object sender, [NotNull] FormClosingEventArgs e)
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "MainForm_FormClosing CloseReason {0}", e.CloseReason);
                if (!this.termination)
                {
                    this.termination = true;
                    // True is passed only when Windows itself is shutting down. Setting
                    // termination first stops PerformShutdown from unregistering a second time.
                    DiskAttribute.RebuildStream.UnregisterTeltanex(e.CloseReason == CloseReason.WindowsShutDown);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Sequencer stop exception: " + ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the toolStripMenuItem1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ExitMenuItemClick(Object sender, EventArgs e)
        {
            this.PerformShutdown(false);
        }

        /// <summary>
        /// Performs the shutdown.
        /// </summary>
        /// <param name="shutdownAfterExit">if set to <c>true</c> [shutdown after exit].</param>
        private void PerformShutdown(Boolean shutdownAfterExit)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}", shutdownAfterExit);
            if (this.bShutDown)
            {
                return;
            }
            this.bShutDown = true;

            // If the user declines, bShutDown is cleared at the end so a later request can ask
            // again.
            if (this.ConfirmExit())
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}", shutdownAfterExit);

                if (!this.termination)
                {
                    this.termination = true;
                    // This path always passes false. The closing handler instead passes whether
                    // Windows is shutting down.
                    DiskAttribute.RebuildStream.UnregisterTeltanex(false);
                }

                var startTicks = Environment.TickCount;
                // This waits up to 30 seconds. The difference between the two TickCount readings,
                // in milliseconds, is traced as the time actually spent.
                TelnetAndSeverityInit.WaitForOutputToComplete(TreeNodeSettings.ThirtySeconds);
                var endTicks = Environment.TickCount;
                traceSource.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", (endTicks - startTicks));


                try
                {
                    PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr.Dispose();
                    // Close raises FormClosing, whose handler finds termination already set and
                    // does not unregister again.
                    this.Close();
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", ex);
                }

                if (shutdownAfterExit)
                {
                    // This blocks the UI thread for 5 seconds before power off is requested.
                    Thread.Sleep(5000);
                    traceSource.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    PRIRORA.EmbeddedUtils.AssistantSite.PublishAction();
                }
            }
            else
            {
                this.bShutDown = false;
            }
        }

        private Boolean ConfirmExit()
        {
            // The dialog is shown only when neither CheckContext nor DisconnectPlugin is set. In
            // those contexts the exit goes ahead without asking, and otherwise any result but Yes,
            // including Escape, cancels.
            if (!ProcessUtil.CheckContext && !ProcessUtil.DisconnectPlugin && MemoryStream.CleanForm(this, "Are you sure you want to exit the application?", "Brightfield Audio") != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }


        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///   <b>true</b> if managed resources should be disposed; otherwise, <b>false</b>.
        /// </param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeNodeSettings));
            this.m_NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.m_ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // m_NotifyIcon
            //
            this.m_NotifyIcon.ContextMenuStrip = this.m_ContextMenuStrip;
            this.m_NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_NotifyIcon.Icon")));
            this.m_NotifyIcon.Text = "System Startup Sequencer";
            this.m_NotifyIcon.Visible = true;
            //
            // m_ContextMenuStrip
            //
            this.m_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.m_ContextMenuStrip.Name = "m_ContextMenuStrip";
            this.m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);
            //
            // toolStripMenuItem1
            //
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(92, 22);
            this.toolStripMenuItem1.Text = "Exit";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.ExitMenuItemClick);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(112, 21);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Text = "Brightfield Live Console";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormClosing);
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.m_ContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region Nested type: ProgressWatchdog

        /// <summary>
        /// Holds the inactivity timer and a reference back to the form, so OnTick can read
        /// progressReported and close that form's splash screens.
        /// </summary>
        private sealed class ProgressWatchdog
        {
            public System.Windows.Forms.Timer timer;

            public ProgressWatchdog()
            {
            }

            public TreeNodeSettings owner;
            public void OnTick(Object sender, EventArgs e)
            {
                // Example: reports at 10 s and 25 s make the 30 s tick find true and only clear
                // it. If nothing arrives by 60 s, that tick stops the timer and closes the
                // splashes, so the watchdog closes them at most once.
                if (!this.owner.progressReported)
                {
                    this.timer.Stop();
                    Boolean lockTaken = false;
                    List<PaneLayout> buffer = default(List<PaneLayout>);
                    Boolean hasSplashScreens;
                    try
                    {
                        Monitor.Enter(buffer = this.owner.splashScreens, ref lockTaken);
                        hasSplashScreens = this.owner.splashScreens.Any();
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(buffer);
                        }
                    }

                    if (hasSplashScreens)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to progress inactivity.");
                        this.owner.CloseSplashScreens();
                    }
                }
                // This is cleared on every tick, including the one that stopped the timer, so each
                // interval is judged only by reports made during it.
                this.owner.progressReported = false;
            }

        }

    	#endregion

    }


}
