/*
 * Declares an exception type derived from FileOpException whose constructors pass any given
 * message and inner exception straight to the base class.
 */
namespace PRIRORA.TalbeVik.FileSystem
{
    internal class DriveAccessException : FileOpException
    {
        public DriveAccessException()
        {
        }

        public DriveAccessException(string message):base(message)
        {
        }

        public DriveAccessException(string message, System.Exception innerException):base(message, innerException)
        {
        }
    }
}
