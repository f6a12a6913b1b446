/*
 * Thrown by request work when its message should become the request's StatusString; Execute
 * catches it separately from all other exceptions.
 */
using System;

namespace PRIRORA.ProjectLib
{
    [Serializable]
    public class WorkRequestErrorException : Exception
    {
        public WorkRequestErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public WorkRequestErrorException(string message)
            : base(message)
        {
        }
    }
}
