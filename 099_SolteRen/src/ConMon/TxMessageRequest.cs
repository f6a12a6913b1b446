namespace SolteRen.ConMon {
    using System;
    using System.Text;

    /// <summary>
    /// A request to send an ACL message
    /// </summary>
    public class TxMessageRequest : RequestWithCallback<TxMessageRequest>, IDisposable {
        private TxMessage m_message;
        private UInt16 m_timeoutUS;

        /// <summary>
        /// Constructs a request to transmit a monitoring message
        /// </summary>
        /// <param name="message">The message to transmit.</param>
        /// <param name="timeout">The timeout for raising a TransmitStatus message.</param>
        public TxMessageRequest(TxMessage message, UInt16 timeout) {
            // The message is owned by this request from here on and is disposed together with it.
            this.m_message = message;
            this.m_timeoutUS = timeout;

            if (this.m_message == null)
                throw new System.ArgumentNullException("message");
        }

        /// <summary>
        /// Constructs a request to transmit a monitoring message
        /// </summary>
        /// <param name="message">The message to transmit.</param>
        public TxMessageRequest(TxMessage message) {
            this.m_message = message;
            // A zero timeout turns off TransmitStatus reporting for this request.
            this.m_timeoutUS = 0;

            if (message == null)
                throw new System.ArgumentNullException("message");
        }

        /// <summary>
        /// The field is nulled after disposal so a second Dispose does not dispose the message
        /// again.
        /// </summary>
        private void FinalizeUnmanagedThings() {
            TxMessage message = this.m_message;
            if (message != null) {
                // Release gracefully
                message.Dispose();
                this.m_message = null;
            }
        }

        /// <summary>
        /// The message that is transmitted with this request
        /// </summary>
        public TxMessage Message {
            get { return this.m_message; }
        }

        /// <summary>
        /// Timeout is the time in microseconds between the network receiving the request and the application observing
        /// the transmit complete result.  The range is 1 to 65535 µs.  If the value is 0, or if it is not set,
        /// then no transmit status messages will be generated
        /// </summary>
        public UInt16 Timeout {
            get { return this.m_timeoutUS; }
        }

        /// <summary>
        /// Formats values of this TxMessageRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this TxMessageRequest.</returns>
        public override String ToString() {
            StringBuilder debugStringBuilder = new StringBuilder();
            // A disposed request shows an empty message, as in "...[txmsg: ]".
            debugStringBuilder.Append(base.ToString()).Append("[txmsg: ")
                .Append(this.m_message).Append("]");
            return debugStringBuilder.ToString();
        }

        /// <summary>
        /// Releases the unmanaged resources used by this TxMessageRequest object
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="releasingDelayedMarshalling">
        /// Whether we are releasing deterministically.
        /// Specify \c false to release only unmanaged resources and be called from a finalizer,</param>        
        protected virtual void Dispose(Boolean releasingDelayedMarshalling) {
            // No static references, if there were, this method could be static!
            // Hence, delayed marshalling is not required.
            if (releasingDelayedMarshalling) {
                this.FinalizeUnmanagedThings();
            } else {
                // Finalized by CLR garbage-collection.
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by this TxMessageRequest object and
        /// releases its managed resources.
        /// </summary>
        public void Dispose() {
            // Finalization is suppressed because the owned message was disposed deterministically.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
