/*
 * An enumeration of four named values, childHandler through userDataAvailable, numbered 0 to 3.
 */
namespace Project
{
        public enum BookmarkListPaneSite
    {
        childHandler,
        sessionPosition,
        idInstance,
        userDataAvailable
    }
}
