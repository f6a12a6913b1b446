using System;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// This exception is thrown if the type of a file does not match the type expected by
    /// an operation (like 'run.exe' is not an installation file)
    /// </summary>
    internal class AssemblyType : FileOpException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyType"/> class.
        /// </summary>
        public AssemblyType()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyType"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public AssemblyType(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyType"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AssemblyType(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
