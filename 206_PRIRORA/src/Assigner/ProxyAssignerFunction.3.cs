using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// A function linked to a function of a remote assigner client.
    /// </summary>
    class ProxyAssignerFunction : AssignableFunction
    {
        /// <summary>
        /// Means no remote control handle is linked yet; ExpiredHandle means the links were torn
        /// down by ResetRemoteHandles.
        /// </summary>
        public const int UnassignedHandle = -1;
        public const int ExpiredHandle = -2;
        private int m_remoteControlHandle = UnassignedHandle;
        private RegistryOptionsBuilderType m_client;
        private int m_remoteFunctionHandle;
        private bool m_marked;

        public ProxyAssignerFunction(FunctionId id, int remoteFunctionHandle, RegistryOptionsBuilderType client)
            : base(id, null)
        {
            m_client = client;
            m_remoteFunctionHandle = remoteFunctionHandle;
        }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyAssignerFunction", true);
        public void Mark()
        {
            m_marked = true;
        }
        public bool IsMarked()
        {
            return m_marked;
        }
        /// <summary>
        /// Sets m_client to null, so later calls that reach through m_client, such as
        /// SendToDisplays, CheckSequence and ReceivePrepare with checking on, will fail.
        /// </summary>
        public void ResetRemoteHandles()
        {
            m_remoteControlHandle = ExpiredHandle;
            m_remoteFunctionHandle = ExpiredHandle;
            m_client = null;
        }

        /// <summary>
        /// Both handles are compared and each mismatch is traced on its own before returning false.
        /// </summary>
        public bool CheckHadTheseFunctionAndControlHandles(int remoteFunctionHandle, int remoteControlHandle)
        {
            bool same = true;

            if (m_remoteFunctionHandle != remoteFunctionHandle)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", m_remoteFunctionHandle, remoteFunctionHandle);
                same = false;
            }
            if (m_remoteControlHandle != remoteControlHandle)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", m_remoteControlHandle, remoteControlHandle);
                same = false;
            }

            return same;
        }
        /// <summary>
        /// Get the assigner's function's handle.
        /// </summary>
        internal int RemoteFunctionHandle { get { return m_remoteFunctionHandle; } }
        /// <summary>
        /// Get the assigner's control's handle.
        /// </summary>
        internal int RemoteControlHandle
        {
            get
            {
                return m_remoteControlHandle;
            }
            set
            {
                // Only UnassignedHandle or values of 101 and up are stored, so ExpiredHandle and 0
                // to 100 are rejected; for example 100 is refused and 101 is kept.
                if (value >= 101 || value == UnassignedHandle)
                {
                    // Changing one valid handle to another is still stored, but traced as an
                    // error.
                    if (m_remoteControlHandle != UnassignedHandle && value != m_remoteControlHandle) s_trace.TraceEvent(TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", value, this);
                    m_remoteControlHandle = value;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
                }
            }
        }
        /// <summary>
        /// Reset the control handle.
        /// </summary>
        internal void ResetRemoteControlHandle()
        {
            m_remoteControlHandle = UnassignedHandle;
        }
        /// <summary>
        /// Set the function handle.
        /// </summary>
        /// <param name="remoteFunctionHandle">The new function handle.</param>
        internal void SetRemoteFunctionHandle(int remoteFunctionHandle)
        {
            m_remoteFunctionHandle = remoteFunctionHandle;
        }
        /// <summary>
        /// Show diagnostics about the proxy assigner function.
        /// </summary>
        /// <param name="preamble">A string to prefix each line of the diagnostics with.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, m_remoteFunctionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, m_remoteControlHandle);
            if (m_client == null) Console.WriteLine("{0}Client is NULL!", preamble);
            else Console.WriteLine("{0}Client: {1}", preamble, m_client);
        }
        private void SendInput(ValueEventArgs value)
        {
            try
            {
                // ExpiredHandle passes this test, so it is not treated as unassigned here.
                if (m_remoteControlHandle != UnassignedHandle)
                {
                    m_client.DetachDirectory.SendProxyInputBatch(m_remoteControlHandle, value);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
                }
            }
            catch (Exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
            }
        }
        /// <summary>
        /// Send an input value on to the remote control.
        /// </summary>
        /// <param name="e">The value to send.</param>
        protected internal override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }
        /// <summary>
        /// Get a friendly name for this object.
        /// </summary>
        /// <returns>A string to represent the object.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
            sb.Append(" ");
            sb.Append(m_client != null ? m_client.DetachDirectory.ServerLocationFromClient.ToString() : "Expired");
            sb.Append(" CH:").Append(m_remoteControlHandle).Append(" FH:").Append(m_remoteFunctionHandle);
            sb.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            sb.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
            return sb.ToString();
        }
        /// <summary>
        /// Called to prepare this function for work.
        /// </summary>
        /// <param name="e">Prepare data.</param>
        /// <param name="checkSequence">Whether to check the sequence number of the prepare data.</param>
        public void ReceivePrepare(PrepareEventArgs e, bool checkSequence = true)
        {
            // The sequence is checked before the prepare data is stored, and the data is kept even
            // without a control handle.
            if (checkSequence) m_client.DetachDirectory.CheckSequence(((AssignerArgs)e).SequenceNo);
            PrepareData = e;
            if (m_remoteControlHandle == UnassignedHandle)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
            }
            else
            {
                // Controls are prepared without a display call, since display values come later
                // through SendToDisplays.
                PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
            }
        }

        /// <summary>
        /// Test that our function is ready to action.
        /// </summary>
        /// <returns>True if ready; false otherwise. Ready means having prepare data.</returns>
        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        /// <summary>
        /// Send a value to the displays.
        /// </summary>
        /// <param name="e">Value to send.</param>
        public override void SendToDisplays(ValueEventArgs e)
        {
            // SendToDisplays always checks the sequence and has no flag to skip it, unlike
            // ReceivePrepare.
            m_client.DetachDirectory.CheckSequence(((AssignerArgs)e).SequenceNo);
            // Display values that arrive before any prepare are dropped with an error.
            if (PrepareData == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
            }
            else
            {
                base.SendToDisplays(e);
            }
        }
        /// <summary>
        /// Check the sequence number of the arguments with the client.
        /// </summary>
        /// <param name="e">Arguments holding the sequence number.</param>
        public void CheckSequence(AssignerArgs e)
        {
            m_client.DetachDirectory.CheckSequence(e.SequenceNo);
        }
        /// <summary>
        /// Has this proxy function no prepare data yet?
        /// </summary>
        /// <returns>true if there is no prepare data, otherwise false.</returns>
        public bool IsUnprepared()
        {
            return PrepareData == null;
        }
        internal override void ReplaceTreeNodeAndClearCommand()
        {
            // Reads CheckStoreAndClearCommand once: CallDisplay passes this function to
            // EnablePackage.
            if (CheckStoreAndClearCommand == PrepareDisplayAction.CallDisplay)
            {
                m_client.EnablePackage(this);
            }
        }
        internal override void CleanGroupAndClearCommand()
        {
            // Here DontCallDisplay passes this function to DeleteAspect instead.
            if (CheckStoreAndClearCommand == PrepareDisplayAction.DontCallDisplay)
            {
                m_client.DeleteAspect(this);
            }
        }
    }
}
