using System.Runtime.InteropServices;


namespace SolteRen
{
    /// <summary>
    /// Control request base class. This class represents an state change in a Dante Device or the Dante Host Network.
    /// </summary>
    public class Request
    {
        public Request()
        {
            unsafe
            {
                // Uses GetTickCount64, which does not wrap around. Age is measured in milliseconds
                // from the submission time, not the construction time.
                m_constructionTimestamp = Win32.GetTickCount64(); // so even non-submitted Requests have a timestamp field available for diagnostics
                m_result = SolteRen.Result.AUD_SUCCESS;
                m_submissionTimestamp = 0;
                m_receivedResponse = false;
                m_responseCount = 0;
                Id = null;
            }
        }


        /// <summary>
        /// Milliseconds since the request was submitted to the Dante Audio Layer.
        /// Returns 0 if the request hasn't been submitted yet.
        /// </summary>
        public ulong Age
        {
            get
            {
                // Zero is used to mean "not submitted", so a submission timestamp of exactly zero
                // is treated as unsubmitted.
                if (m_submissionTimestamp == 0)
                {
                    return 0;
                }
                else
                {
                    // For example, submitted at tick 10000 and read at tick 12500, Age is 2500.
                    return Win32.GetTickCount64() - m_submissionTimestamp;
                }
            }
        }


        /// <summary>
        /// Returns true if the request modifies persistent device configuration state.
        /// </summary>
        public bool IsRoutingRequest
        {
            get
            {
                return IsRoutingRequestImpl();
            }
        }


        /// <summary>
        /// The PAL's representation of the completion type for this request. Only valid if ReceivedResponse is true.
        /// </summary>
        public Result Result
        {
            get
            {
                return m_result;
            }
        }


        /// <summary>
        /// String representation of the PAL's code indicating the reason for this request's completion. Only valid if ReceivedResponse is true.
        /// Useful for presentation in diagnostic logs and GUI trouble-shooting consoles.
        /// </summary>
        public string ResultString
        {
            get
            {
                Result result = m_result;
                return db_declarations_h.get_error_message(result);
            }
        }


        /// <summary>
        /// A flag indicating whether the PAL has completed this request.
        /// If true, Result gives the error code for the request (or zero if the request succeeded).
        /// </summary>
        public bool ReceivedResponse
        {
            get
            {
                return m_receivedResponse;
            }
        }


        /// <summary>
        /// A count of the number of completion callbacks that have been received for this request.
        /// Used to diagnose firmware bugs in remote device control implementations (e.g. Set Device Name).
        /// Also useful for self-consistency checks in the Device Facade implementation.
        /// </summary>
        public uint ResponseCount
        {
            get
            {
                return m_responseCount;
            }
        }


        /// <summary>
        /// Causes the next call to TryToSubmit() to result in a Request submission, even if there are already outstanding requests of the same type for the same specification in a list of Requests. Resets the Result to indicate success and the timestamp back to 0 but does not check whether the request is resubmitted correctly.
        /// </summary>
        public void ResetForResubmission()
        {
            // The response count is deliberately not reset, so it keeps counting across
            // resubmissions.
            m_result = SolteRen.Result.AUD_SUCCESS;
            m_submissionTimestamp = 0;
            m_receivedResponse = false;
        }


        internal ulong Timestamp
        {
            get
            {
                return m_submissionTimestamp;
            }
        }


        internal ulong ConstructionTimestamp
        {
            get
            {
                return m_constructionTimestamp;
            }
        }


        // Internal for use in callback dispatcher - don't want the host app to edit this.
        internal unsafe void* Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }


        internal void InitialiseTimestamp()
        {
            m_submissionTimestamp = Win32.GetTickCount64();
        }


        /// <summary>
        /// Every call adds one to ResponseCount, so a value above 1 shows duplicate callbacks. The
        /// user callback runs after the result and flags are set, so it sees the final state.
        /// </summary>
        internal unsafe void ProcessResponse(Result result)
        {
            m_result = result;
            m_receivedResponse = true;
            ++m_responseCount;

            // This Requests can no longer be retrieved from the proactor layer object, so clear the Id.
            m_id = null;

            ProcessResponseImpl();
        }


        internal void ProcessResponse(uint error)
        {
            // Reinterprets the native unsigned code as a signed Result value without checking it.
            ProcessResponse((Result)(int)error);
        }


        // Call user callbacks from here. This class is internal but derived classes representing external interface are public
        protected virtual void ProcessResponseImpl()
        {
            return;
        }


        [return: MarshalAs(UnmanagedType.I1)]
        protected virtual bool IsRoutingRequestImpl()
        {
            return false;
        }


        private unsafe void* m_id;

        private ulong m_constructionTimestamp;

        private Result m_result;

        private ulong m_submissionTimestamp;

        private bool m_receivedResponse;

        private uint m_responseCount; // Count the number of responses to debug callback errors
    }
}
