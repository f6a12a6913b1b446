/*
 * Sends failed code-contract checks through the runtime contract machinery. ClearCommand tests a
 * precondition, and when it is false, SplitReference raises the contract-failed event and
 * escalates only if no handler dealt with it.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace SB_32_24.ViewModels
{
    static class ContractsRuntime
    {
        #region Methods

        internal static void SplitReference(System.Diagnostics.Contracts.ContractFailureKind kind, string userMessage, string conditionText, Exception innerException)
        {
            // RaiseContractFailedEvent returns null once an event handler marks the failure
            // handled, which skips TriggerFailure; otherwise it returns the message to report.
            string failureMessage = System.Runtime.CompilerServices.ContractHelper.RaiseContractFailedEvent(kind, userMessage, conditionText, innerException);
            if (failureMessage != null)
            {
                System.Runtime.CompilerServices.ContractHelper.TriggerFailure(kind, failureMessage, userMessage, conditionText, innerException);
            }
        }

        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
        [System.Diagnostics.DebuggerNonUserCode]
        internal static void ClearCommand(bool condition, string userMessage, string conditionText)
        {
            // A true condition returns at once; a false one is reported as a Precondition failure
            // with no inner exception.
            if (!condition)
            {
                SplitReference(System.Diagnostics.Contracts.ContractFailureKind.Precondition, userMessage, conditionText, null);
            }
        }
        #endregion
    }
}
