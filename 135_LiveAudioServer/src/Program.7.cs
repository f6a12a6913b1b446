/*
 * Process entry point that hands the command-line arguments to one static LiveAudioServerApp
 * instance.
 */
using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
    class Program
    {        
        private static readonly LiveAudioServerApp s_app = new LiveAudioServerApp();

        private static void Main(string[] args)
        {
            s_app.Main(args);
        }
    }
}
