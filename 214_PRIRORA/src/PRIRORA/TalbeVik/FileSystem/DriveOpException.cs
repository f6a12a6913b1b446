/*
 * Declares an internal exception derived from FileOpException whose constructors pass any message
 * and inner exception to the base.
 */
using System;


namespace PRIRORA.TalbeVik.FileSystem {
    internal class DriveOpException : FileOpException {
        public DriveOpException() { }
        public DriveOpException(string message) : base(message) { }
        public DriveOpException(string message, Exception innerException) : base(message, innerException) { }
    }
}
