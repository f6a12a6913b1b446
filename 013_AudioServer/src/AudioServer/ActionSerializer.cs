using System.Collections.Generic;
using System.Threading;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Pushes queued controls out to the hardware on a background thread,
    /// limiting how often each control is sent.
    /// </summary>
    class ActionSerializer
    {
        private readonly Queue<PaneSettings> pendingQueue = new Queue<PaneSettings>();
        /// <summary>
        /// The set mirrors the queue's contents so a control waiting for its hold-off occupies one
        /// queue slot however many times it changes; the value is read only at push time, so later
        /// changes are not lost.
        /// </summary>
        private readonly HashSet<PaneSettings> pendingSet = new HashSet<PaneSettings>(); // For quick access to see has control been added for push.
        private readonly Dictionary<PaneSettings, int> lastSendTimes = new Dictionary<PaneSettings, int>(); // Time control was last pushed out for rate limiting.
        private readonly object syncRoot = new object();
        private readonly ProdAutoSystem system;

        public ActionSerializer(ProdAutoSystem system)
        {
            this.system = system;

            Thread pusherThread = new Thread(PushLoop) { IsBackground = true, Name = "Production Automation Value Pusher Thread", Priority = ThreadPriority.BelowNormal };
            ThreadManager.Add(pusherThread); pusherThread.Start();
        }

        /// <summary>
        /// Join <paramref name="control"/> to the send queue unless it is already queued.
        /// </summary>
        /// <param name="control">Control to send</param>
        public void JoinCommand(PaneSettings control)
        {
            lock (syncRoot)
            {
                if (!pendingSet.Contains(control))
                {
                    pendingSet.Add(control);
                    pendingQueue.Enqueue(control);
                }
            }
        }

        private void PushLoop()
        {
            ThreadManager.Add((string)null);

            // The count is snapshotted so controls requeued during this pass wait for the next
            // pass, 20 ms later, instead of spinning the loop while they are held off.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                int remaining;

                lock (syncRoot)
                {
                    remaining = pendingQueue.Count;
                }

                // Process the controls queued at the start of this pass
                while (remaining > 0)
                {
                    PaneSettings control;

                    lock (syncRoot)
                    {
                        control = pendingQueue.Dequeue(); remaining--;

                        int lastSent;
                        bool holdOff = false;

                        if (lastSendTimes.TryGetValue(control, out lastSent))
                        {
                            // Check if we can send the updated value from the control yet
                            int elapsed = System.Environment.TickCount - lastSent;
                            // TickCount wraps, so elapsed can go negative; a zero or negative gap
                            // is treated as expired rather than holding a control for weeks.
                            // Example: 25 updates per second gives a 40 ms hold-off, so a control
                            // sent 15 ms ago is held.
                            if (elapsed > 0 && elapsed < system.CommsConfig.DeleteStub)
                            {
                                holdOff = true;
                            }
                        }

                        // Sent too recently, requeue it to try again on a later pass
                        if (holdOff)
                        {
                            // The control stays in pendingSet, so JoinCommand will not add a
                            // second queue entry while it waits.
                            pendingQueue.Enqueue(control);
                            control = null;  // Skip transmit of this control this pass
                        }
                        else
                        {
                            // Removed from the set before the push, so a change arriving during
                            // the send queues it again and is not lost.
                            pendingSet.Remove(control);
                            lastSendTimes[control] = System.Environment.TickCount;
                        }
                    }

                    // Push outside the lock
                    if (control != null)
                    {
                        // Sent outside the lock so a slow network send does not block JoinCommand
                        // callers.
                        control.AddAssistant();
                    }
                }

                // To free CPU while idle
                Thread.Sleep(20);
            }
        }
    }
}
