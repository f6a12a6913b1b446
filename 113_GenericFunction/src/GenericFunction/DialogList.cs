/*
 * A MethodStack specialised for text, always shown as DisplayAs.Text with no units. The two
 * convenience constructors build the FunctionId from its four parts, and one of them wraps a
 * single string in an array, before reaching the main constructor. ListPartition accepts only a
 * text value and returns a fresh copy of it.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class DialogList : MethodStack
    {
        public DialogList(FunctionId nextPropStore, string[] syncObjectCache, Plugin activeManager)
            : base(nextPropStore, DisplayAs.Text, syncObjectCache, activeManager, DisplayUnits.None)
        {
            // Just call default thing
        }

        
        public DialogList(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string[] firstName, Plugin filterInitialized)
            : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed), firstName, filterInitialized)
        { }

        public DialogList(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, Plugin filterInitialized)
            : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed), 
                new string[] { firstName }, filterInitialized)
        { }

        /// <summary>
        /// Shared by every instance; records type mismatches just before ListPartition throws.
        /// </summary>
        private static SeverityTraceSource firstName = new SeverityTraceSource("TextGenericAssignerFunction", true);

        public override ValueEventArgs ListPartition(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
        {
            // The out flag is always false, and the first two arguments are not used.
            wrapperDisposed = false;

            TextValueEventArgs b = activeManager as TextValueEventArgs;
            if (b == null)
            {
                firstName.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "linkedRawVal is not a TextValueEventArgs, it is {0}",
                    activeManager.GetType());
                throw new ArgumentOutOfRangeException("linkedRawVal is not a TextValueEventArgs");
            }

            // A new object carrying the same text, so the caller never receives the input instance
            // itself.
            return new TextValueEventArgs(b.TxtValue);
        }
    }
}
