/*
 * Exception type, derived from InvalidOperationException, that carries the OutlineManager involved
 * alongside the message, with or without an inner exception.
 */
using System;

namespace Project
{
    /// <summary>
    /// Represents exceptions which should not occur during normal operations
    /// </summary>
    class LineSettings : InvalidOperationException
    {
        private OutlineManager sourceElementInfo;

        public LineSettings( string message, OutlineManager sourceElementInfo ) : base( message )
        {
            SourceElementInfo = sourceElementInfo;
        }
        public LineSettings(string message, OutlineManager sourceElementInfo, Exception innerException )
            : base(message, innerException )
        {
            SourceElementInfo = sourceElementInfo;
        }
        /// <summary>
        /// Settable after construction, so the element can be attached or replaced before the
        /// exception is rethrown.
        /// </summary>
        public OutlineManager SourceElementInfo
        {
            get { return sourceElementInfo; }
            set { sourceElementInfo = value; }
        }
    }
}
