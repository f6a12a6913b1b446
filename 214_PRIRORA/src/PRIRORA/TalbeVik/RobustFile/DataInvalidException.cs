using System;

namespace PRIRORA.TalbeVik.RobustFile
{
    /// <summary>
    /// Thrown when the data read from a robust file is missing or invalid; counted as corruption
    /// like FileCorruptException.
    /// </summary>
    public class DataInvalidException : Exception
    {
        public DataInvalidException(string message)
            : base(message)
        {
        }
    }
}
