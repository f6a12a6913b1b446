using System.Linq;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// One line of info on MIDI controller code information for a DAW message
    /// </summary>
    public class DawMessageCodeInfo
    {
        /// <summary>
        /// Holds either a plain controller number or a zone and port packed into one int as
        /// zone*256+port.
        /// </summary>
        private readonly int code;
        /// <summary>
        /// Null means the table makes no promise either way about a tally, which is also the
        /// default when the constructor is given no flag.
        /// </summary>
        private readonly bool? tallyExpected;

        /// <summary>
        /// Constructor taking int controller code and whether confirmation of the message's effect is expected
        /// </summary>
        /// <param name="messageCode"></param>
        /// <param name="tallyExpected"></param>
        public DawMessageCodeInfo(int messageCode, bool? tallyExpected = null)
        {
            code = messageCode;
            this.tallyExpected = tallyExpected;
        }

        /// <summary>
        /// Controller code for the message from HUI MIDI protocol specification
        /// </summary>
        public int MessageCode
        {
            get { return code; }
        }

        /// <summary>
        /// Whether HUI expects a tally to confirm reception of the command
        /// </summary>
        public bool? TallyExpected
        {
            get { return tallyExpected; }
        }
    }
}
