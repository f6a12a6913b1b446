/*
 * Entry point: it holds one static LiveAudioServerApp, created at type initialisation, and passes
 * the command-line arguments to its Main.
 */
using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
    internal class Program
    {
        private static readonly LiveAudioServerApp s_theApp = new LiveAudioServerApp();

        public Program()
        {
        }

        private static void Main(string[] args)
        {
            s_theApp.Main(args);
        }
    }
}
