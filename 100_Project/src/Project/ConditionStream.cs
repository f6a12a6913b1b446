/*
 * A two-value enumeration, used as the type of TextFileInvoker.CleanTextFile.
 */
namespace Project
{
        public enum ConditionStream
    {
        childHandler,
        sessionPosition
    }
}
