using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.ViewModels
{
    public static class AssignerFunctionsHelper
    {
        /// <summary>
        /// Evaluated on every read, so the placement follows the assigner's current server
        /// location; only the audio server runs the function here.
        /// </summary>
        public static AssignerFunctionLocation FunctionsLocation => Assigner.TheAssigner.Location == ServerLocation.AudioServer 
            ? AssignerFunctionLocation.Here 
            : AssignerFunctionLocation.AudioServer;
    }
}
