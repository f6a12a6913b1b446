/*
 * A hidden form that owns the tray icon, the splash screens and the exit path of the start
 * sequence. The constructor shows the splash screens and starts a watchdog timer; Load starts the
 * sequence on a task, which reports progress through SetProgress and completion through
 * OnSequencerCompleted, both marshalled onto the UI thread with Invoke. Exit asks for confirmation
 * when needed, shares a once-only final TestServer call with FormClosing, waits for output, closes
 * the form and may request power off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using PRIRORA.EmbeddedUtils;

using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;


namespace SystemStartSequencer
{
    // ReSharper disable once UnusedMember.Global
    public class XmlFileAttribute : Form
    {
        #region C'tors

        /// <summary>
        /// m_StartTime is set first because the five-minute splash limit is measured from it;
        /// hiding the tray icon when shutting down also removes access to its Exit menu.
        /// </summary>
        public XmlFileAttribute(bool isShuttingDown)
        {
            m_StartTime = DateTime.Now;

            InitializeComponent();

            if (isShuttingDown)
            {
                m_notifyIcon.Visible = false;
            }

            var screens = Singleton<PRIRORA.ScreenConfigurationLib.ScreenConfiguration>.Instance.GetScreens();

            foreach (var settings in screens)
            {
                // With ProcessUtil.OrderActivator every screen gets a splash covering its full
                // bounds; otherwise only the primary screen gets one, 800x450 and centred: on
                // 1920x1080 bounds at 0,0 it lands at 560,315.
                if (settings.Primary || ProcessUtil.OrderActivator)
                {
                    var rect = ProcessUtil.OrderActivator ? settings.Bounds : new Rectangle(settings.Bounds.Left + (settings.Bounds.Width - 800) / 2, settings.Bounds.Top + (settings.Bounds.Height - 450) / 2, 800, 450);
                    var xy = new QueueLoader(rect);
                    m_SplashScreens.Add(xy);
                    xy.Show();
                }
            }

            var timer = new System.Windows.Forms.Timer { Interval = c_TimeoutMs };
            // Every 30 s a tick that finds no SetProgress call since the previous tick, or the
            // five-minute limit passed, stops the timer and closes any remaining splash screens;
            // otherwise it clears the activity flag. Progress must therefore be reported at least
            // every 30 seconds, starting before the first tick.
            timer.Tick += (sender, e) =>
                                {
                              if (!m_IsReadyToSetBar || HasSplashTimedOut())
                              {
                                  timer.Stop();

                                  var disposeSplashScreens = false;
                                  lock (m_SplashScreens)
                                  {
                                      disposeSplashScreens = m_SplashScreens.Any();
                                  }

                            if (disposeSplashScreens)
                              {
                                  s_Trace.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}", HasSplashTimedOut() ? @"timeout" : @"progress inactivity.");
                                  CloseSplashScreens();
                              }
                              }
                              m_IsReadyToSetBar = false;
                          };
            timer.Start();
        }

        #endregion

        #region Fields

        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("MainForm", SourceLevels.Information, true, false);
        /// <summary>
        /// Serves both as the watchdog interval and as the longest wait for output in Exit.
        /// </summary>
        private const int c_TimeoutMs = 30000;
        private readonly DateTime m_StartTime;
        private readonly List<QueueLoader> m_SplashScreens = new List<QueueLoader>();
        private readonly TimeSpan m_SplashTimeout = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Shared by Exit and MainForm_FormClosing so the final TestServer call is made at most
        /// once.
        /// </summary>
        private bool m_HasFinalActionBeenCalled;
        private bool m_IsExitingSequencer;
        private bool m_IsReadyToSetBar;
        private IContainer m_components;
        private NotifyIcon m_notifyIcon;
        private ContextMenuStrip m_contextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem1;

        #endregion

        #region Methods
        private bool HasSplashTimedOut()
        {
            return DateTime.Now - m_StartTime > m_SplashTimeout;
        }

        private void CloseSplashScreens()
        {
            lock (m_SplashScreens)
            {
                foreach (var screen in m_SplashScreens)
                {
                    screen.Dispose();
                }

                m_SplashScreens.Clear();
            }
        }

        private void SetProgress(int progress)
        {
            // The flag is set before marshalling, on the reporting thread, so the watchdog sees
            // activity even while Invoke waits for the UI thread.
            m_IsReadyToSetBar = true;
            if (InvokeRequired)
            {
                Invoke(new Action<int>(SetProgress), progress);
                return;
            }
            // Reaching 100 or more closes the splash screens instead of updating them, so values
            // above the bar's range never reach SortClient; a repeated 100 only traces that they
            // are already closed.
            if (progress >= 100)
            {
                bool hasSplashScreens;
                lock (m_SplashScreens)
                {
                    hasSplashScreens = m_SplashScreens.Any();
                }

                if (hasSplashScreens)
                {
                    s_Trace.TraceEvent(TraceEventType.Information, 0, @"Closing splash screens as progress has reached {0}% after {1}", progress, (DateTime.Now-m_StartTime).ToString(@"mm\:ss\.f"));
                    CloseSplashScreens();
                }
                else
                {
                    s_Trace.TraceEvent(TraceEventType.Information, 0, @"Overall progress has reached {0}% after {1} but splash screens have already closed.", progress, (DateTime.Now - m_StartTime).ToString(@"mm\:ss\.f"));
                }
            }
            else
            {
                lock (m_SplashScreens)
                {
                    foreach (QueueLoader screen in m_SplashScreens)
                    {
                        screen.SortClient(progress);
                    }
                }
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                s_Trace.TraceEvent(TraceEventType.Information, 0, "MainForm_Load");
                // The sequence runs on a task so Load returns at once; InitStartSequencer catches
                // its own exceptions, so this catch covers only the trace and starting the task.
                Task.Factory.StartNew(InitStartSequencer);
            }
            catch (Exception except)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0, @"Start Sequencer exception: " + except);
                Close();
            }
        }
        
        private void InitStartSequencer()
        {
            try
            {
                ActivityHelper.ReducePane(@"InitStartSequencer");
                ConditionScope.FreeSelection.ConnectOutline(new AssistantTree(SetProgress));
                ConditionScope.FreeSelection.queryAvailable += OnSequencerCompleted;
            }
            catch (Exception except)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0, @"InitStartSequencer: exception: " + except);
                // This runs on the task's thread, so Close is posted to the UI thread with
                // BeginInvoke rather than called directly.
                BeginInvoke(new Action(Close));
            }
            finally
            {
                ActivityHelper.ViewEmulator();
            }
        }

        private delegate void ExitHandler(bool shutdownAfterExit, bool isRemoteShutdown);
        /// <summary>
        /// Called when we are completed to trigger this application to allow itself to exit as desired.
        /// </summary>
        /// <param name="shutdownAfterExit">Whether to shutdown after exiting.</param>
        /// <param name="isRemoteShutdown">Whether the shutdown was remote.</param>
        private void OnSequencerCompleted(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            ExitHandler exitHandler = ExitOnUiThread;
            // Invoke runs Exit synchronously on the UI thread, which the confirmation dialog and
            // Close need; the calling thread waits until Exit returns.
            Invoke(exitHandler, shutdownAfterExit, isRemoteShutdown);
        }

        private void ExitOnUiThread(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            Exit(shutdownAfterExit, isRemoteShutdown);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                s_Trace.TraceEvent(TraceEventType.Information, 0, @"MainForm_FormClosing CloseReason {0}", e.CloseReason);
                // If Exit already made the final call it is not repeated; otherwise it is made
                // here, with the shutdown flags true only for CloseReason.WindowsShutDown.
                if (!m_HasFinalActionBeenCalled)
                {
                    m_HasFinalActionBeenCalled = true;
                    ConditionScope.FreeSelection.TestServer(e.CloseReason == CloseReason.WindowsShutDown, true, e.CloseReason == CloseReason.WindowsShutDown);
                }
            }
            catch (Exception except)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0, @"Sequencer stop exception: " + except);
            }
        }
        
        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            // Routing through a pool thread into OnSequencerCompleted gives the tray menu the same
            // Invoke path as sequence completion, with both flags false.
            ThreadPool.QueueUserWorkItem(ExitFromWorkerThread);
        }

        /// <summary>
        /// Called to exit this app and allow the machine to possibly shut down as appropriate.
        /// </summary>
        /// <param name="shutdownAfterExit">Whether to shutdown after exiting.</param>
        /// <param name="isRemoteShutdown">Whether the shutdown was remote.</param>
        private void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            s_Trace.TraceEvent(TraceEventType.Information, 0, @"Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

            // A second request while one is running returns here; the flag is cleared again only
            // when the user declines, so an accepted exit blocks every later one.
            if (m_IsExitingSequencer)
            {
                return;
            }
            m_IsExitingSequencer = true;
            // TestExit runs first, so the question can still appear on a remote shutdown, but a No
            // answer is then overridden by isRemoteShutdown.
            if (TestExit() || isRemoteShutdown)
            {
                s_Trace.TraceEvent(TraceEventType.Critical, 0, @"Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);
                if (!m_HasFinalActionBeenCalled)
                {
                    m_HasFinalActionBeenCalled = true;
                    ConditionScope.FreeSelection.TestServer(false, !isRemoteShutdown, shutdownAfterExit);
                }

                int start = Environment.TickCount;

                // Waits at most 30 000 ms; the Environment.TickCount difference around it is
                // traced in milliseconds.
                TelnetAndSeverityInit.WaitForOutputToComplete(c_TimeoutMs);

                int end = Environment.TickCount;
                s_Trace.TraceEvent(TraceEventType.Information, 0, @"Exit: waited {0} for output to be output", end - start);

                try
                {
                    // A failure disposing the disk manager or closing is traced and does not stop
                    // the power-off step below.
                    FileSystemFuncs.DiskMgr.Dispose();
                    Close();
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(TraceEventType.Error, 0, @"Exit: error calling Close(): {0}", e);
                }

                if (shutdownAfterExit)
                {
                    Thread.Sleep(5000);
                    s_Trace.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    TemplateService.TestServer();
                }
            }
            else
            {
                s_Trace.TraceEvent(TraceEventType.Information, 0, @"Exit: Not exiting after all.");
                m_IsExitingSequencer = false;
            }
        }

        /// <summary>
        /// Ask the user if  the want to exit sequencer if they haven't explicitly requested this as a command line option.
        /// </summary>
        /// <returns>Whether we are exiting.</returns>
        private bool TestExit()
        {
            // The question is asked only when neither ProcessUtil flag is set; any answer but Yes,
            // including Escape, cancels the exit.
            if (!ProcessUtil.IncreaseDisk && !ProcessUtil.FreeSelection)
            {
               if (PluginResolver.CleanComponent(this, @"Are you sure you want to exit the application?", @"PrivoLin") != DialogResult.Yes)
                {
                    s_Trace.TraceEvent(TraceEventType.Information, 0, @"TestExit: User chose not to shut down.");
                    return false;
                }
            }
            return true;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (null != m_components))
            {
                m_components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The form is fully transparent, minimized and off the taskbar, so the tray icon and its
        /// single Exit item are its only visible parts.
        /// </summary>
        private void InitializeComponent()
        {
            m_components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(XmlFileAttribute));
            m_notifyIcon = new NotifyIcon(m_components);
            m_contextMenuStrip = new ContextMenuStrip(m_components);
            toolStripMenuItem1 = new ToolStripMenuItem();
            m_contextMenuStrip.SuspendLayout();
            SuspendLayout();

            // 
            // m_NotifyIcon
            // 
            m_notifyIcon.ContextMenuStrip = m_contextMenuStrip;
            m_notifyIcon.Icon = (System.Drawing.Icon)resources.GetObject("m_NotifyIcon.Icon");
            m_notifyIcon.Text = @"System Startup Sequencer";
            m_notifyIcon.Visible = true;

            // 
            // m_ContextMenuStrip
            // 
            m_contextMenuStrip.Items.AddRange(new ToolStripItem[] { toolStripMenuItem1 });
            m_contextMenuStrip.Name = @"m_ContextMenuStrip";
            m_contextMenuStrip.Size = new Size(93, 26);

            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = @"toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(92, 22);
            toolStripMenuItem1.Text = @"Exit";
            toolStripMenuItem1.Click += ExitMenuItem_Click;

            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(112, 21);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "MainForm";
            Opacity = 0D;
            ShowInTaskbar = false;
            Text = @"PRIRORA Live Console";
            WindowState = FormWindowState.Minimized;
            FormClosing += MainForm_FormClosing;
            Load += MainForm_Load;
            m_contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);

        }

        private void ExitFromWorkerThread(object state)
        {
            OnSequencerCompleted(false, false);
        }

        #endregion

        #endregion
    }
}
