/*
 * Packs a surface identifier into two bytes and converts it to and from a short: the connectivity
 * mode goes in the high byte and the connection index in the low byte. Building from a short
 * throws when the mode is undefined, while TryParse tests the same condition and returns false
 * instead.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Struct to represent a surface identifier.
    /// </summary>
    public struct SurfaceId
    {
        /// <summary>
        /// The default value has to be valid, and is the same as default value of the console in
        /// "Switches & Talkback -> Console Options -> Network".
        /// </summary>
        public static readonly SurfaceId DefaultInternalId = new SurfaceId(ConnectivityMode.Internal, 1);
        /// <summary>
        /// Relies on DefaultInternalId being declared above it, since static fields initialize in
        /// textual order; moving this line earlier would convert a zeroed SurfaceId.
        /// </summary>
        public static readonly short DefaultInternalIntId = (short) DefaultInternalId;

        private readonly byte m_connectivityMode;
        private readonly byte m_connectionIndex;

        public SurfaceId(ConnectivityMode connectivityMode, int connectionIndex)
        {
            m_connectivityMode = (byte)connectivityMode;
            // The byte cast keeps only the low 8 bits, so index 300 is stored as 44.
            m_connectionIndex = (byte)connectionIndex;
        }

        public SurfaceId(string connectivityModeString, int connectionIndex)
        {
            ConnectivityMode mode;
            if (Enum.TryParse(connectivityModeString, out mode))
            {
                m_connectivityMode = (byte)mode;
                m_connectionIndex = (byte)connectionIndex;
            }
            else
            {
                // An unrecognized mode name falls back to the default internal id, discarding
                // connectionIndex as well.
                this.m_connectivityMode = (byte)DefaultInternalId.ConnectivityMode;
                this.m_connectionIndex = (byte)DefaultInternalId.ConnectionIndex;
            }
        }

        public SurfaceId(short idAsInt)
        {
            // The shift and mask take the high byte even for negative shorts; for 0x0102 the mode
            // is 1 and the index is 2.
            if (!Enum.IsDefined(typeof(ConnectivityMode), idAsInt >> 8 & 0xFF))
            {
                throw new ArgumentException("Not a valid ID; mode is out-of range.", "idAsInt");
            }
            m_connectivityMode = (byte) ((idAsInt >> 8) & 0xFF);
            m_connectionIndex = (byte) (idAsInt & 0xFF);
        }

        public ConnectivityMode ConnectivityMode { get { return (ConnectivityMode)m_connectivityMode; } }
        public short ConnectionIndex { get { return m_connectionIndex; } }

        public static explicit operator SurfaceId(short idAsInt)
        {
            return new SurfaceId(idAsInt);
        }

        public static implicit operator short(SurfaceId surfaceId)
        {
            var connectivityMode = surfaceId.m_connectivityMode << 8;
            var connectionIndex = surfaceId.m_connectionIndex;
            // Rebuilds that layout, so mode 1 and index 2 give 0x0102 = 258; a mode byte of 0x80
            // or more yields a negative short.
            return (short) ((connectivityMode | connectionIndex) & 0xFFFF);
        }

        public static bool TryParse(short idAsInt, out SurfaceId surfaceId)
        {
            if (Enum.IsDefined(typeof(ConnectivityMode), (idAsInt >> 8) & 0xFF))
            {
                surfaceId = new SurfaceId(idAsInt);
                return true;
            }
            else
            {
                // Falls back to a default struct with zero mode and zero index.
                surfaceId = new SurfaceId();
                return false;
            }
        }

        public override string ToString()
        {
            return "<" + ConnectivityMode + " " + ConnectionIndex + ">";
        }
    }
}
