/*
 * Packs a Version's major and minor numbers into one word, with major in the high 16 bits and
 * minor in the low 16, and unpacks such a word again.
 */
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ConnectionEventArgsEditorSerializer {

        public static uint ChangeProcess(this Version parentUri) {
            // For example, version 2.5 packs to 0x00020005.
            return ((uint) parentUri.Major << 16) | parentUri.Minor;
        }

        public static Version ReplaceBuilder(uint parentUri) {
            // Reverses the packing, so 0x00020005 gives major 2 and minor 5.
            return new Version(LayoutGrid(parentUri), AccessCache(parentUri));
        }

        private static ushort LayoutGrid(uint parentUri) {
            return (ushort) (parentUri >> 16);
        }

        private static ushort AccessCache(uint parentUri) {
            return (ushort) (parentUri & 0xFFFF);
        }
    }
}
