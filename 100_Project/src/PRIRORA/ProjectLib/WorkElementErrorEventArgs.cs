/*
 * Extends a status change event fixed to the Error type with a user-facing message and an
 * exception trace; ToString appends both after the base text, separated by colons.
 */
namespace PRIRORA.ProjectLib
{
    public class WorkElementErrorEventArgs : WorkElementStatusChangeEventArgs
    {
        public WorkElementErrorEventArgs(WorkElement sourceElement, string errorMessage, string exceptionTrace) :
            base(sourceElement, StatusChangeEventType.Error)
        {
            UserErrorMessage = errorMessage;
            ExceptionTrace = exceptionTrace;
        }

        public string UserErrorMessage { get; private set; }
        public string ExceptionTrace { get; private set; }

        public override string ToString()
        {
            return base.ToString() + ":" + UserErrorMessage + ":" + ExceptionTrace;
        }
    }
}
