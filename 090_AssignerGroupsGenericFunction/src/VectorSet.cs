/*
 * Declares the ViewResolver enum and a helper that reports contract precondition failures:
 * Requires passes a false condition to ReportFailure, which raises the contract-failed event and
 * triggers the failure only when the event returns a message.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Diagnostics.Contracts.Internal;
using System.Runtime.ConstrainedExecution;

#pragma warning disable 1591

namespace AssignerGroups.GenericFunction
{
    public enum ViewResolver
    {
        queryID,
        activeFont,
        sessionCache 
    }

    #region Contract classes

    internal static class VectorSet
    {
        internal static void ReportFailure(ContractFailureKind kind, string message, string condition, Exception innerException)
        {
            string displayMessage = ContractHelper.RaiseContractFailedEvent(kind, message, condition, innerException);

            // A null result means a handler has marked the failure handled, so no failure is
            // triggered.
            if (displayMessage == null)
                return;

            ContractHelper.TriggerFailure(kind, displayMessage, message, condition, innerException);
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [DebuggerNonUserCode]
        internal static void Requires(bool condition, string message, string conditionText)
        {
            if (!condition)
            {
                ReportFailure(ContractFailureKind.Precondition, message, conditionText, null);
            }
        }
    }
    #endregion
}
