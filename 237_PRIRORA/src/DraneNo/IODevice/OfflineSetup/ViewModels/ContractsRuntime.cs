/*
 * Checks preconditions and assertions, and reports a false condition as a contract failure through
 * ContractHelper. Requires and Assert differ only in the failure kind they pass to TriggerFailure,
 * which first raises the contract-failed event and escalates only when that returns a non-null
 * message.
 */
#pragma warning disable 1591
namespace DraneNo.IODevice.OfflineSetup.ViewModels {
	using System;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Diagnostics.Contracts;
	
	  internal static class ContractsRuntime {
		internal static void TriggerFailure(ContractFailureKind kind, String message, String conditionText, Exception innerException) {
		String a = ContractHelper.RaiseContractFailedEvent(kind, message, conditionText, innerException);
		// A null result means an event handler marked the failure handled, so no further failure
		// is triggered.
		if (a != null) { ContractHelper.TriggerFailure(kind, a, message, conditionText, innerException); }
		}

		

		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		[DebuggerNonUserCode]
		internal static void Requires (bool condition, String message, String conditionText) {
			
			// Passes no inner exception.
			if (!condition) { TriggerFailure(ContractFailureKind.Precondition, message, conditionText, null); }
		}

		

		[DebuggerNonUserCode]
			[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		internal static void Assert (bool condition, String message, String conditionText) {
			
			if (!condition) { TriggerFailure(ContractFailureKind.Assert, message, conditionText, null); }
		}

	}
}
#pragma warning restore 1591
