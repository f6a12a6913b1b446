/*
 * Holds a received message as a parsed head and body. The native constructor wraps the head first
 * and then sizes the body from the head's reported body size, while the public constructor takes
 * both parts as given. ToString prints the head and then the body, each on its own line.
 */
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Rx Message
    /// </summary>
    public class RxMessage
    {
        private MessageHead m_head;
        private RxMessageBody m_body;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="head">Rx message head</param>
        /// <param name="body">Rx message body</param>
        public RxMessage(MessageHead head, RxMessageBody body)
        {
            this.m_head = head;
            this.m_body = body;
        }

        internal unsafe RxMessage(conmon_message_head* headHandle,
            conmon_message_body_t* body)
        {
            this.m_head = new MessageHead(headHandle);
            // The head must be built first, because its BodySize sets how many bytes the payload
            // spans; a null body pointer makes RxMessageBody throw.
            this.m_body = new RxMessageBody(body, m_head.BodySize);
        }

        /// <summary>
        /// Rx Message head
        /// </summary>
        public MessageHead Head
        {
            get { return this.m_head; }
        }

        /// <summary>
        /// Rx Message body
        /// </summary>
        public RxMessageBody Body
        {
            get { return this.m_body; }
        }

        /// <summary>
        /// Expects both parts to be non-null, since each one's ToString is called.
        /// </summary>
        public override string ToString()
        {
            StringBuilder debugStringBuilder = new StringBuilder();
            MessageHead head = this.m_head;
            debugStringBuilder.AppendLine(head.ToString());
            RxMessageBody body = m_body;
            debugStringBuilder.AppendLine(body.ToString());
            return debugStringBuilder.ToString();
        }
    }
}
