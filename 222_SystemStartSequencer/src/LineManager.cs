namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using PRIRORA.CmdInterp;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.UtilsLib;
    using Utils;

    /// <summary>
    /// The main form that controls the system starting up.
    /// </summary>
    public class LineManager : Form
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("MainForm", SourceLevels.Information);
        /// <summary>
        /// The splashes are force-closed at the first timer tick after five minutes from
        /// construction, whatever the progress.
        /// </summary>
        private readonly TimeSpan splashTimeout = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Every read or change of this list locks the list itself.
        /// </summary>
        private readonly List<FileScope> splashScreens = new List<FileScope>();

        /// <summary>
        /// Maximum number of milliseconds we wait for output to be written when the user requests shutdown.
        /// </summary>
        private const int MaxWaitMilliseconds = 30000;

        private readonly DateTime startTime;

        private bool isExiting;
        private bool progressChanged;
        private bool sequencerStopped;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon m_NotifyIcon;
        private System.Windows.Forms.ContextMenuStrip m_ContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_ExitMenuItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineManager"/> class.
        /// </summary>
        public LineManager(bool hideNotifyIcon)
        {
            // Taken before the splashes are built, so the five-minute timeout counts from
            // construction.
            this.startTime = DateTime.Now;
            InitializeComponent();
            if (hideNotifyIcon)
            {
                this.m_NotifyIcon.Visible = false;
            }

            SetupCmdInterp();

            // move the mouse to the bottom left so it's not annoying while tvshutdown runs
            if (ProcessUtil.ReplaceResource)
            {
                Win32API.SetCursorPos(Screen.PrimaryScreen.Bounds.Left, Screen.PrimaryScreen.Bounds.Bottom);
            }

            // Create a splash screen on every monitor.
            foreach (ScreenSettings m_screenSetting in Singleton<ScreenConfiguration>.Instance.GetScreens())
            {
                // With UnregisterToolbox, every screen gets a full-screen splash. Otherwise only
                // the primary gets a centred 800x450 one: on a 1920x1080 primary at 0,0 that is
                // (560, 315, 800, 450). 800x450 is 16:9, so it gets the HD image.
                if (ProcessUtil.UnregisterToolbox || m_screenSetting.Primary)
                {
                    Rectangle bounds;

                    if (ProcessUtil.UnregisterToolbox)
                    {
                        bounds = m_screenSetting.Bounds;
                    }
                    else
                    {
                        // Making it less crowded on the main display with the pop-up.
                        bounds = new Rectangle(
                            m_screenSetting.Bounds.Left + ((m_screenSetting.Bounds.Width - 800) / 2),
                            m_screenSetting.Bounds.Top + ((m_screenSetting.Bounds.Height - 450) / 2),
                            800,
                            450);
                    }

                    var startingForm = new FileScope(bounds);
                    this.splashScreens.Add(startingForm);
                    startingForm.Show();
                }
            }

            // Periodically update the progress of all of the splash screens.
            var m_timer = new System.Windows.Forms.Timer
                          {
                              Interval = MaxWaitMilliseconds
                          };
            // The interval reuses MaxWaitMilliseconds, 30 s. No progress within the first 30 s, or
            // between two ticks, closes the splashes, so a gap can last nearly 60 s before they
            // close.
            m_timer.Tick += (o, e) =>
                            {
                                if (!progressChanged || this.HasTimedOut())
                                {
                                    // Once stopped the timer is never restarted. Any later close
                                    // comes only from progress reaching 100.
                                    m_timer.Stop();
                                    bool hasSplashItems;

                                    lock (splashScreens)
                                    {
                                        hasSplashItems = splashScreens.Any();
                                    }

                                    if (hasSplashItems)
                                    {
                                        LineManager.log.CopyComponent(
                                            TraceEventType.Warning,
                                            0,
                                            "Closing splash screens due to {0}",
                                            this.HasTimedOut() ? "timeout" : "progress inactivity.");

                                        this.CloseSplashScreens();
                                    }
                                }

                                // Cleared on every tick, so each 30 s interval needs a fresh
                                // progress update to keep the splashes open.
                                progressChanged = false;
                            };
            m_timer.Start();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks whether we have timed out.
        /// </summary>
        /// <returns>True if we've been running longer than the timeout time.</returns>
        private bool HasTimedOut()
        {
            return (DateTime.Now - this.startTime) > this.splashTimeout;
        }

        /// <summary>
        /// Closes all of the splash screens.
        /// </summary>
        private void CloseSplashScreens()
        {
            // Disposing closes each form. Clearing the list lets later callers see it empty and
            // skip closing again. This runs on the UI thread, from the timer or after Invoke.
            lock (this.splashScreens)
            {
                foreach (FileScope splashScreen in this.splashScreens)
                {
                    splashScreen.Dispose();
                }

                this.splashScreens.Clear();
            }
        }

        /// <summary>
        /// Updates the progress of all of the splash screens.
        /// </summary>
        /// <param name="progress">How complete from 0 to 100 percent.</param>
        private void UpdateProgress(int progress)
        {
            // Set before marshalling, so a call from a worker thread still counts as activity for
            // the timer.
            progressChanged = true;

            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the update.
                Invoke(new Action<int>(this.UpdateProgress), new object[] { progress });
                return;
            }

            // At 100 or more the splashes close instead, which also keeps values over 100 away
            // from ProgressBar.Value.
            if (progress >= 100)
            {
                bool hasSplashItems;

                lock (this.splashScreens)
                {
                    hasSplashItems = this.splashScreens.Any();
                }

                if (hasSplashItems)
                {
                    // We have completed the job, close the splash screens.
                    log.CopyComponent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}% after {1}", progress, (DateTime.Now - this.startTime).ToString(@"mm\:ss\.f"));
                    this.CloseSplashScreens();
                }
                else
                {
                    log.CopyComponent(TraceEventType.Information, 0, "Overall progress has reached {0}% after {1} but splash screens have already closed.", progress, (DateTime.Now - this.startTime).ToString(@"mm\:ss\.f"));
                }

                return;
            }

            lock (this.splashScreens)
            {
                foreach (FileScope splashScreen in this.splashScreens)
                {
                    splashScreen.SelectPartition(progress);
                }
            }
        }

        /// <summary>
        /// Main form loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            try
            {
                log.CopyComponent(TraceEventType.Information, 0, "MainForm_Load");

                // Note make sure we are not running on the UI thread because we want to show the splash screens.
                Task.Factory.StartNew(this.InitStartSequencer);
            }
            catch (Exception ex)
            {
                // Only a failure to start the task lands here. Exceptions inside
                // InitStartSequencer are caught there.
                log.CopyComponent(TraceEventType.Error, 0, "Start Sequencer exception: " + ex);

                // There was an exception we got to close the app.
                Close();
            }
        }

        /// <summary>
        /// Initialise the Sequencer run all the handlers then wait for the messages
        /// to be processed.
        /// </summary>
        private void InitStartSequencer()
        {
            try
            {
                ProjectStream.CloneOptions("InitStartSequencer");
                DatabaseSet.CleanContext.QuoteCommand(this.UpdateProgress);
                DatabaseSet.CleanContext.previousFilter += new EventHandler<DatabaseSet.RegistrySite>(this.OnStartSequenceComplete);
            }
            catch (Exception ex)
            {
                log.CopyComponent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + ex);

                // There was an exception we got to close the app.
                this.BeginInvoke(new MethodInvoker(this.Close));
            }
            finally
            {
                // Runs whether or not the steps above threw, after the matching CloneOptions call
                // at the start.
                ProjectStream.CopyComponent();
            }
        }

        /// <summary>
        /// Called when the start sequence is complete.
        /// </summary>
        private void OnStartSequenceComplete(object sender, DatabaseSet.RegistrySite e)
        {
            // SelectPartition becomes shutdownAfterExit and CheckPartition becomes
            // isRemoteShutdown.
            DoExit(e.SelectPartition, e.CheckPartition);
        }

        private void DoExit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                // Invoke runs Exit on the UI thread and blocks until it returns. Exit's own
                // exceptions are caught in ExitOnTheRightThread, so this catch covers a failed
                // Invoke, such as after the form's handle is gone.
                this.Invoke(new ExitDelegate(this.ExitOnTheRightThread), new object[] { shutdownAfterExit, isRemoteShutdown });
            }
            catch (Exception exc)
            {
                log.CopyComponent(TraceEventType.Error, 0, "Instance_OnRequestExit: Got exception invoking: {0}", exc);
            }
        }

        /// <summary>
        /// Exit the application with the parameters specified from the client thread.
        /// </summary>
        /// <param name="shutdownAfterExit">Shutdown the operating system at the end.</param>
        /// <param name="isRemoteShutdown">Whether this was a remote request to shutdown.</param>
        private void ExitOnTheRightThread(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                Exit(shutdownAfterExit, isRemoteShutdown);
            }
            catch (Exception exc)
            {
                log.CopyComponent(TraceEventType.Error, 0, "ExitOnTheRightThread: Failed with exception: {0}", exc);
            }
        }

        /// <summary>
        /// Stops the system start sequence.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                log.CopyComponent(TraceEventType.Information, 0, "MainForm_FormClosing CloseReason {0}", e.CloseReason);

                if (!this.sequencerStopped)
                {
                    // sequencerStopped makes SortActivator run at most once between this handler
                    // and Exit. Exit sets it before calling Close, so closing from Exit does not
                    // stop the sequencer a second time.
                    this.sequencerStopped = true;
                    DatabaseSet.CleanContext.SortActivator(e.CloseReason == CloseReason.WindowsShutDown, true, e.CloseReason == CloseReason.WindowsShutDown);
                }
            }
            catch (Exception ex)
            {
                log.CopyComponent(TraceEventType.Error, 0, "Sequencer stop exception: " + ex);
            }
        }

        /// <summary>
        /// The Exit item of the notification icon menu has been clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void ExitMenuItem_Click(object sender, System.EventArgs e)
        {
            // Queued so the click handler returns at once. DoExit then marshals back to the UI
            // thread, where TestExit may show the dialog.
            ThreadPool.QueueUserWorkItem(this.RequestExit);
        }

        /// <summary>
        /// Exit the application, to be called on the UI thread.
        /// </summary>
        /// <param name="shutdownAfterExit">TRUE if we will shutdown the machine after the Exit operation is complete.</param>
        /// <param name="isRemoteShutdown">Specify if isRemoteShutdown.</param>
        private void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            log.CopyComponent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

            // A second exit request, for example from the telnet command while the confirmation
            // dialog is open, is ignored. The flag is cleared only when the user declines.
            if (this.isExiting)
            {
                return;
            }

            this.isExiting = true;

            // A remote shutdown skips the confirmation.
            if (isRemoteShutdown || this.TestExit())
            {
                log.CopyComponent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

                if (!this.sequencerStopped)
                {
                    this.sequencerStopped = true;
                    DatabaseSet.CleanContext.SortActivator(false, !isRemoteShutdown, shutdownAfterExit);
                }

                // Wait up to MaxWaitMilliseconds for any outgoing output to the console to complete. #530205
                int TickCountOne = Environment.TickCount;
                TelnetAndSeverityInit.WaitForOutputToComplete(MaxWaitMilliseconds);
                int TickCountTwo = Environment.TickCount;
                log.CopyComponent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", TickCountTwo - TickCountOne);

                // This is transparent to restarting, but non-contributory to shutting down. Hence, we
                // should only do this when actually exiting. #614905.
                // The idea is that when the console exits, it will force all showIfOffline devices to
                // obtain their disk small form factor (SFF) devices. This is because we do not want a
                // scenario where a user looses all their rundowns and rundown groups, if they were stored
                // on a SFF device, which has been removed.
                try
                {
                    FileSystemFuncs.DiskMgr.Dispose();
                    Close(); // Must do this before PowerOff() otherwise we'll leave the System singleton in a potentially inconsistent state.
                }
                catch (Exception exc)
                {
                    log.CopyComponent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", exc);
                }

                // Before power-off the wait is 1 s for a remote shutdown and 6 s otherwise.
                if (shutdownAfterExit)
                {
                    // Short time to allow Close() to cleanup I suspect.
                    Thread.Sleep(1000);

                    // Wait an additional 5secs if this is not a remote shutdown,
                    // this is so that the client has plenty of time to show
                    // the exit dialogue and quit normally before we
                    // "power off" underneath it. #590226.
                    if (!isRemoteShutdown)
                    {
                        Thread.Sleep(5000);
                    }

                    log.CopyComponent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");

                    // Have to do this rather than using Environment.Exit for some reason?
                    PowerManagement.PowerOff();
                }
            }
            else
            {
                log.CopyComponent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
                // Cleared so a later request can start the exit again.
                this.isExiting = false;
            }
        }

        /// <summary>
        /// The test if we want to continue exiting.
        /// </summary>
        /// <returns>True to continue with exiting. </returns>
        private bool TestExit()
        {
            // The confirmation is shown only when ReplaceResource is off and no application
            // shutdown is under way. Otherwise the exit goes ahead without asking.
            if (!ProcessUtil.ReplaceResource && !ConnectionLayout.ApplicationIsShuttingDown)
            {
                // Any answer other than Yes counts as declining, including Escape, which maps to
                // No.
                if (ActivitySerializer.CopyComponent(this, "Are you sure you want to exit the application?", "Northwind Consoles") != DialogResult.Yes)
                {
                    log.CopyComponent(TraceEventType.Information, 0, "TestExit: User chose not to shut down.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Setup telnet to execute our commands.
        /// </summary>
        private void SetupCmdInterp()
        {
            // "shutdown" force shuts down both simple and not simple client
            Singleton<StoreProvider>.Instance.LoadToolbar(new XmlFileTree(
                "SafeShutDown", // name of plugin function
                "[poweroff t/f] [remote t/f] Safely shut the console down.", // usage
                this.SafeShutDownCommand, // callback
                new PaneStack("poweroff", "Should we power off after shutting down t/f?"),
                new PaneStack("remote", "Should we treat this as a remote shut down t/f?")));
        }

        /// <summary>
        /// Callback for telnet command.
        /// </summary>
        /// <param name="args">Already parsed Array of arguments for the command.</param>
        private void SafeShutDownCommand(EmulatorList args)
        {
            // Defaults when the argument is omitted: bare SafeShutDown powers off, as a local
            // shutdown with the extra 5 s wait.
            bool shutdownAfterExit = true;
            if (args.DeployAddin("poweroff"))
            {
                args.SearchDeployment("poweroff", out shutdownAfterExit);
                System.Console.WriteLine("Shutdown from terminal: User specified poweroff: " + shutdownAfterExit);
            }

            bool isRemoteShutdown = false;
            if (args.DeployAddin("remote"))
            {
                args.SearchDeployment("remote", out isRemoteShutdown);
                System.Console.WriteLine("Shutdown from terminal: User specified remote: " + isRemoteShutdown);
            }

            System.Console.WriteLine("Shut down from terminal command with powerOff: " + shutdownAfterExit + " remote: " + isRemoteShutdown);

            // DoExit marshals onto the UI thread, so this callback may run on any thread.
            DoExit(shutdownAfterExit, isRemoteShutdown);
        }

        /// <summary>
        /// Requests a plain exit from a thread pool thread.
        /// </summary>
        /// <param name="state">Ignored.</param>
        private void RequestExit(object state)
        {
            // A tray exit never powers off and never counts as remote, so it goes through the
            // confirmation.
            DoExit(false, false);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineManager));
            this.m_NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.m_ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            this.m_NotifyIcon.ContextMenuStrip = this.m_ContextMenuStrip;
            this.m_NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_NotifyIcon.Icon")));
            this.m_NotifyIcon.Text = "System Startup Sequencer";
            this.m_NotifyIcon.Visible = true;
            this.m_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.m_ExitMenuItem });
            this.m_ContextMenuStrip.Name = "m_ContextMenuStrip";
            this.m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);
            this.m_ExitMenuItem.Name = "toolStripMenuItem1";
            this.m_ExitMenuItem.Size = new System.Drawing.Size(92, 22);
            this.m_ExitMenuItem.Text = "Exit";
            this.m_ExitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(112, 21);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Text = "Northwind Live Console";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.m_ContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Must match ExitOnTheRightThread. The object array passed to Invoke supplies the
        /// arguments in this order.
        /// </summary>
        private delegate void ExitDelegate(bool shutdownAfterExit, bool isRemoteShutdown);
    }
}
