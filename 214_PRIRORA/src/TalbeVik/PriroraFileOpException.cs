/*
 * Declares an exception type derived from FileSystem.FileOpException that adds only constructors.
 */
using System;

namespace PRIRORA.TalbeVik
{
    class PriroraFileOpException : PRIRORA.TalbeVik.FileSystem.FileOpException
    {
        public PriroraFileOpException() {}
        public PriroraFileOpException(string message) : base (message) { }

        /// <summary>
        /// Keeps the underlying cause by passing innerException on to the base.
        /// </summary>
        public PriroraFileOpException(string message, Exception innerException)
            : base (message, innerException) { }
    }
}
