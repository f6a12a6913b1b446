/*
 * Exposes one public, writable static string that holds two quoted boolean words.
 */
namespace PRIRORA.IODevice {
    public static class ClientCollectionServerLayout {
        public static string nextPropStore = "\"True\", \"False\"";
    }
}
