using System;
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    ///  A request to send a monitoring message.
    /// </summary>
    public class MonitoringTxMessageRequest : RequestWithCallback<MonitoringTxMessageRequest>, IDisposable
    {
        private ChannelType m_channel;
        private TxMessage m_message;
        private UInt16 m_timeoutUS;

        /// <summary>
        /// Constructs a request to transmit a monitoring message
        /// </summary>
        /// <param name="channel">The type of channel that this message should be addressed to.</param>
        /// <param name="message">The message to transmit.</param>
        /// <param name="timeout">The timeout for raising a TransmitStatus message.</param>
        public MonitoringTxMessageRequest(ChannelType channel, TxMessage message, UInt16 timeout)
        {
            // The timeout is in microseconds; 0 means no transmit status message is raised.
            this.m_channel = channel;
            this.m_message = message;
            this.m_timeoutUS = timeout;

            // A null message is rejected after assignment; the half-built object is never
            // returned.
            if (this.m_message == null)
                throw new System.ArgumentNullException("message");
        }

        /// <summary>
        /// Constructs a request to transmit a monitoring message
        /// </summary>
        /// <param name="channel">The type of channel that this message should be addressed to.</param>
        /// <param name="message">The message to transmit.</param>
        public MonitoringTxMessageRequest(ChannelType channel, TxMessage message)
        {
            // This overload always uses timeout 0, so no TransmitStatus is raised for this
            // request.
            this.m_channel = channel;
            this.m_message = message;
            this.m_timeoutUS = 0;

            if (message == null)
                throw new System.ArgumentNullException("message");
        }

        /// <summary>
        /// This request owns the message, so disposing the request also disposes the TxMessage it
        /// was given.
        /// </summary>
        private void FinalizeUnmanagedThings()
        {
            TxMessage message = this.m_message;
            // Clearing the field after disposal makes repeated Dispose calls a no-op and makes
            // Message return null afterwards.
            if (message != null)
            {
                // Release gracefully
                message.Dispose();
                this.m_message = null;
            }
        }

        /// <summary>
        /// The channel type to transmit the message on
        /// </summary>
        public ChannelType Channel
        {
            get { return this.m_channel; }
        }

        /// <summary>
        /// The monitoring message that have been sent with this message request.
        /// </summary>
        public TxMessage Message
        {
            get { return this.m_message; }
        }

        /// <summary>
        /// Timeout is the time in microseconds between the network receiving the request and the application observing 
        /// the transmit complete result. The range is 1 to 65535 µs. If the value is 0, or if it is not set, 
        /// then no transmit status messages will be generated.
        /// </summary>
        public UInt16 Timeout
        {
            get { return this.m_timeoutUS; }
        }

        /// <summary>
        /// Formats values of this MonitoringTxMessageRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this MonitoringTxMessageRequest.</returns>
        public override string ToString()
        {
            String delimL = "[", delimR = "]";
            StringBuilder debugStringBuilder = new StringBuilder();
            // The message is appended through its own ToString; after Dispose it is null, so it
            // prints as empty.
            debugStringBuilder.Append(base.ToString()).Append(delimL)
                .Append(this.m_channel).Append(delimR)
                .Append(delimL).Append("txmsg: ").Append(this.m_message)
                .Append(delimR);
            return debugStringBuilder.ToString();
        }

        /// <summary>
        /// Releases the unmanaged resources used by this MonitoringTxMessageRequest object
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="releasingDelayedMarshalling">
        /// Whether we are releasing deterministically.
        /// Specify \c false to release only unmanaged resources and be called from a finalizer,</param>
        protected virtual void Dispose(bool releasingDelayedMarshalling)
        {
            // No static references, if there were, this method could be static!
            // Hence, delayed marshalling is not required.
            if (releasingDelayedMarshalling)
            {
                // Only deterministic disposal releases the message; during finalization the
                // message may already have been collected.
                FinalizeUnmanagedThings();
            }
            else
            {
                // Finalized by CLR garbage-collection.
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by this MonitoringTxMessageRequest object and
        /// releases its managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization can be suppressed because the owned message has already been released.
            GC.SuppressFinalize(this);
        }
    }
}
