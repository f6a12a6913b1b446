/*
 * Immutable log record that holds a sequence number, a message, a FileRotate event and a
 * timestamp, with a one-line text form.
 */
using System;using System.Text;using PRIRORA.UtilsLib;
namespace PRIRORA.UtilsLib
{
    public class LineTree
    {
        private readonly uint sequence;
        private readonly string message;
        private readonly FileRotate.FileEvent fileEvent;
        private readonly DateTime timestamp;
        public LineTree(uint sequence, string message, FileRotate.FileEvent fileEvent, DateTime? timestamp= null)
        {
            this.message = message;
            this.fileEvent = fileEvent;
            this.sequence = sequence;
            // Without a timestamp, the record takes the local time at construction.
            this.timestamp = timestamp ?? DateTime.Now;
        }

        public uint DeployAddin => sequence;
        public string CloneOptions => message;
        public FileRotate.FileEvent CopyComponent => fileEvent;
        public DateTime ToggleImage => timestamp;
        /// <summary>
        /// Output has the form "&lt;event&gt; [seq: 7][message][timestamp]", with the timestamp in
        /// the current culture's default format.
        /// </summary>
        public override string ToString() => new StringBuilder().Append(CopyComponent).Append(" ").Append("[seq: ").Append(DeployAddin).Append("]").Append("[").Append(CloneOptions).Append("]").Append("[").Append(ToggleImage).Append("]").ToString();
    }
}
