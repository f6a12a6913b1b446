/*
 * Pairs a command with a one-byte destination, both fixed at construction, and a payload array
 * that can be replaced at any time through Data; the setter stores the caller's array reference as
 * is, so the caller and this object share it.
 */
namespace PRIRORA.SyncCard
{
    public class GenericCmdObj
    {
        #region Public properties

        public byte Destination { get { return m_destination; } }
        public GenericCommands Command { get { return m_command; } }
        public byte[] Data 
        { 
            get 
            { 
                return m_data; 
            } 
            set 
            { 
                m_data = value;
            } 
        }

        #endregion

        #region Construction, Destruction & Initialisation

        public GenericCmdObj(GenericCommands command, byte destination)
        {
            m_destination = destination;
            m_command = command;
            // Data starts null, so anything reading it before a payload is set gets null.
            Data = null;
        }

        #endregion

        #region Published methods

        #endregion

        #region Published data
        private readonly byte m_destination;
        private readonly GenericCommands m_command;
        private byte[] m_data;
        #endregion

        #region Private methods

        #endregion

        #region Private Data

        #endregion
    }
}
