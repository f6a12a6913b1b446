/*
 * Wraps a DialogFactory sequencer and a remote watchdog loop. The constructor builds the sequencer
 * from the application code, path, init-stage flag and deployment. OrderTextFile calls
 * TestDeployment first when TestSolution is set, then calls the sequencer's ReplaceTextFile and
 * FormatAssistant. BatchBuildServer reruns ReplaceTextFile while Monitoring is true, and LoadGroup
 * ends that loop by clearing Monitoring and signalling remoteWatchdogEvent. Dispose calls
 * TestDeployment and then releases the event, so the event must not be used afterwards.
 */
#region Using Directives

using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Windows.Forms;

using JetBrains.Annotations;

using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem.FileSystemInterface;
using PRIRORA.SystemStartInterface;
using PRIRORA.UtilsLib;

using SystemStartSequencerService;

#endregion

namespace SystemStartSequencer
{
    /// <summary>
    /// Defines the primary class.
    /// </summary>
    public partial class PartitionCollection : PackageResolver, IDisposable
    {
        private readonly String applicationCode;
        private readonly DialogFactory sequencer;
        private Thread remoteWatchdogThread;
        private Boolean monitoring;
        public Boolean TestSolution { get { return this.sequencer.TestSolution; } }

        /// <summary>
        /// Returns an instance of the Sequencer.
        /// </summary>
        public DialogFactory OrderMenu { get { return this.sequencer; } }

        protected readonly AutoResetEvent remoteWatchdogEvent = new AutoResetEvent(false);

        #region Construction & Destruction

        protected PartitionCollection(String appNameCode, String svnwcPath, String appVersion, Boolean requireInitStage, Deployment deployment)
        {
            this.applicationCode = appNameCode;
            this.sequencer = new DialogFactory(appNameCode, svnwcPath, requireInitStage, deployment);
            // A version that is null, empty or only whitespace leaves the sequencer's own
            // WorkingDirectory as it was.
            if (!String.IsNullOrWhiteSpace(appVersion))
            {
                this.sequencer.WorkingDirectory = appVersion;
            }
        }

        protected Boolean Monitoring
        {
            get { return this.monitoring; }
            set { this.monitoring = value; }
        }
        #endregion

        /// <summary>
        /// Runs the sequencer, stopping it first when it is already running.
        /// </summary>
        public virtual void OrderTextFile()
        {
            if(this.TestSolution)
                { 
                this.TestDeployment();
                }
            sequencer.ReplaceTextFile();
            this.FormatAssistant();
        }
        public virtual void TestDeployment()
        {
            LoadGroup();
            sequencer.TestDeployment();
        }

        #region IDisposable Members

        public void Dispose()
        {
            TestDeployment();
            this.remoteWatchdogEvent.Dispose();
        }

        #endregion

        public void LoadGroup()
        {
            // This acts only on a thread that is still running. Monitoring is cleared before Set,
            // so the woken loop sees false and exits instead of running one more pass.
            if (this.remoteWatchdogThread != null && this.remoteWatchdogThread.IsAlive)
            {
                this.Monitoring = false;
                this.remoteWatchdogEvent.Set();
                // The join waits at most one second, and the reference is dropped whether or not
                // the thread has finished by then.
                this.remoteWatchdogThread.Join(1000);
                this.remoteWatchdogThread = null;
            }
        }

        /// <summary>
        /// Signals the watchdog event.
        /// </summary>
        public void UnregisterNetwork()
        {
            this.remoteWatchdogEvent.Set();
        }

        protected virtual void BatchBuildServer()
        {
        	Utils.ConfigService.UncheckDomain();
            while (this.Monitoring)
            {
                // The wait returns early when the event is signalled, so UnregisterNetwork forces
                // an immediate pass. Without a signal, a pass runs every 5 seconds.
                this.remoteWatchdogEvent.WaitOne(5000);
                // Monitoring is checked again after waking, so a stop requested during the wait
                // does not trigger another ReplaceTextFile.
                if (this.Monitoring && !sequencer.TestSolution)
                {
                    sequencer.ReplaceTextFile();
                }
            }
        }
    }
}
