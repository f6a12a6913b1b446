using PRIRORA.ProjectLib;
using System;

namespace Project
{
    /// <summary>
    /// Common Project Exception subclass which specifically encapsulates an error handling an item in the project.
    /// </summary>
    internal class NetworkTreeGroupAttribute : InvalidOperationException
    {
        /// <summary>
        /// Carries the ElementInfo of the element whose item failed, so a handler can tell which
        /// step caused the error.
        /// </summary>
        private ElementInfo sourceElementInfo;

        public NetworkTreeGroupAttribute(string message, ElementInfo elementInfo) : base(message)
        {
            SourceElementInfo = elementInfo;
        }

        public NetworkTreeGroupAttribute(string message, ElementInfo elementInfo, Exception innerException) : base(message, innerException)
        {
            SourceElementInfo = elementInfo;
        }

        public ElementInfo SourceElementInfo { get => sourceElementInfo; set => sourceElementInfo = value; }
    }
}
