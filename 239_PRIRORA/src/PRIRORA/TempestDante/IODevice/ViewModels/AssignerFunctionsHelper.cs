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
                // Only a Keng server maps to Keng; every other server location, including any
                // added later, falls back to DcCore.
                return Assigner.TheAssigner.Location == ServerLocation.Keng ? AssignerFunctionLocation.Keng : AssignerFunctionLocation.DcCore;
            }
        }
    }
}
