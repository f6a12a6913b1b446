using System;

namespace PRIRORA.TalbeVik.RobustFile
{
    /// <summary>
    /// Thrown by a robust file's read function when the data read is corrupt; the robust file
    /// then moves that copy aside and tries the next older one.
    /// </summary>
    public class FileCorruptException : Exception
    {
        public FileCorruptException()
            : base("File is corrupt.")
        {
        }

        public FileCorruptException(string message)
            : base(message)
        {
        }
    }
}
