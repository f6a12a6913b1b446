/*
 * Declares a single write-only boolean property, PrintBitmap.
 */
namespace AudioEngine
{
    interface DirectoryAttribute
    {
        bool PrintBitmap { set; }
    }
}
