/*
 * Stands in for a remote function on the function side, holding a function handle and a control
 * handle plus the subscriber it reports to. Input from local controls is forwarded to the
 * subscriber's partition under the control handle, and only once a valid control handle has been
 * set. Incoming prepare and display data is sequence-checked against the subscriber's partition,
 * and display values are dropped until prepare data has arrived. The subscriber is told through
 * CleanContext and AttachDisk when ProcessPane moves to 1 or to 0.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    //controlHandle is unique per proxy (per function client)
    //functionHandle is unique per function
    internal class MemoryQueueConditionSet : AssignableFunction
    {
        /// <summary>
        /// Starts at NoControlHandleValue, so ConnectAction reports true and SendToClient refuses
        /// to send until CleanTeltanex is given a valid handle.
        /// </summary>
        private int m_controlHandle=-1;
        private ImageTableConditionSet m_subscriber;
        private int m_functionHandle;
        /// <summary>
        /// Once EditView sets this flag, nothing shown here clears it, so CheckWindow keeps
        /// returning true from then on.
        /// </summary>
        private bool m_changedToEmpty;
        public const int ControlHandleNotSetValue=-2;
        public const int NoControlHandleValue = -1;
        //declare the severity trace source with the appropriate name
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyAssignerFunction");
        public MemoryQueueConditionSet(FunctionId index, int funcHan, ImageTableConditionSet surf) : base (index, null)
        {
            m_subscriber = surf;
            m_functionHandle = funcHan;
        }
        public void EditView()
        {
            m_changedToEmpty = true;
        }
        public bool CheckWindow()
        {
            return m_changedToEmpty;
        }
        // Resets the handles and the subscriber.
        public void ListToolbar()
        {
            // Both handles become -2, a value the CleanTeltanex setter itself will not accept, so
            // only this method produces it.
            m_controlHandle = ControlHandleNotSetValue;
            m_functionHandle = ControlHandleNotSetValue;
            m_subscriber = null;
        }
        /// <summary>
        /// Both handles are checked, so a double mismatch traces two errors; the result is true
        /// only when funcHan and controlHan both match the stored handles.
        /// </summary>
        public bool DisconnectContext(int funcHan, int controlHan)
        {
            bool ret=true;
            if (m_functionHandle != funcHan)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", m_functionHandle, funcHan);
                ret = false;
            }
            if (m_controlHandle != controlHan)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", m_controlHandle, controlHan);
                ret = false;
            }
            return ret;
        }

        internal int SplitBitmap
        {
            get { return m_functionHandle; }
        }
        internal int CleanTeltanex
        {
            get { return m_controlHandle; }
            set 
            {
                // Accepts only -1 or values above 100: 101 is stored, while 50 or -2 is traced as
                // invalid and the old handle is kept.
                if (value == NoControlHandleValue || value > 100)
                {
                    // A change is flagged only when a real handle is replaced by a different one;
                    // clearing to -1 or moving from -1 to a handle is silent.
                    if (m_controlHandle != NoControlHandleValue && value != m_controlHandle)
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", value, this);
                    m_controlHandle = value;
                }
                else
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
            }
        }
        internal void DisposeConfig()
        {
            m_controlHandle = NoControlHandleValue;
        }
        public bool ConnectAction()
        {
            return m_controlHandle == NoControlHandleValue;
        }
        internal void OrderAspect(int funcHan)
        {
            m_functionHandle = funcHan;
        }

        /// <summary>
        /// Overrides the base show and shows some local properties as well.
        /// </summary>
        /// <param name="preamble">Begins each output line.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, m_functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, m_controlHandle);
            if (m_subscriber == null)
                Console.WriteLine("{0}Client is NULL!", preamble);
            else
                Console.WriteLine("{0}Client: {1}", preamble, m_subscriber);
        }

        //Send this data to the client.
        private void SendToClient(ValueEventArgs e)
        {
            // Any exception thrown while sending is traced and not passed back to the caller of
            // Input.
            try
            {
                if (m_controlHandle != NoControlHandleValue)
                    m_subscriber.QuotePartition.SendProxyInputBatch(m_controlHandle, e);
                else
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
            }
            catch (Exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
            }
        }

        protected internal override void Input(ValueEventArgs e)
        {
            SendToClient(e);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
            sb.Append(" Server:[").Append(m_subscriber!=null?m_subscriber.QuotePartition.DiagName:"Expired").Append("] CH:")
                .Append(m_controlHandle).Append(" FH:").Append(m_functionHandle);
            sb.Append(" PrD:").Append(PrepareData == null ? 'N' : 'Y');
            sb.Append(" LDV:").Append(LastDisplayedValue == null ? 'N' : 'Y');
            return sb.ToString();

        }

        public void AttachDockingPane(PrepareEventArgs prepareData, bool modifySeq=true)
        {
            if (modifySeq)
                m_subscriber.QuotePartition.CheckSequence(prepareData.SequenceNo);
            // PrepareData is stored before the handle check, so FunctionReady turns true and
            // CleanTreeNode false even when the early return skips preparing the controls.
            PrepareData = prepareData;
            if (m_controlHandle == NoControlHandleValue)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
                return;
            }
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            // The sequence check runs first, even for a value that is then dropped because no
            // prepare data has arrived yet.
            m_subscriber.QuotePartition.CheckSequence(e.SequenceNo);
            if (PrepareData == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
                return;
            }
            base.SendToDisplays(e);
        }

        public void DeployDeployment(AssignerArgs prepareData)
        {
            m_subscriber.QuotePartition.CheckSequence(prepareData.SequenceNo);
        }

        public bool CleanTreeNode()
        {
            return PrepareData == null;
        }

        protected override void ControlAdded()
        {
            // Runs after a control is added, and notifies the subscriber only on the change from
            // no controls to exactly one.
            if (ProcessPane == 1)
                m_subscriber.CleanContext(this);
        }
        protected override void ControlRemoved()
        {
            // The matching notice is sent only when the last control has gone, as ProcessPane
            // drops to 0.
            if (ProcessPane == 0)
                m_subscriber.AttachDisk(this);
        }
    }
}
