using System;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Meant to be an exception that is visible to the user.
    /// </summary>
    [Serializable]
    public class FileOpException : Exception
    {
        public FileOpException() { }
        public FileOpException(string message) : base(message) { }
        public FileOpException(string message, Exception inner) : base(message, inner) { }
    }
}
