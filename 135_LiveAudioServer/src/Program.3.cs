using PRIRORA.CmdInterp.DualDomain;
using PRIRORA.AudioServer.SolraLorSerialCmds;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TempestDante.GenericControl.DualDomain;
namespace LiveAudioServer
{
    class Program
    {
        /// <summary>
        /// The console application is held as a static field and cast to PriroraConsoleApp so its Main
        /// runs with the process arguments.
        /// </summary>
        private static readonly ToolbarTableOutlineAttribute app = new ToolbarTableOutlineAttribute();
        static void Main(string[] args)
        {
            ((PriroraConsoleApp)Program.app).Main(args);
        }
    }
}
