using System;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// This class wraps the Status2 byte in all data messages and allows you to retrieve the sub parts
    /// </summary>
    public class Status2Bits
    {
        #region Construction, Destruction & Initialisation
        /// <summary>
        /// The top five bits are independent flags. Bits 0x08 to 0x80 must stay clear of the low
        /// three bits, which hold a separate code.
        /// </summary>
        [Flags]
        public enum Status2BitsTopBits : byte
        {
            FullEeEnabled = 0x08,
            RehearseActive = 0x10,
            InsertRecordActive = 0x20,
            Fast = 0x40,
            Slow = 0x80
        }
        /// <summary>
        /// The low three bits hold a single code from 0 to 7, not flags.
        /// </summary>
        public enum Staut2BitsBottomBits : byte
        {
            Normal = 0x00,
            Eot = 0x01,
            Sot = 0x02,
            UnusedA = 0x03,
            Local = 0x04,
            NoTape = 0x05,
            UnusedB = 0x06,
            NoComms = 0x07,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="statusBits">Base status bits</param>
        public Status2Bits(byte statusBits)
        {
            m_status2Bits = statusBits;
        }
        #endregion

        #region Public methods

        //Returns a C# typesafe enum from the top 5 bits on the byte.
        public Status2BitsTopBits TopBits
        {
            get
            {
                return (Status2BitsTopBits)
                       (m_status2Bits & 0xF8);
            }
        }

        /// <summary>
        /// Returns a c# typesafe enum from the bottom three bits
        /// </summary>
        public Staut2BitsBottomBits BottomBits
        {
            get
            {
                return (Staut2BitsBottomBits)
                       (m_status2Bits & 0x07);
            }
        }

        /// <summary>
        ///     Returns the bottom and top Status2 bits as a string.
        /// </summary>
        public override string ToString()
        {
            return BottomBits.ToString() + " [" + TopBits.ToString() + "]";
        }
        #endregion
        #region Published properties

        #endregion

        #region Private data

        // Holds the local status 2 byte, passed in at construction
        private readonly byte m_status2Bits;

        #endregion
    }
}
