/*
 * Exception for software update failures, marked serializable and offering the three usual
 * Exception constructors.
 */
using System;

namespace PRIRORA.RalneRen.SoftwareUpdate
{
    [Serializable]
    sealed class SoftwareUpdateException : Exception
    {
        public SoftwareUpdateException(String message) : base(message) { }

        public SoftwareUpdateException() { }

        public SoftwareUpdateException(string message, Exception inner) : base(message, inner) { }
    }
}
