using System;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Thrown when a command's arguments are missing or cannot be read as the type asked for.
    /// The interpreter catches it and prints its message in place of the command's output.
    /// </summary>
    public class InterpArgumentException : ApplicationException
    {
        public InterpArgumentException(string message)
            : base(message)
        {
        }

        public InterpArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
