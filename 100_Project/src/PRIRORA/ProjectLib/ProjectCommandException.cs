using System;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// The exception that is thrown when a problem executing a project command is encountered.
    /// A developer-friendly error message is provided.
    /// </summary>
    [Serializable]
    public class ProjectCommandException : Exception
    {
        /// <summary>
        /// Keeps the underlying cause as InnerException.
        /// </summary>
        public ProjectCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ProjectCommandException(string message)
            : base(message)
        {
        }
    }
}
