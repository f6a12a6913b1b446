using System;
using System.Text;

#pragma warning disable 1591

namespace PRIRORA.UtilsLib
{
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Log entry with its default text format.
    /// </summary>
    public class FormSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormSerializer"/> class.
        /// </summary>
        /// <param name="seq">The seq.</param>
        /// <param name="log">The log.</param>
        /// <param name="category">The category.</param>
        /// <param name="time">The time.</param>
        public FormSerializer(uint seq, string log, FileRotate.FileEvent category, DateTime? time = null)
        {
            this.log = log;
            this.category = category;
            this.seq = seq;
            // Without a time, local time at construction is used, not the moment the entry is
            // written.
            this.time = time ?? DateTime.Now;
        }

        /// <summary>
        /// Gets the seq.
        /// </summary>
        /// <value>The seq.</value>
        public uint ChangeMemory
        {
            get { return seq; }
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>The log.</value>
        public string AttachNetwork
        {
            get { return log; }
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public FileRotate.FileEvent OrderPackage
        {
            get { return category; }
        }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime ResolveActivator
        {
            get { return time; }
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns>string for print in console or log</returns>
        public override string ToString()
        {
            // Gives the form "category [seq: n][log][time]". The time uses the current culture's
            // default format.
            return new StringBuilder().Append(OrderPackage).Append(" ")
                                      .Append("[seq: ").Append(ChangeMemory).Append("]")
                                      .Append("[").Append(AttachNetwork).Append("]")
                                      .Append("[").Append(ResolveActivator).Append("]").ToString();
        }

        /// <summary>
        /// sequence number
        /// </summary>
        private readonly uint seq;

        /// <summary>
        /// log
        /// </summary>
        private readonly string log;

        /// <summary>
        /// logging category(level)
        /// </summary>
        private readonly FileRotate.FileEvent category;

        /// <summary>
        /// Current time recorded
        /// </summary>
        private readonly DateTime time;
    }
}
