using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Simple String EventArgs class
    /// </summary>
    public class ThreadTestEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor, so a handler cannot change the message seen by other
        /// handlers.
        /// </summary>
        private readonly string message;

        /// <summary>
        /// Create a ThreadTestEventArgs object and initialise it with the supplied message.
        /// </summary>
        /// <param name="message">The message for this event.</param>
        public ThreadTestEventArgs(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Get - the message for this event.
        /// </summary>
        public string Message => message;
    }
}
