/*
 * Routes an insert point with two inputs and two outputs. Input 0 is the send route and input 1
 * the return route. Output 1 always carries the send, while output 0 carries the return when the
 * insert is in and the send otherwise. Each change that alters an output queues a background
 * notification that calls the owning WindowEditor's SaveActivity, and these notifications are
 * chained so they run one at a time in request order. When the hardware has insert meters,
 * ConnectQueue allocates two sample meters, SetInputRoute re-points them at each new route, and
 * FindDeployment frees them.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal partial class MemoryTree : MeteredProcessBlock, IInOutProcess
    {
        /// <summary>
        /// In the shown code activeQuery is passed as output 0 and handlerEnabled as output 1 when
        /// notifications are queued.
        /// </summary>
        public const int activeQuery = 0;
        public const int query = 0;
        public const int handlerEnabled = 1;
        public const int categoryID = 1;

        /// <summary>
        /// Both routes start silent, so until SetInputRoute runs every output reports
        /// FixedRoutes.SILENCE.
        /// </summary>
        private int sendRoute = FixedRoutes.SILENCE;
        private int returnRoute = FixedRoutes.SILENCE;

        private bool insertIn = false;

        private SampleMeter sendMeter = null;
        private SampleMeter returnMeter = null;

        // keep track of the parent block
        private readonly WindowEditor owner;

        // chain of pending output slot notifications, run one after another
        private Task pendingNotification = null;

        private static readonly int traceEventId = 0;

        /// <summary>
        /// Written from its caller (ConnectQueue): the insert has no DSP block of its own, so, like the
        /// written MenuItemEditor, it sends nothing; its meters are those of the send and return sample
        /// meters it routes (none where the hardware has no insert meters).
        /// </summary>
        public MemoryTree(WindowEditor block, SampleMeter input, SampleMeter output)
            : base(WindowEventArgs.RebuildBookmark, 0, MeterIds(input, output))
        {
            owner = block;
            sendMeter = input;
            returnMeter = output;
            m_used = true;
        }

        /// <summary>
        /// Collects the meter IDs of whichever meters exist, send first; with no meters the list is
        /// empty.
        /// </summary>
        private static System.Collections.Generic.List<MeterID> MeterIds(SampleMeter input, SampleMeter output)
        {
            var ids = new System.Collections.Generic.List<MeterID>();
            if (input != null) ids.AddRange(input.MeterIDList);
            if (output != null) ids.AddRange(output.MeterIDList);
            return ids;
        }

        public override void Init()
        {
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
        }

        public override bool Check(Connection connection)
        {
            return true;
        }

        /// <summary>
        /// Setting the state always queues a notification for output 0, even when the value is
        /// unchanged, because that output switches between return and send.
        /// </summary>
        public bool InState
        {
            set
            {
                insertIn = value;
                NotifyOutputSlotChanged(activeQuery);
            }
        }

        public override int GetOutputSlot(int output)
        {
            // Any output other than 0 or 1 is traced as an error and reported as silence.
            var result = FixedRoutes.SILENCE;
            if (output == 0)
            {
                result = insertIn ? returnRoute : sendRoute;
            }
            else if (output == 1)
            {
                result = sendRoute;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, traceEventId, "InsertProcess: GetOutputSlot called with unsupported output {0}", output);
            }
            return result;
        }

        public override void SetInputRoute(int input, int route)
        {
            if (input == 0)
            {
                // An unchanged route queues nothing and leaves the meter untouched.
                if (route != sendRoute)
                {
                    sendRoute = route;
                    // Output 1 always carries the send, so it is notified on every send change.
                    // Output 0 is notified only while the insert is out, because only then does it
                    // show the send.
                    NotifyOutputSlotChanged(handlerEnabled);
                    if (!insertIn)
                    {
                        NotifyOutputSlotChanged(activeQuery);
                    }
                    // Only attempt to meter if hardware supports it
                    if (valuesAvailable)
                    {
                        MeterSend();
                    }
                }
            }
            else if (input == 1)
            {
                if (route != returnRoute)
                {
                    returnRoute = route;
                    // The return reaches output 0 only while the insert is in, so otherwise no
                    // output changes.
                    if (insertIn)
                    {
                        NotifyOutputSlotChanged(activeQuery);
                    }
                    // Only attempt to meter if hardware supports it
                    if (valuesAvailable)
                    {
                        MeterReturn();
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, traceEventId, "InsertProcess: SetInputRoute called with unsupported input {0}", input);
            }
        }

        public override int GetInputRoute(int input)
        {
            var result = FixedRoutes.SILENCE;
            if (input == 0)
            {
                result = sendRoute;
            }
            else if (input == 1)
            {
                result = returnRoute;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, traceEventId, "InsertProcess: GetInputRoute called with unsupported input {0}", input);
            }
            return result;
        }

        /// <summary>
        /// Read once at type initialisation. When false, ConnectQueue allocates no meters and
        /// SetInputRoute skips both meter calls.
        /// </summary>
        public static readonly bool valuesAvailable = Options.Options.HasPathInsertMeters;

        private void MeterSend()
        {
            // Points the send meter's single input at the current send route.
            sendMeter.SetInputRoute(0, sendRoute);
        }

        private void MeterReturn()
        {
            returnMeter.SetInputRoute(0, returnRoute);
        }

        /// <summary>
        /// Each call extends the chain with ContinueWith, so a later notification starts only after
        /// the earlier one has finished. For example, a send change while the insert is out queues
        /// output 1 and then output 0, and SaveActivity sees them in that order.
        /// </summary>
        private void NotifyOutputSlotChanged(int output)
        {
            if (pendingNotification == null)
            {
                // No previous task, so start one.
                pendingNotification = Task.Run(() =>
                {
                    RunOutputSlotChanged(output);
                });
            }
            else
            {
                // append this request to the previous one
                pendingNotification = pendingNotification.ContinueWith(_task =>
                {
                    RunOutputSlotChanged(output);
                });
            }
        }

        private void RunOutputSlotChanged(int output)
        {
            // Exceptions from SaveActivity are traced rather than left to fault the task, and the
            // debug thread name is cleared either way.
            try
            {
                ThreadManager.AddAndSetDebugName("InsertProcess.OutputSlotChangedTask");
                owner.SaveActivity(output);
            }
            catch (Exception eThreadWork)
            {
                s_trace.TraceEvent(TraceEventType.Error, traceEventId, "InsertProcess.OutputSlotChangedTask: Got exception: {0}", eThreadWork);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Each meter is returned to the shared pool and then nulled, so a repeated call frees
        /// nothing twice.
        /// </summary>
        public void FindDeployment()
        {
            if (sendMeter != null)
            {
                AddCommand.SampleMeters.Free(sendMeter);
                sendMeter = null;
            }
            if (returnMeter != null)
            {
                AddCommand.SampleMeters.Free(returnMeter);
                returnMeter = null;
            }
            m_used = false;
        }

        /// <summary>
        /// Returns null only when metering is supported and either allocation fails. Without meter
        /// support the block is built with both meters null.
        /// </summary>
        public static MemoryTree ConnectQueue(WindowEditor block)
        {
            MemoryTree result = null;

            bool bErrors = false;
            SampleMeter input = null;
            SampleMeter output = null;
            // Only attempt to meter if hardware supports it
            if (valuesAvailable)
            {
                input = AddCommand.SampleMeters.Allocate();
                output = AddCommand.SampleMeters.Allocate();
                // If only one meter was allocated it is freed here, and the block is not created.
                if (input == null || output == null)
                {
                    bErrors = true;
                    if (input != null)
                    {
                        AddCommand.SampleMeters.Free(input);
                    }
                    if (output != null)
                    {
                        AddCommand.SampleMeters.Free(output);
                    }
                    s_trace.TraceEvent(TraceEventType.Error, traceEventId, "MakeInsertProcess failed to Allocate meters for Insert block for {0}", block);
                }
            }

            if (!bErrors)
            {
                result = new MemoryTree(block, input, output);
            }
            return result;
        }
    }
}
