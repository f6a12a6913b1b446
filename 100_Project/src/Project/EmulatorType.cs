/*
 * A two-value enumeration, childHandler and sessionPosition, numbered 0 and 1.
 */
namespace Project
{
        public enum EmulatorType
        {
            childHandler,
            sessionPosition
        }
}
