/*
 * Function with display NoFn that takes no input: the constructor marks input and output invalid,
 * and ClearDrive discards the new value, returning the current one unchanged.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class OutlineSetRegistryTree : PathInfoRegistryTree
    {
        public OutlineSetRegistryTree(FunctionId urlList, DeploymentTokenRegistryTree cancelInitialized)
            : base(urlList, DisplayAs.NoFn,
                new[] { "NoFn" }, cancelInitialized, DisplayUnits.Current)
        {
            SetInputValidity(InputValidity.Invalid, true);
            SetOutputValidity(OutputValidity.Invalid, true);
        }

        public OutlineSetRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl,
                       DeploymentTokenRegistryTree userDataID)
            : this(new FunctionId(urlList, cancelInitialized, parentVersion, childUrl), userDataID)
        {

        }

        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            // Setting the flag true reports that the input was not taken; the second argument, the
            // current value, is returned as it came in.
            childUrl = true;
            return cancelInitialized;
        }
    }
}
