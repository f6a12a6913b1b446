/*
 * Throttles pushes of production automation control values and runs them on one background thread
 * started by the constructor. DisposeGroup enqueues a control unless it is already waiting, and
 * the loop later dequeues it and calls its UpdateDeployment. The queue, the set of waiting
 * controls and the last push times are shared with the loop and are touched only under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.ProductionAutomation;

namespace AudioServer
{
    internal class DeviceTable
    {
        private readonly ProdAutoSystem system;

        private readonly Queue<ProcessTable>
            pending = new Queue<ProcessTable>();

        private readonly HashSet<ProcessTable>
            queued =
                new HashSet<ProcessTable>();

        private readonly Dictionary<ProcessTable, int>
            lastPushTicks =
                new Dictionary<ProcessTable, int>();


        private readonly object syncRoot = new object();


        public DeviceTable(ProdAutoSystem system)
        {
            this.system = system;
            var t = new Thread(this.PushLoop)
            {
                IsBackground = true,
                Name = "Production Automation Value Pusher Thread",
                Priority = ThreadPriority.BelowNormal
            };
            ThreadManager.Add(t);
            t.Start();
        }


        /// <summary>
        /// A control already waiting is not added again, so repeated requests before its push
        /// collapse into one.
        /// </summary>
        public void DisposeGroup(ProcessTable control)
        {
            lock (this.syncRoot)
            {
                if (this.queued.Contains(control))
                    return;
                this.queued.Add(control);
                this.pending.Enqueue(control);
            }
        }


        private void PushLoop()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                int remaining;
                // Only the controls present at the start of a pass are processed, so re-queued
                // ones wait for the next pass instead of spinning.
                lock (this.syncRoot)
                {
                    remaining = this.pending.Count;
                }

                while (remaining > 0)
                {
                    ProcessTable control;
                    lock (this.syncRoot)
                    {
                        control = this.pending.Dequeue();
                        remaining--;

                        var tooSoon = false;
                        int lastTicks;
                        if (this.lastPushTicks.TryGetValue(control, out lastTicks))
                        {
                            // With DisposeStream 100 and a last push at 5000, a tick count of 5040
                            // gives 40 and re-queues the control; 5120 gives 120 and pushes it.
                            var elapsed = Environment.TickCount - lastTicks;
                            if (elapsed > 0 && elapsed < this.system.CommsConfig.DisposeStream)
                                tooSoon = true;
                        }

                        if (tooSoon)
                        {
                            this.pending.Enqueue(control);
                            control = null;
                        }
                        else
                        {
                            this.queued.Remove(control);
                            this.lastPushTicks[control] = Environment.TickCount;
                        }
                    }

                    // Runs outside the lock so DisposeGroup callers are not blocked during a push.
                    if (control != null)
                        control.UpdateDeployment();
                }

                Thread.Sleep(20);
            }
        }
    }
}
