/*
 * Starts the program by passing the command-line arguments unchanged to the shared App instance's
 * Main.
 */
namespace LiveAudioServer
{
    internal class Program
    {
        private static readonly MemoryConverterMethodTree App = new MemoryConverterMethodTree();

        private static void Main(string[] args)
        {
            Program.App.Main(args);
        }
    }
}
