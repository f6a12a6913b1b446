/*
 * Abstract base for a byte-stream device link. Subclasses supply the identity, the open state and
 * every transfer or configuration call, and this class adds byte-count properties, identity-based
 * equality and a console dump. Port settings are passed to SetDataCharacteristics and
 * SetFlowControl as small immutable objects. Equality and hashing use only Identifier, so separate
 * instances with the same identifier are equal and hash alike.
 */
using System;
using System.Threading;

namespace PRIRORA.ValdaRio
{
    /// <summary>
    /// This is an interface class used to connect and communicate with a connected SpecWare hardware device.
    /// </summary>
    public abstract class PriroraDeviceCommunication : IEquatable<PriroraDeviceCommunication>
    {
        public enum StopBits
        {
            One,
            OneHalf,
            Two
        }

        public enum Parity
        {
            None,
            Odd,
            Even,
            Mark,
            Space
        }

        public enum WordLength
        {
            Five,
            Six,
            Seven,
            Eight
        }

        public enum FlowControlType
        {
            None,
            RtsCts,
            DtrDsr,
            XonXoff
        }

        /// <summary>
        /// Immutable bundle of serial line settings, fixed at construction and handed whole to
        /// SetDataCharacteristics.
        /// </summary>
        public class LineControl
        {
            public LineControl(StopBits stopBits, Parity parity, WordLength wordLength)
            {
                StopBits           = stopBits;
                Parity             = parity;
                WordLength         = wordLength;
            }

            public StopBits StopBits { get; }
            public Parity Parity { get; }
            public WordLength WordLength { get; }

            public override string ToString()
            {
                return $"Line Control: StopBits:{StopBits} Parity:{Parity} WordLength:{WordLength}";
            }

        }

        /// <summary>
        /// XOn and XOff are stored whatever FlowControlType is; nothing here checks them against
        /// the chosen type.
        /// </summary>
        public class FlowControl
        {
            public FlowControl(FlowControlType flowControlType, byte xOn, byte xOff)
            {
                FlowControlType = flowControlType;
                XOn             = xOn;
                XOff            = xOff;
            }

            public FlowControlType FlowControlType { get;  }

            public byte XOn { get; }
            public byte XOff { get; }

            public override string ToString() => $"Type : {FlowControlType}, xOn = {XOn}, xOff = {XOff}";
            
        }

        /// <summary>
        /// The default of a nullable uint is null, so this reports no value unless a subclass
        /// overrides it.
        /// </summary>
        public virtual uint? MaxRxBytesBufferSize => default;

        public uint NumRxBytes
        {
            get
            {
                // Only the out value is returned and the bool result is dropped, so callers that
                // must detect failure should call GetNumRxBytes directly.
                GetNumRxBytes(out var n);
                return n;
            }
        }
        public uint NumTxBytes
        {
            get
            {
                GetNumTxBytes(out var n);
                return n;
            }
        }

        /// <summary>
        /// Unlike Equals(object), this overload does not compare runtime types, so two different
        /// subclasses with the same Identifier are equal through this path.
        /// </summary>
        public bool Equals(PriroraDeviceCommunication other)
        {
            //just check the identifier,  (Description can change)
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so a subclass instance never equals a base or
            // sibling instance through this overload, even with the same Identifier.
            if (obj.GetType() != GetType()) return false;
            return Equals((PriroraDeviceCommunication) obj);
        }

        /// <summary>
        /// Keeps hashing consistent with Equals: both depend only on Identifier, so instances can
        /// serve as dictionary keys across re-creation.
        /// </summary>
        public override int GetHashCode()
        {
            //If the identifier does not change, then the same hash code will be returned.  This is
            //want we want since diff re-instantiation referencing the same identifier should be equal
            return Identifier.GetHashCode();
        }

        /// <summary>
        /// Each output line starts with preamble, and detail lines add two spaces of indent. The
        /// subclass debug string is built with an empty preamble so the prefix is not applied
        /// twice.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine(preamble+GetDebugString(""));
            Console.WriteLine(preamble+"  Identifier "  +  Identifier);
            Console.WriteLine(preamble+"  Description "+  Description);
            Console.WriteLine($"{preamble}  IsOpen {IsOpen}");
            // The counts are queried only while the device reports itself open, so a closed link
            // never triggers the Rx/Tx calls.
            if (IsOpen)
            {
                Console.WriteLine($"{preamble}  NumRxBytes {NumRxBytes}");
                Console.WriteLine($"{preamble}  NumTxBytes {NumTxBytes}");
            }
        }

        public override string ToString() => "Identifier " + Identifier + ", Desc " + Description;

        public abstract string Identifier { get; }
        public abstract string Description { get; }
        public abstract bool IsOpen { get; }

        public abstract bool OpenDevice();
        public abstract bool CloseDevice();

        public abstract bool SetBaudRate(uint baudRate);
        public abstract bool GetNumRxBytes(out uint numRxBytes);
        public abstract bool GetNumTxBytes(out uint numTxBytes);
        public abstract bool SendBuffer(byte[] buffer, uint numBytes, out uint numBytesSent);
        public abstract bool ReadByteArray(out byte[] readBuffer, uint numBytesToRead, out uint numBytesRead);
        public abstract string GetDebugString(string preamble);
        public abstract void ClearIOQueue();
        public abstract bool SetDataCharacteristics(LineControl defaultDeviceDataCharacteristics);
        public abstract bool SetFlowControl(FlowControl defaultDeviceFlowControl);
        public abstract bool SetTimeouts(uint defaultReadTimeoutMs, uint defaultWriteTimeoutMs);
        public abstract bool SetLatencyTimer(byte defaultLatencyMs);
        public abstract bool RegisterReceivedEvent(AutoResetEvent receivedDataEvent);
        public abstract bool Purge();

        protected int m_defaultBaudRate;
    
    }
}
