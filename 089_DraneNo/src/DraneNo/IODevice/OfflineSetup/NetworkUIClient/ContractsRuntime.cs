/*
 * Reports Code Contracts failures by raising the runtime's contract-failed event, then escalating
 * through the runtime's failure trigger if no handler settles the failure.
 */
namespace DraneNo.IODevice.OfflineSetup.NetworkUIClient
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.Contracts;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;

    internal static class ContractsRuntime
    {
        internal static void ReportFailure ( ContractFailureKind kind , string message , string conditionText , Exception innerException )
        {
            string displayMessage = System.Runtime.CompilerServices.ContractHelper.RaiseContractFailedEvent(kind, message, conditionText, innerException);
            // A null result means a ContractFailed handler marked the failure handled, so nothing
            // more happens; otherwise TriggerFailure escalates with the returned display message.
            if (displayMessage != null)
            {
                System.Runtime.CompilerServices.ContractHelper.TriggerFailure(kind, displayMessage, message, conditionText, innerException);
            }
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [DebuggerNonUserCode]
        internal static void Ensures(bool condition, string message, string conditionText)
        {
            // Only a false condition reports a failure, always as a postcondition kind with no
            // inner exception.
            if (!condition)
            {
                ReportFailure(ContractFailureKind.Postcondition, message, conditionText, null);
            }
        }
    }
}
