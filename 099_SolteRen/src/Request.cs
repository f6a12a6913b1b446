/*
 * Holds the shared state of an asynchronous request: millisecond tick-count timestamps, the result
 * code, a response count and an opaque native id. The caller stamps submission with
 * InitialiseTimestamp, and ProcessResponse then records the outcome, clears the id and runs the
 * subclass hook. ResetForResubmission lets the same object be sent again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SolteRen.Browsing;

namespace SolteRen
{
    public class Request
    {
        private ulong m_constructionTimestamp;
        private Result m_result;
        private ulong m_submissionTimestamp;
        private bool m_receivedResponse;
        private uint m_responseCount;

        /// <summary>
        /// Opaque native id: null from construction until it is assigned, and null again after each
        /// response.
        /// </summary>
        private unsafe void* m_id;

        public unsafe Request()
        {
            m_constructionTimestamp = Win32.GetTickCount64();
            m_result = Result.AUD_SUCCESS;
            m_submissionTimestamp = 0;
            m_receivedResponse = false;
            m_responseCount = 0;
            m_id = (void*)0;
        }

        /// <summary>
        /// Zero until submitted, otherwise milliseconds since submission; for example, stamped at
        /// 10000 and read at 10250 gives 250.
        /// </summary>
        public ulong Age => m_submissionTimestamp == 0 ? 0 : Win32.GetTickCount64() - m_submissionTimestamp;

        public bool IsRoutingRequest => IsRoutingRequestImpl();

        public Result Result => m_result;

        public string ResultString
        {
            get
            {
                var result = Module1.ResultToString(m_result);
                GC.KeepAlive(this);
                return result;
            }
        }

        public bool ReceivedResponse => m_receivedResponse;

        /// <summary>
        /// True once a response has arrived and it carried no error.
        /// </summary>
        public bool WasSuccessful => m_receivedResponse && m_result == Result.AUD_SUCCESS;

        /// <summary>
        /// The text of the result, for traces of a request that failed.
        /// </summary>
        public string ErrorString => ResultString;

        public uint ResponseCount => m_responseCount;

        /// <summary>
        /// True when the request ended because it timed out, by the library or by the cancel of a
        /// request left too long without a response.
        /// </summary>
        public bool TimedOut => m_result == Result.AUD_ERR_TIMEDOUT || m_result == Result.PRIRORA_ERR_CANCELLED_TIMEDOUT;

        /// <summary>
        /// Keeps the response count, construction time and id, so ResponseCount goes on counting
        /// across resubmissions.
        /// </summary>
        public void ResetForResubmission()
        {
            m_result = Result.AUD_SUCCESS;
            m_submissionTimestamp = 0;
            m_receivedResponse = false;
        }

        internal ulong Timestamp => m_submissionTimestamp;

        internal ulong ConstructionTimestamp => m_constructionTimestamp;

        internal unsafe void* Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        internal void InitialiseTimestamp()
        {
            m_submissionTimestamp = Win32.GetTickCount64();
        }

        /// <summary>
        /// All fields are updated before the hook runs, so a callback sees the new result, the
        /// incremented count and a cleared id.
        /// </summary>
        internal unsafe void ProcessResponse(Result result)
        {
            m_result = result;
            m_receivedResponse = true;
            ++m_responseCount;
            m_id = (void*)0;
            ProcessResponseImpl();
        }

        /// <summary>
        /// Casts a raw library error code straight to Result.
        /// </summary>
        internal void ProcessResponse(uint error)
        {
            ProcessResponse((Result)error);
        }

        protected virtual void ProcessResponseImpl()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual bool IsRoutingRequestImpl()
        {
            return false;
        }
    }
}
