/*
 * A four-value enumeration. SymbolSet.DisconnectBookmark inspects results only in the
 * sessionPosition phase and clears the project in any other phase.
 */
namespace Project
{
    public enum ImageType
    {

        childHandler,
        sessionPosition,
        idInstance,
        userDataAvailable
    }
}
