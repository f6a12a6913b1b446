/*
 * Turns the byte payloads of received sync card messages into event-argument objects, one class
 * per message kind, exposed through read-only properties. Most constructors read fixed offsets
 * from the array they are given and build status wrappers, timecodes or new arrays from them.
 * Two-byte numbers are read low byte first. None of the constructors checks the array length, so a
 * payload that is too short ends in an exception.
 */
using System;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Built from a once-per-frame message: byte 4 is the master tally, bytes 5 to 7 are the three
    /// status bytes, and the timecode is decoded from the same array.
    /// </summary>
    public class OncePerFrameDataEventArgs : EventArgs
    {
        public OncePerFrameDataEventArgs(byte[] data)
        {
            // Status3 has to be read first: the frame rate is derived from it, and the timecode
            // conversion needs the frame rate, so reordering these three lines would hand the
            // later calls an unset value.
            m_status3 = new Status3Bits(data[7]);
            m_frameRate = FrameRateConvert.FrameRateFromStatusBits(Status3);
            m_lastTimecode = TimecodeConvert.SyncCardDataToTimecode(FrameRate, data);
            m_tally = data[4];
            m_status1 = new Status1Bits(data[5]);
            m_status2 = new Status2Bits(data[6]);
        }

        public Timecode Timecode { get { return m_lastTimecode; } }
        public CFrameRate FrameRate { get { return m_frameRate; } }
        public byte Tally { get { return m_tally; } }

        /// <summary>
        /// Names the tally by matching its byte against GenericCommands; a byte with no matching
        /// member, for example 0xFF, gives "Invalid tally (0xFF)".
        /// </summary>
        public string TallyName
        {
            get
            {
                var retVal = string.Format("Invalid tally (0x{0:X2})", Tally);

                if (Enum.IsDefined(typeof(GenericCommands), Tally))
                {
                    retVal = ((GenericCommands)Tally).ToString();
                }

                return retVal;
            }
        }
        public Status1Bits Status1 { get { return m_status1; } }
        public Status2Bits Status2 { get { return m_status2; } }
        public Status3Bits Status3 { get { return m_status3; } }

        /// <summary>
        /// Writes each decoded field to the console on its own line, each line prefixed with
        /// preamble; the timecode is formatted with this message's own frame rate.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine(preamble + "Selected master position: " + Timecode.ToString(FrameRate.ToEnum()));
            Console.WriteLine(string.Format("{0}Frame rate: {1}", preamble, FrameRate.ToEnum()));
            Console.WriteLine(preamble + "Current master tally: " + TallyName);
            Console.WriteLine(string.Format("{0}Status-1: {1}", preamble, Status1));
            Console.WriteLine(string.Format("{0}Status-2: {1}", preamble, Status2));
            Console.WriteLine(string.Format("{0}Status-3: {1}", preamble, Status3));
        }

        private readonly Timecode m_lastTimecode;
        private readonly CFrameRate m_frameRate;
        private readonly byte m_tally;
        private readonly Status1Bits m_status1;
        private readonly Status2Bits m_status2;
        private readonly Status3Bits m_status3;
    }

    public class QuarterFrameTimingEventArgs : EventArgs
    {
        public QuarterFrameTimingEventArgs(byte[] data)
        {
            // Only the first byte is kept; it is widened to int without any range check.
            m_frameQuadrant = data[0];
        }

        public int FrameQuadrant { get { return m_frameQuadrant; } }

        private readonly int m_frameQuadrant;
    }

    public class TimecodePositionEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the once-per-frame message, no frame rate is read from the payload; the caller
        /// must supply the rate the timecode bytes are decoded with.
        /// </summary>
        public TimecodePositionEventArgs(byte[] data, CFrameRate frameRate)
        {
            m_timecode = TimecodeConvert.SyncCardDataToTimecode(frameRate, data);
        }

        public Timecode Timecode { get { return m_timecode; } }

        private readonly Timecode m_timecode;
    }

    public class ConfigDataEventArgs : EventArgs
    {
        public ConfigDataEventArgs(byte[] data)
        {
            // Byte 0 is the offset and bytes 1 to 8 are copied into a new eight-byte array, so
            // data needs at least nine bytes and later changes to data do not reach Data.
            m_offset = data[0];
            m_data = new byte[8];
            for (var i = 0; i < 8; i++)
            {
                Data[i] = data[i + 1];
            }
        }

        public byte Offset { get { return m_offset; } }
        public byte[] Data { get { return m_data; } }

        private readonly byte m_offset;
        private readonly byte[] m_data;
    }

    public class Rs422MachineIdNameEventArgs : EventArgs
    {
        public Rs422MachineIdNameEventArgs(byte[] data)
        {
            // Low byte first, because << binds tighter than |: data[0] = 0x34 and data[1] = 0x12
            // give Id 0x1234 (4660). The name is the next six bytes taken as ASCII, untrimmed.
            m_id = data[0] | data[1] << 8;
            m_name = Encoding.ASCII.GetString(data, 2, 6);
        }

        public int Id { get { return m_id; } }
        public string Name { get { return m_name; } }

        private readonly int m_id;
        private readonly string m_name;
    }

    public class CurrentMainStatusEventArgs : EventArgs
    {
        public CurrentMainStatusEventArgs(byte[] data)
        {
            // Revision and build are little-endian 16-bit values read the same way as the machine
            // ID; byte 4 is the status-M byte.
            m_revision = data[0] | data[1] << 8;
            m_build = data[2] | data[3] << 8;
            m_statusM = new StatusMBits(data[4]);
        }

        public int Revision { get { return m_revision; } }
        public int Build { get { return m_build; } }
        public StatusMBits StatusM { get { return m_statusM; } }

        private readonly int m_revision;
        private readonly int m_build;
        private readonly StatusMBits m_statusM;
    }

    public class CurrentCoreStatusEventArgs : EventArgs
    {
        public CurrentCoreStatusEventArgs(byte[] data)
        {
            m_revision = data[0] | data[1] << 8;
            // Same layout as the main status message, except that byte 4 is wrapped as a
            // Status1Bits.
            m_buildDate = data[2] | data[3] << 8;
            m_status1 = new Status1Bits(data[4]);
        }

        public int Revision { get { return m_revision; } }
        public int BuildDate { get { return m_buildDate; } }
        public Status1Bits Status1 { get { return m_status1; } }

        private readonly int m_revision;
        private readonly int m_buildDate;
        private readonly Status1Bits m_status1;
    }

    public class LastErrorMessageEventArgs : EventArgs
    {
        public LastErrorMessageEventArgs(byte[] data)
        {
            m_errorNumber = data[0];
            // Everything after the error number is read as ASCII, so a one-byte payload gives an
            // empty ErrorName and an empty array throws on data[0].
            m_errorName = Encoding.ASCII.GetString(data, 1, data.Length - 1);
        }

        public int ErrorNumber { get { return m_errorNumber; } }
        public string ErrorName { get { return m_errorName; } }

        public override string ToString()
        {
            return string.Format(@"Error #{0} ""{1}""", ErrorNumber, ErrorName);
        }

        private readonly int m_errorNumber;
        private readonly string m_errorName;
    }

    public class SystemCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Values that SysCommand can be compared against; the constructor stores byte 0 without
        /// checking that it is one of them.
        /// </summary>
        public static class SystemCommands
        {
            public const byte Ack = 0x00;
            public const byte SendNextData = 0x01;
            public const byte NakCore = 0x02;
            public const byte NakDownload = 0x03;
            public const byte NakMain = 0x04;
        }

        public SystemCommandEventArgs(byte[] data)
        {
            m_command = data[0];
        }

        public byte SysCommand { get { return m_command; } }

        private readonly byte m_command;
    }

    public class RawDataEventArgs : EventArgs
    {
        /// <summary>
        /// Copies the first lenght bytes into a new array, so Data is independent of the source
        /// buffer; a lenght larger than data makes Array.Copy throw.
        /// </summary>
        public RawDataEventArgs(byte[] data, int lenght)
        {
            m_rawData = new byte[lenght];
            Array.Copy(data, Data, lenght);
        }

        public byte[] Data { get { return m_rawData; } }

        public override string ToString()
        {
            // Trailing newline characters from the dump are trimmed, so the text ends on the last
            // dump line.
            return HexDump.Dump(Data).TrimEnd(Environment.NewLine.ToCharArray());
        }

        private readonly byte[] m_rawData;
    }

    public class GeneralStatusDataEventArgs : EventArgs
    {
        public GeneralStatusDataEventArgs(byte[] data)
        {
            m_statusG = new StatusGBits(data[0]);
        }

        public StatusGBits StatusG{get{return m_statusG;}}

        private readonly StatusGBits m_statusG;
    }

    public class TrackArmDataEventArgs : EventArgs
    {
        public TrackArmDataEventArgs(byte[] data)
        {
            // The number of track bytes is data[0] minus one: data[0] = 9 gives eight track bytes
            // read from index 2, enough for 64 tracks. data[0] = 0 gives -1, and the array
            // allocation throws.
            var tracks = data[0] - 1;

            m_status = new TrackArmStatusBits(data[1]);

            m_tracks = new byte[tracks];
            for (var i = 0; i < tracks; i++)
            {
                // The track bytes start at index 2, just after the arm status byte.
                Tracks[i] = data[i + 2];
            }
        }

        public TrackArmStatusBits Status { get { return m_status; } }
        public byte[] Tracks { get { return m_tracks; } }
        /// <summary>
        /// Tracks are numbered 1 to 64, one bit each, lowest bit first. Track 10 becomes index 9,
        /// so byte 9 / 8 = 1 is tested at bit 9 % 8 = 1 (% binds tighter than &gt;&gt;, and &amp;
        /// binds loosest). Numbers outside 1 to 64 give Unknown, and a track whose byte lies beyond
        /// Tracks throws.
        /// </summary>
        public ArmedStatus IsTrackArmed(int trackNumber)
        {
            if (trackNumber < 1 || trackNumber > 64)
            {
                return ArmedStatus.Unknown;
            }
            trackNumber--;

            return (Tracks[trackNumber / 8] >> trackNumber % 8 & 1) == 0 ?
                ArmedStatus.NotArmed : ArmedStatus.Armed;
        }

        /// <summary>
        /// Unknown is returned only for track numbers outside 1 to 64.
        /// </summary>
        public enum ArmedStatus
        {
            NotArmed = 0,
            Armed,
            Unknown
        }

        private readonly TrackArmStatusBits m_status;
        private readonly byte[] m_tracks;
    }
}
