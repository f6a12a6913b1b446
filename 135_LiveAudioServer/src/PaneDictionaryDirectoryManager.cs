/*
 * Process entry point that passes the command-line arguments to the Main of a static
 * LineStreamDirectoryManager instance.
 */
using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
    class PaneDictionaryDirectoryManager
    {
        static readonly LineStreamDirectoryManager app = new LineStreamDirectoryManager();

        static void Main(string[] args)
        {
            app.Main(args);
        }
    }
}
