/*
 * Declares one public static integer field shared across the program, with empty instance and
 * static constructors.
 */
namespace AudioEngine
{
    class BitmapTable
    {
        public static int View;
        public BitmapTable()
        {
        }

        static BitmapTable()
        {
        }
    }

}
