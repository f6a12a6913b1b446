/*
 * Holds the shared text that lists the accepted boolean parameter values.
 */
namespace PRIRORA.IODevice
{
    public static class AssistantManager
    {
        public static string queryID = "\"True\", \"False\"";
    }
}
