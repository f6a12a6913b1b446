/*
 * Keeps a shared registry of editors that is drained in one pass, lets a generic editor dispatch
 * to a handler keyed by an enum value, and routes failed precondition checks through the contract
 * failure event. Registration and draining share one lock, so an editor added during a drain waits
 * until the list has been cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics.Contracts.Internal;
using PRIRORA.GenericFunctionLib;

namespace AssignerGroups.GenericFunction
{
    public static class ActivityDictionary
    {
        private static readonly List<DialogCollection>
            editors = new List<DialogCollection>();

        private static readonly object syncRoot = new object();

        public static void DetachMenu<TKey>(
            DomainEditor<TKey> editor)
            where TKey : struct
        {
            // The lock guards the shared list against concurrent registration and draining.
            lock (syncRoot)
                editors.Add(editor);
        }

        public static void SearchServer()
        {
            lock (syncRoot)
            {
                // Each registered editor gets UncheckDrive once, then the list is emptied, so a
                // second SearchServer call with no new registrations does nothing.
                foreach (DialogCollection editor in editors)
                    editor.UncheckDrive();

                editors.Clear();
            }
        }
    }

    public class DomainEditor<T0> : NetworkInvoker<T0>
        where T0 : struct
    {
        private readonly Dictionary<T0, BuilderCollection>
            handlers;

        protected override void UpdateHardware()
        {
            BuilderCollection handler;
            // A key with no registered handler is skipped silently rather than throwing.
            if (handlers.TryGetValue(CloneMemory.EnumValue, out handler))
                handler.OrderDisk();
        }
    }

    internal static class OutlineEventArgs
    {
        internal static void LoadMenuItem(
            ContractFailureKind kind, string userMessage,
            string conditionText, Exception innerException)
        {
            string message = ContractHelper.RaiseContractFailedEvent(kind,
                userMessage, conditionText, innerException);
            // RaiseContractFailedEvent returns null when a subscriber handled the failure, so
            // TriggerFailure is reached only for unhandled ones.
            if (message != null)
                ContractHelper.TriggerFailure(kind, message, userMessage,
                    conditionText, innerException);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.Runtime.ConstrainedExecution.ReliabilityContract(
            System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
            System.Runtime.ConstrainedExecution.Cer.MayFail)]
        internal static void RebuildNode(bool condition,
            string userMessage, string conditionText)
        {
            // A true condition returns at once; a false one is reported as a Precondition failure
            // with no inner exception.
            if (!condition)
                OutlineEventArgs.LoadMenuItem(
                    ContractFailureKind.Precondition, userMessage,
                    conditionText, null);
        }
    }

    public enum AddinDesigner
    {
        childHandler,
        sessionPosition,
        idInstance
    }
}
