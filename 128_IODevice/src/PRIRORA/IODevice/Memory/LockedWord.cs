using System;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A word in the device’s memory map which is locked to a specific value, and if it strays from that value
    /// will be written back to the value.  A non-writable parameter is derived from this.
    /// </summary>
    public sealed class LockedWord : WordInMemory
    {
        /// <summary>
        /// The value of this locked word.
        /// </summary>
        private readonly UInt16 _value;

        /// <summary>
        /// Instantiates a new instance of <see cref="LockedWord"/>.
        /// </summary>
        /// <param name="context">The memory context of this word.</param>
        /// <param name="localAddress">The local address of this word.</param>
        /// <param name="value">The fixed value of this word.</param>
        public LockedWord(BlockOfMemory.IContext context, uint localAddress, ushort value)
            : base(context, localAddress)
        {
            // Fixed for the word's lifetime; Value always returns it.
            _value = value;
        }

        /// <summary>
        /// Gets the value of this word
        /// </summary>
        /// <value>
        /// The value of the word.
        /// </value>
        public override UInt16 Value => _value;

        /// <summary>
        /// Processes a new value from the memory.
        /// </summary>
        /// <param name="newWord">The new word, read from memory</param>
        protected override void ProcessNewWordFromMemory(UInt16 newWord)
        {
            // A matching word needs no action, which avoids a write on every refresh.
            if (newWord == _value)
            {
                return;
            }
            // Writes the locked value back. Whether or not it succeeds, the event is traced as a
            // warning, so repeated drift shows up in the trace.
            if (!WriteCurrentValueToMemory())
            {
                Context.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unable to correct word at locked address {0}", LocalAddress);
                return;
            }
            Context.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Corrected word at locked address {0}", LocalAddress);
        }
    }
}
