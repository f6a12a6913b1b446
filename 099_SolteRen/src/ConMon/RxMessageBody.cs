using System;
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Event that has a COMMON Rx Message Body
    /// </summary>
    public class RxMessageBody
    {
        private MessagePayload m_payload;

        internal unsafe RxMessageBody(conmon_message_body_t* body, UInt16 length)
        {
            // The exception names bodyData, not body, so callers catching on ParamName must use
            // that value.
            if (body == null)
                throw new System.ArgumentNullException("bodyData");

            // The byte count comes from the message head, so the head must be parsed before the
            // body can be built.
            this.m_payload = new MessagePayload((byte*) body, length);
        }

        /// <summary>
        /// Message body payload
        /// </summary>
        /// <remarks>
        /// N.B. The payload returned is a managed representation of the actual native memory sent by the Dante
        /// API.  It is valid up to the point that the Dante API provides a new copy of the data. While the
        /// managed data maybe retained by the user, the managed data is read-only, as changes to it will not
        /// be reported to the underlying Dante API.  Changed may only be made by making a Tx request to the
        /// API.
        /// </remarks>
        public MessagePayload Payload
        {
            get { return this.m_payload; }
        }


        /// <summary>
        /// A string representation of the values of this RxMessageBody.
        /// </summary>
        /// <returns>A string representation of this RxMessageBody.</returns>
        public override string ToString()
        {
            StringBuilder debugStringBuilder = new StringBuilder();
            MessagePayload payload = this.m_payload;
            debugStringBuilder.AppendLine("Rx MSG body:")
                .Append(payload.GetDataAsString());
            return debugStringBuilder.ToString();
        }
    }
}
