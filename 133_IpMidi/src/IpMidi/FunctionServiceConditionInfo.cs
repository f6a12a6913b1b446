/*
 * Keeps a heartbeat exchange with the remote DAW and tracks a three-value connection state on a
 * background thread. The constructor starts that thread at once, running NavigateCondition. The
 * loop sends active-sensing messages through BuildActivator and compares the time since the last
 * incoming heartbeat, stamped by ReceivedActiveSense, against fixed timeouts. Dispose sets
 * Disposed, which ends the loop on its next check.
 */
using System;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.IpMidi.Daw;

namespace IpMidi
{
    /// <summary>
    /// Monitors the connection to the remote DAW application.
    /// A background task sends active sensing (heartbeat) messages to the DAW and tracks
    /// the time since the last heartbeat received from the DAW to update the connection state.
    /// </summary>
    internal class FunctionServiceConditionInfo : DawControlProtocolConnectionManager, IDisposable {
        private bool disposed;
        /// <summary>
        /// The thread starts before the constructor returns, so polling runs as soon as the object
        /// exists.
        /// </summary>
        public FunctionServiceConditionInfo(IDawControlInterface activeManager) {
            Controller = activeManager;

            ClosePage = true;

            var heartbeatThread = new Thread(NavigateCondition) {IsBackground = true, Name = "HUI Heartbeat task"};
            ThreadManager.Add(heartbeatThread);
            heartbeatThread.Start();
        }

        /// <summary>
        /// This and the waits below are in milliseconds, matching TimeSinceLastReceived.
        /// </summary>
        private const int ConnectionTimeout = 8000;
        public bool Disposed {
            get { return disposed; }
            set { disposed = value; }
        }

        private bool closePage = true;
        public bool ClosePage {
            get { return closePage; }
            set { closePage = value; }
        }


        private const int ReplyWait = 500;

        private const int FollowUpWait = 4000;
        private const int PollInterval = 200;

        private static readonly DawControlValue activeSensingValue = new IntDawControlValue(0);
        /// <summary>
        /// Both stamps are DateTime ticks and start at zero. Until the first heartbeat arrives,
        /// TimeSinceLastReceived is therefore enormous.
        /// </summary>
        private long lastReceived;
        private long lastSent;
        /// <summary>
        /// This defaults to activeManager, the enum's first member, so monitoring begins in that
        /// branch.
        /// </summary>
        private ConnectionSettingsConditionInfo state;


        public void NavigateCondition() {
            ThreadManager.Add();

            // Disposal is only noticed between passes, after the 200 ms poll. In the activeManager
            // branch it can also wait up to 500 plus 4000 ms.
            while (!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown) {
                if (enabled && closePage) {
                    switch (state) {
                        case ConnectionSettingsConditionInfo.activeManager:
                            // Example: a heartbeat received 300 ms ago gives 300 < 8000, so one
                            // heartbeat is sent and the state moves to wrapperSet.
                            if (TimeSinceLastReceived() < ConnectionTimeout) {
                                BuildActivator();
                                SetState(ConnectionSettingsConditionInfo.wrapperSet);
                                break;
                            }

                            BuildActivator();
                            Sleep(ReplyWait);
                            // This follow-up runs only if a reply landed within the 500 ms wait.
                            // If nothing newer arrives during the next 4000 ms, the state becomes
                            // outputDisposed.
                            if (TimeSinceLastReceived() < ReplyWait) {
                                Sleep(FollowUpWait);
                                if (TimeSinceLastReceived() > FollowUpWait) {
                                    SetState(ConnectionSettingsConditionInfo.outputDisposed);
                                }
                            }
                            break;

                        default:
                            // After 8000 ms without an incoming heartbeat, either non-initial
                            // state falls back to activeManager.
                            if (TimeSinceLastReceived() > ConnectionTimeout) {
                                SetState(ConnectionSettingsConditionInfo.activeManager);
                                break;
                            }

                            if (state == ConnectionSettingsConditionInfo.outputDisposed || state == ConnectionSettingsConditionInfo.wrapperSet) {
                                BuildActivator();
                            }
                            break;
                    }
                }
                Sleep(PollInterval);
            }
        }



        private void Sleep(int milliseconds) {
            Thread.Sleep(milliseconds);
        }

        private bool enabled = true;

        /// <summary>
        /// Sends heartbeat message to DAW. 
        /// </summary>
        public void BuildActivator() {
            // Sends are throttled. If the last send was 150 ms ago, 150 is not above 200, so
            // nothing is sent. The first call always sends, because lastSent starts at zero.
            if ((ViewCommand() - lastSent) / TimeSpan.TicksPerMillisecond > PollInterval) {
                lastSent = ViewCommand();
                Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, activeSensingValue);
            }
        }

        /// <summary>
        /// Event handling code to inform monitoring thread of incoming heartbeat commands from remote DAW.
        /// </summary>
        /// <seealso cref="DawControlProtocolConnectionManager"/>
        public override void ReceivedActiveSense() {
            // This is called from outside the monitoring thread and only records the arrival time,
            // which the loop reads on its next pass.
            lastReceived = ViewCommand();
        }

        public long ViewCommand() {
            return DateTime.Now.Ticks;
        }

        private void SetState(ConnectionSettingsConditionInfo newState) {
            state = newState;
        }

        private long TimeSinceLastReceived() {
            // One tick is 100 ns, so dividing by TicksPerMillisecond (10000) gives whole
            // milliseconds.
            return (ViewCommand() - lastReceived) / TimeSpan.TicksPerMillisecond;
        }

        public void Dispose() {
            ListBuilder(true);
        }

        protected virtual void ListBuilder(bool activeManager) {
            // A true argument marks the object disposed, which the loop's while condition
            // observes.
            if (activeManager) {
                Disposed = true;
            }
        }

        public enum ConnectionSettingsConditionInfo {
            activeManager,
            wrapperSet,
            outputDisposed
        }
    }
}
