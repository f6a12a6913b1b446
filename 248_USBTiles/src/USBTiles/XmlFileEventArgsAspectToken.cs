/*
 * Declares a single-method contract whose implementers receive one integer argument.
 */
namespace USBTiles
{
    public interface XmlFileEventArgsAspectToken
    {
        void SearchTeltanex(int queryID);
    }
}
