/*
 * Event-argument types that carry a FileSerializer source and a BookmarkListPaneSite kind, both
 * set once in the constructor and exposed read-only. ActivitySettings derives from OutlineService,
 * always passes BookmarkListPaneSite.userDataAvailable as the kind, and adds two strings that its
 * ToString appends to the base text.
 */
using System;
using PRIRORA.UtilsLib;


namespace Project
{
    public class OutlineService : EventArgs
    {
	    private FileSerializer childHandler;
	    private BookmarkListPaneSite sessionPosition;

        public OutlineService(FileSerializer childHandler, BookmarkListPaneSite sessionPosition)
        {
            SourceElement = childHandler;
            EventType = sessionPosition;
        }

        public FileSerializer SourceElement
        {
            get { return childHandler; }
            private set { childHandler = value; }
        }
        public BookmarkListPaneSite EventType
        {
            get { return sessionPosition; }
            private set { sessionPosition = value; }
        }

        public override string ToString()
        {
            // The kind's text comes before the source's, joined by a single colon.
            return String.Format("{0}:{1}", EventType, SourceElement);
        }

    }

    public class ActivitySettings  : OutlineService
    {
	    private string idInstance;
	    private String userDataAvailable;

        /// <summary>
        /// The second argument becomes UserErrorMessage and the third ExceptionTrace; callers
        /// cannot choose the kind.
        /// </summary>
        public ActivitySettings(FileSerializer childHandler, String sessionPosition, String idInstance) : base(childHandler, BookmarkListPaneSite.userDataAvailable)
        {
            UserErrorMessage = sessionPosition;
            ExceptionTrace = idInstance;
        }

        public String UserErrorMessage
        {
            get { return idInstance; }
            private set { idInstance = value; }
        }
        public String ExceptionTrace
        {
            get { return userDataAvailable; }
            private set { userDataAvailable = value; }
        }

        public override String ToString()
        {
            // Yields kind:source:message:trace; a null string contributes nothing, leaving its
            // colons adjacent.
            return base.ToString() + ":" + UserErrorMessage + ":" + ExceptionTrace;
        }
    }
}
