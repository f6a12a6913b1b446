using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public static class AssignerFunctionsHelper
    {
        public static AssignerFunctionLocation FunctionsLocation
        {
            get
            {
                // Only on the audio server do the functions run here; every other server location,
                // including any added later, finds them on the audio server.
                return Assigner.TheAssigner.Location == ServerLocation.AudioServer ? AssignerFunctionLocation.Here : AssignerFunctionLocation.AudioServer;
            }
        }
    }
}
