/*
 * Text-displayed function that passes text straight through. AssignerAction copies the incoming
 * TextValueEventArgs text into a new TextValueEventArgs and never flags it ignored. Any other
 * input type is logged and then rejected with ArgumentOutOfRangeException. The two convenience
 * constructors build a FunctionId from name, regularity, address and index; one of them wraps a
 * single menu entry in an array.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class TextFileStack : PartitionStream
    {
        public TextFileStack(FunctionId functionId, string[] menuPath, DirectoryContext context) :
            base(functionId, PRIRORA.NetworkTypes.DisplayAs.TEXT, menuPath, context)
        {
        }

        public TextFileStack(string name, AssignerRegularity regularity, int address, int index, string[] menuPath, DirectoryContext context) :
            this(new FunctionId(name, regularity, address, index), menuPath, context)
        {
        }

        public TextFileStack(string name, AssignerRegularity regularity, int address, int index, string menuEntry, DirectoryContext context) :
            this(new FunctionId(name, regularity, address, index), new[] { menuEntry }, context)
        {
        }

        private static SeverityTraceSource trace = new SeverityTraceSource("TextGenericAssignerFunction", true);

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
        {
            ignoreAction = false;
            var linkedPos = linkedRawVal as TextValueEventArgs;
            if (linkedPos == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "linkedRawVal is not a TextValueEventArgs, it is {0}", linkedRawVal.GetType());
                throw new ArgumentOutOfRangeException("linkedRawVal is not a TextValueEventArgs");
            }
            // Returns a new object carrying only TxtValue, not the input instance itself.
            return new TextValueEventArgs(linkedPos.TxtValue);
        }
    }
}
