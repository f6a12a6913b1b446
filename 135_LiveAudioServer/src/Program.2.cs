using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
    internal class Program
    {
        private static readonly BookmarkStreamSymbolSite application = new BookmarkStreamSymbolSite();

        /// <summary>
        /// Hands control to the console app's own Main through the PriroraConsoleApp base, so startup
        /// runs on the shared static instance.
        /// </summary>
        private static void Main(string[] args)
        {
            ((PriroraConsoleApp) Program.application).Main(args);
        }
    }
}
