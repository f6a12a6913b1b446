/*
 * Holds six public integer constants with values 0 to 5. Being const, they are copied into callers
 * at compile time.
 */
namespace RecallableRouting
{
    static class TextFileServiceDatabaseEditor
    {
        public const int outputID = 0;
        public const int firstLog = 1;
        public const int timerHandle = 2;
        public const int namesInstance = 3;
        public const int variableHandle = 4;
        public const int idAvailable = 5;
    }
}
