/*
 * Event-argument types that pair a source element with an event kind, plus a failure variant that
 * adds a user-facing message and an exception trace. Both types are immutable once built, because
 * every property setter is private and is only called from the constructors. The failure subclass
 * does not take an event kind; it always passes FailedCheckout to the base. ToString gives
 * "EventType:SourceElement", and the subclass appends ":UserErrorMessage:ExceptionTrace".
 */
using System;

namespace Project
{
    public class IconTreeServerLayout : EventArgs
    {
        private ProjectTreeServerLayout _sourceElement;
        private BitmapTableServerLayout _eventType;

        public IconTreeServerLayout(ProjectTreeServerLayout source, BitmapTableServerLayout type)
        {
            this.SourceElement = source;
            this.EventType = type;
        }

        public ProjectTreeServerLayout SourceElement
        {
            get { return _sourceElement; }
            private set { _sourceElement = value; }
        }

        public BitmapTableServerLayout EventType
        {
            get { return _eventType; }
            private set { _eventType = value; }
        }

        public override string ToString()
        {
            // string.Format writes a null argument as an empty string, so a null source gives
            // "EventType:" instead of throwing.
            return string.Format("{0}:{1}", EventType, SourceElement);
        }
    }

    public class FileAttributeServerLayout : IconTreeServerLayout
    {
        private string _userErrorMessage;
        private string _exceptionTrace;

        /// <summary>
        /// Callers cannot choose the kind, so every instance of this subclass reports
        /// FailedCheckout as its EventType.
        /// </summary>
        public FileAttributeServerLayout(ProjectTreeServerLayout source, string userErrorMessage, string exceptionTrace) : base(source, BitmapTableServerLayout.FailedCheckout)
        {
            this.UserErrorMessage = userErrorMessage;
            this.ExceptionTrace = exceptionTrace;
        }

        public string UserErrorMessage
        {
            get { return _userErrorMessage; }
            private set { _userErrorMessage = value; }
        }

        public string ExceptionTrace
        {
            get { return _exceptionTrace; }
            private set { _exceptionTrace = value; }
        }

        public override string ToString()
        {
            // Concatenating a null string adds nothing, so a null message with trace "T" still
            // gives "...::T".
            return base.ToString() + ":" + UserErrorMessage + ":" + ExceptionTrace;
        }
    }
}
