using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// The arguments the diagnostic commands send for an operation. Only a request has test data:
    /// it asks a device for its bulk status, which every device answers and nothing changes.
    /// </summary>
    internal static class TestOperationArguments
    {
        /// <summary>
        /// Arguments for the operation under the newest protocol, or null when it has no test data.
        /// </summary>
        public static Arguments GetTestArgs(Operation operation)
        {
            if (!(operation is RequestParameterOperation))
            {
                return null;
            }

            return new Arguments(Result.Get, ParameterId.BulkStatus)
            {
                CommsContract = CommsContract.BuildWithHighestSupportedProtocolVersion(Version.None)
            };
        }
    }
}
