using System;
using System.Text;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Describes an action taken by the sequenced file rotator.
    /// 
    /// Includes the sequence number assigned to this file event.
    /// </summary>
    public class DeviceStream
    {
        private readonly uint _sequence;
        private readonly string _path;
        private readonly FileEvent _action;
        private readonly DateTime _time;

        public DeviceStream(uint sequence, String path, FileEvent action, DateTime? time = null)
        {
            _path = path;
            _action = action;
            _sequence = sequence;
            // A null time stamps the event with the current local time at construction.
            _time = time ?? DateTime.Now;
        }

        /// <summary>
        /// The sequence number associated with this logging event.
        /// </summary>
        public uint Sequence { get { return _sequence; } }

        /// <summary>
        /// The absolute file system path of the file involved.
        /// </summary>
        public String Path { get { return _path; } }

        /// <summary>
        /// The action taken by the logger.
        /// </summary>
        public FileEvent Action { get { return _action; } }

        /// <summary>
        /// The local time at which the logger took the action.
        /// </summary>
        public DateTime Time { get { return _time; } }

        public override string ToString()
        {
            // Produces for example "SuccessfulWrite [seq: 7][path][time]", with Time in the
            // current culture's default format.
            return new StringBuilder()
                .Append(Action)
                .Append(" ")
                .Append("[seq: ")
                .Append(Sequence)
                .Append("]")
                .Append("[")
                .Append(Path)
                .Append("]")
                .Append("[")
                .Append(Time)
                .Append("]")
                .ToString();
        }
    }
}
