using System;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Event arguments passed when a change to the Status of a WorkElement occurs.
    /// </summary>
    public class WorkElementStatusChangeEventArgs : EventArgs
    {
        public WorkElementStatusChangeEventArgs(WorkElement sourceElement, StatusChangeEventType eventType)
        {
            SourceElement = sourceElement;
            EventType = eventType;
        }

        public WorkElement SourceElement { get; private set; }
        public StatusChangeEventType EventType { get; private set; }

        public override string ToString()
        {
            // Gives text like "Error:" followed by the element's own string form.
            return string.Format("{0}:{1}", EventType, SourceElement);
        }
    }
}
