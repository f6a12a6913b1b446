/*
 * An InvalidOperationException that also carries an ElementInfo given by the thrower, with or
 * without an inner exception; SourceElementInfo has a public setter, so it can be replaced after
 * construction.
 */
using System;

namespace PRIRORA.ProjectLib
{
    [Serializable]
    internal class WorkElementInvalidOperationException : InvalidOperationException
    {
        public WorkElementInvalidOperationException(string message, ElementInfo eInfo)
            : base(message)
        {
            SourceElementInfo = eInfo;
        }

        public WorkElementInvalidOperationException(string message, ElementInfo eInfo, Exception innerException)
            : base(message, innerException)
        {
            SourceElementInfo = eInfo;
        }

       public ElementInfo SourceElementInfo { get; set; }
    }
}
