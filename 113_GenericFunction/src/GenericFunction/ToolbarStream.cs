/*
 * Eight consecutive int values from 0 to 7, taken by ImageLoader.DisconnectBookmark and
 * ToolboxProvider.CheckConnection.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum ToolbarStream : int
    {
        childHandler = 0,
        sessionPosition = 1,
        idInstance = 2,
        userDataAvailable = 3,
        containerInstance = 4,
        nameHandle = 5,
        firstVersion = 6,
        nameLength = 7
    }
}
