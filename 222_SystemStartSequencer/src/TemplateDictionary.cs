/*
 * Value type holding two long timestamps that any code can read but only this assembly can set.
 */
namespace SystemStartSequencer
{
    public struct TemplateDictionary
    {
        /// <summary>
        /// Both fields default to 0 in a default-constructed struct.
        /// </summary>
        private long m_Timestamp;
        private long m_TimestampGui;


        public long Timestamp
        {
            get
            {
                return this.m_Timestamp;
            }
            internal set
            {
                this.m_Timestamp = value;
            }
        }


        public long TimestampGui
        {
            get
            {
                return this.m_TimestampGui;
            }
            internal set
            {
                this.m_TimestampGui = value;
            }
        }
    }
}
