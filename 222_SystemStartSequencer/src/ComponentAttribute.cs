/*
 * Enumeration of three component attribute values, numbered zero through two.
 */
namespace SystemStartSequencer
{
    public enum ComponentAttribute
    {
        colorEnabled = 0,
        handlerMap = 1,
        childCategory = 2
    }
}
