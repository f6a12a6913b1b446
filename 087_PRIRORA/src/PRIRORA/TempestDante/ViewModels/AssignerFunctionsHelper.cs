using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.ViewModels
{
    public static class AssignerFunctionsHelper
    {
        /// <summary>
        /// Evaluated on every read, so the placement follows the assigner's current server
        /// location; only Vl60 gets a prefix.
        /// </summary>
        public static AssignerFunctionLocation FunctionsLocation => Assigner.TheAssigner.Location == ServerLocation.Vl60 
            ? AssignerFunctionLocation.Prefix 
            : AssignerFunctionLocation.Suffix;
    }
}
