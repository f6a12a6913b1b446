/*
 * Program entry point: Main passes its arguments to a static application instance, used through
 * its PriroraConsoleApp type.
 */
using PRIRORA.AudioServer.SsiFunctionLib;
using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
    internal class IconTableActivityService
    {
        private static readonly VectorCollectionActivityService _Program = new VectorCollectionActivityService();
        private static void Main(string[] args) => ((PriroraConsoleApp)_Program).Main(args);

        public IconTableActivityService()
        { }
    }
}
