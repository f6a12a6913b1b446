/*
 * Runs the Start Sequencer's hidden main form. The form is invisible (zero opacity, minimized, no
 * taskbar button), and the user reaches it through a tray icon whose only menu item is Exit. The
 * constructor shows a QueueEditor splash on each selected screen and starts a timer that closes
 * them when progress stops arriving. The Load handler starts a task that hands DisposeActivator to
 * SelectionResolver.ViewTextFile.BatchBuildProcess as the progress callback and subscribes
 * DeleteBuilder to its firstGenerator event. Exits go through CheckView or the FormClosing handler
 * SelectDrive, which share m_stopFlag so that ReduceMethod is called once.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.EmbeddedUtils;


#endregion // Using Directives

namespace SystemStartSequencer
{
    /// <summary>
    /// The Start Sequencer's hidden main form; it owns the tray icon with its Exit menu and the
    /// splash screens that show how close to being complete the Start Sequencer's tasks are.
    /// </summary> 
    public class ToolboxSettings : Form
    {
        #region Constants

        /// <summary>
        /// 30 000 ms. It is both the splash inactivity tick and the value passed to
        /// WaitForOutputToComplete at exit.
        /// </summary>
        private const int TimerInterval = 30 * 1000;

        #endregion // Constants

        #region Fields

        static readonly SeverityTraceSource timerInstance = new SeverityTraceSource("MainForm", SourceLevels.Information, true, false);
        /// <summary>
        /// Splash windows still showing. Every read, progress update and the clear in EditClient
        /// take a lock on this list.
        /// </summary>
        readonly List<QueueEditor> m_Splashes = new List<QueueEditor>();
        /// <summary>
        /// Set while CheckView runs an exit, so a second request returns at once. It is cleared
        /// again if the user declines the confirmation.
        /// </summary>
        bool m_inExit;
        /// <summary>
        /// Acts as a "progress seen since the last timer tick" flag: DisposeActivator sets it, and
        /// the timer tick reads and clears it. Starting at true means the first tick never closes
        /// the splashes.
        /// </summary>
        bool m_firstMainFormShow = true;
        /// <summary>
        /// Ensures ReduceMethod is called once, whether CheckView or the FormClosing handler gets
        /// there first.
        /// </summary>
        bool m_stopFlag;

        private IContainer components;
        private NotifyIcon m_NotifyIcon;
        private ContextMenuStrip m_ContextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem1;

        #endregion // Fields

        #region Construction

        public ToolboxSettings(bool hideNotifyIcon)
        {
            // The designer code sets the tray icon visible, so hiding it has to come after this
            // call.
            EditTreeNode();
            if (hideNotifyIcon)
            {
                m_NotifyIcon.Visible = false;
            }

            // Instantiate and show the Splash Screen forms early on so that they cover the "blank screen"
            // moments while the application's main form is loading
            foreach (ScreenSettings screenSettings in Singleton<ScreenConfiguration>.Instance.GetScreens())
            {
                // With ProcessUtil.BatchBuildProcess set, every screen gets a splash that fills
                // its bounds. Otherwise only the primary screen gets one.
                if (ProcessUtil.BatchBuildProcess || screenSettings.Primary)
                {
                    Rectangle startingBounds;
                    if (ProcessUtil.BatchBuildProcess)
                    {
                        startingBounds = screenSettings.Bounds;

                    }
                    else
                    {
                        // Centres an 800x450 box on the screen. For a 1920x1080 screen at the
                        // origin, Left is (1920-800)/2 = 560 and Top is (1080-450)/2 = 315.
                        startingBounds = new Rectangle(
            screenSettings.Bounds.Left + (screenSettings.Bounds.Width - 800) / 2,
            screenSettings.Bounds.Top + (screenSettings.Bounds.Height - 450) / 2,
            800,
            450);

                    }
                    
                    QueueEditor splash = new QueueEditor(startingBounds);
                    m_Splashes.Add(splash);
                    splash.Show();
                }
            }

            // A timer to shut down the splash screens if no progress has been reported for a whole
            // interval, so even if that does happen, the splash screens are always
            // eventually shut down.
            System.Windows.Forms.Timer splashScreensTimeoutTimer = new System.Windows.Forms.Timer { Interval = TimerInterval };
            // Runs on the UI thread. A tick that finds the flag false means no progress arrived
            // for a whole interval, so the timer stops and any remaining splashes close. Example:
            // progress comes at 10 s; the tick at 30 s sees true and clears it; with no more
            // progress, the tick at 60 s closes the splashes. The earliest close is therefore the
            // second tick, 60 s after start.
            splashScreensTimeoutTimer.Tick += (sender, e) =>
            {
                if (!m_firstMainFormShow)
                {
                    // The timer stops on the first idle tick even if reaching 100% already closed
                    // the splashes, so it does not keep ticking.
                    splashScreensTimeoutTimer.Stop();
                    bool anySplashes;
                    lock (m_Splashes)
                    {
                        anySplashes = m_Splashes.Any();
                    }
                    if (anySplashes)
                    {
                        timerInstance.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to progress inactivity.");
                        EditClient();
                    }
                }
                // Cleared on every tick, so the next tick closes the splashes unless
                // DisposeActivator is called in between.
                m_firstMainFormShow = false;
            };
            splashScreensTimeoutTimer.Start();
        }

        #endregion // Construction

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Protected methods

        #region Private methods

        /// <summary>
        /// Disposing a splash closes its window. Clearing the list turns later progress updates
        /// into no-ops and tells the timer and DisposeActivator that none remain.
        /// </summary>
        private void EditClient()
        {
            lock (m_Splashes)
            {
                foreach (QueueEditor splash in m_Splashes)
                {
                    splash.Dispose();
                }
                m_Splashes.Clear();
            }
        }

        /// <summary>This method must be executed on the Main thread to fade out and dispose all the Splash Screen forms.</summary>
        /// <param name="progress">The amount of progress to report on the active Splash Screen forms.</param>
        private void DisposeActivator(int progress)
        {
            // Set before the thread check, so the timer sees the report as soon as any thread
            // makes it.
            m_firstMainFormShow = true;
            if (InvokeRequired)
            {
                // Invoke waits until the call has run on the UI thread, so the reporting thread is
                // held until the splashes are updated or closed.
                Invoke(new Action<int>(DisposeActivator), progress);
                return;
            }

            // Values of 100 or more never reach DisposeWindow. They close the splashes instead of
            // being given to a bar whose maximum is 100.
            if (progress >= 100)
            {
                // Loading is complete; shut-down the Splash Screen forms now
                bool anySplashes;
                lock (m_Splashes)
                {
                    anySplashes = m_Splashes.Any();
                }
                if (anySplashes)
                {
                    timerInstance.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}%.", progress);
                    EditClient();
                }
                else
                {
                    timerInstance.TraceEvent(TraceEventType.Information, 0, "Overall progress has reached {0}% but splash screens have already closed.", progress);
                }
            }
            else
            {
                // Just update the progress bar(s)
                lock (m_Splashes)
                {
                    foreach (QueueEditor splash in m_Splashes)
                    {
                        splash.DisposeWindow(progress);
                    }
                }
            }
        }

        private void FindConfig(object sender, EventArgs e)
        {
            try
            {
                timerInstance.TraceEvent(TraceEventType.Information, 0, "MainForm_Load");

                // The startup work runs on a thread-pool task, so Load returns and the message
                // loop keeps running. The catch below only sees failures in starting the task, not
                // failures inside it.
                Task.Factory.StartNew(NavigateActivator);
            }
            catch (Exception err)
            {
                timerInstance.TraceEvent(TraceEventType.Error, 0, "Start Sequencer exception: " + err);
                Close();
            }
        }

        private void NavigateActivator()
        {
            try
            {
                // Run our code
                SelectionResolver.ViewTextFile.BatchBuildProcess(DisposeActivator);
                // Subscribed only after BatchBuildProcess returns, so if that call throws, the
                // exit event is never hooked up.
                SelectionResolver.ViewTextFile.firstGenerator += DeleteBuilder;
            }
            catch (Exception error)
            {
                timerInstance.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + error);
                // This code runs on the task's thread, so BeginInvoke queues Close on the UI
                // thread without waiting for it.
                BeginInvoke(new MethodInvoker(Close));
            }
        }

        /// <summary>
        /// This method is executed on a background thread, by SelectionResolver, when the application
        /// is to exit; the exit itself is carried out on the Main thread.
        /// </summary>
        /// <param name="shutdownAfterExit">When true the system is powered off after the application has exited.</param>
        private void DeleteBuilder(bool shutdownAfterExit)
        {
            // Invoke blocks this background thread until CheckView has finished on the UI thread.
            // That includes any confirmation dialog and the 5 s wait before power off.
            DockingPaneManager deleagte = new DockingPaneManager(ClearPackage);
            this.Invoke(deleagte, new object[] { shutdownAfterExit });
        }


        private void ClearPackage(bool shutdownAfterExit)
        {
            CheckView(shutdownAfterExit);
        }


        /// <summary>
        /// This event is triggered when the Start Sequencer is exiting.
        /// It stops the Start Sequencer once, noting whether Windows is shutting down.
        /// </summary>
        private void SelectDrive(object sender, FormClosingEventArgs e)
        {
            try
            {
                timerInstance.TraceEvent(TraceEventType.Information, 0, "MainForm_FormClosing CloseReason {0}", e.CloseReason);

                // Runs on every close, including the one CheckView starts itself, and by then
                // CheckView has set m_stopFlag so this skips ReduceMethod. A close from elsewhere
                // passes true only when Windows is shutting down.
                if (!m_stopFlag)
                {
                    m_stopFlag = true;
                    SelectionResolver.ViewTextFile.ReduceMethod(e.CloseReason == CloseReason.WindowsShutDown);
                }
            }
            catch (Exception err)
            {
                timerInstance.TraceEvent(TraceEventType.Error, 0, "Sequencer stop exception: " + err);
            }
        }


        private void EditImage(object sender, EventArgs e)
        {
            CheckView(false);
        }

        private void CheckView(bool shutdownAfterExit)
        {
            timerInstance.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}", shutdownAfterExit);
            // A second Exit request can arrive while the confirmation dialog pumps messages; it
            // returns here.
            if (m_inExit) { return; }

            m_inExit = true;
            if (ResolveMethod())
            {
                timerInstance.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}", shutdownAfterExit);
                // ReduceMethod is called with false before Close, so the FormClosing handler that
                // Close triggers finds m_stopFlag set and skips it.
                if (!m_stopFlag)
                {
                    m_stopFlag = true;
                    SelectionResolver.ViewTextFile.ReduceMethod(false);
                }

                // Plenty of time to receive outstanding logging output messages
                int startTicks = Environment.TickCount;
                // Environment.TickCount is in milliseconds, so the log records how long this wait
                // took.
                TelnetAndSeverityInit.WaitForOutputToComplete(TimerInterval);
                int endTicks = Environment.TickCount;
                timerInstance.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", endTicks - startTicks);

                // A failure here is only logged, so a requested power off still follows.
                try
                {
                    // Close out file to store logs
                    FileSystemFuncs.DiskMgr.Dispose();
                    Close(); // Close the main form so that the App terminates normally.
                }
                catch (System.Exception err)
                {
                    timerInstance.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", err);
                }

                // Power off the system after a short wait when requested.
                if (shutdownAfterExit)
                {
                    Thread.Sleep(5000);
                    timerInstance.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    VectorFactory.DisconnectStub();
                }
            }
            else
            {
                // Declining the prompt clears the guard, so the user can try Exit again later.
                m_inExit = false;
            }
        }

        private bool ResolveMethod()
        {
            // The confirmation is skipped when either ProcessUtil.ListNetwork or
            // ProcessUtil.IncreaseLine is true. Otherwise any answer but Yes, including Escape,
            // cancels the exit.
            if (!ProcessUtil.ListNetwork && !ProcessUtil.IncreaseLine)
            {
                if (ToolbarCollection.CheckFile(this, "Are you sure you want to exit the application?", "Example Consoles") != DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        private void EditTreeNode()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolboxSettings));
            // Creating the icon and menu with components lets Dispose release them together with
            // the form, which also removes the tray icon.
            m_NotifyIcon = new System.Windows.Forms.NotifyIcon(components);
            m_ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            m_ContextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // m_NotifyIcon
            // 
            m_NotifyIcon.ContextMenuStrip = m_ContextMenuStrip;
            m_NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_NotifyIcon.Icon")));
            m_NotifyIcon.Text = "System Startup Sequencer";
            m_NotifyIcon.Visible = true;
            // 
            // m_ContextMenuStrip
            // 
            m_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItem1});
            m_ContextMenuStrip.Name = "m_ContextMenuStrip";
            m_ContextMenuStrip.Size = new System.Drawing.Size(93, 26);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(92, 22);
            toolStripMenuItem1.Text = "Exit";
            // The Exit item calls CheckView with false, so an exit from the menu never powers the
            // system off.
            toolStripMenuItem1.Click += new System.EventHandler(EditImage);
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(112, 21);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Name = "MainForm";
            // Zero opacity, the minimized state and no taskbar button keep the main form out of
            // sight, leaving the tray icon as its only visible part.
            Opacity = 0D;
            ShowInTaskbar = false;
            Text = "PRIRORA Live Console";
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(SelectDrive);
            Load += new System.EventHandler(FindConfig);
            m_ContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion // Private methods

        #region Delegates

        /// <summary>
        /// Matches ClearPackage's signature, so DeleteBuilder can pass it to Invoke.
        /// </summary>
        private delegate void DockingPaneManager(bool shutdownAfterExit);

        #endregion // Delegates
    }
}
