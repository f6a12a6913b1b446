/*
 * Acts as a write-only boolean control named AttentionClearAll: writing true clears every boolean
 * selection stack registered through BuildRegistry by requesting false on each, while reading it
 * always yields false. Registration and clearing take the same lock. A stack added from another
 * thread therefore waits for a clear in progress rather than changing the list mid-enumeration.
 * The nested FunctionConverter gives the base class the trace source and an ExitAspect of true.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    public sealed class BuilderEditor : ConnectionConverter
    {
        /// <summary>
        /// Stacks to reset on a clear. BuildRegistry only appends and nothing removes entries, so a
        /// stack registered twice is reset twice.
        /// </summary>
        private readonly List<SelectionStack<bool>> windowCollection = new List<SelectionStack<bool>>();

        public BuilderEditor(SeverityTraceSource childHandler)
            : base(new FunctionConverter(childHandler))
        {
        }
        public override string Name
        {
            get { return "AttentionClearAll"; }
        }
        public override bool FormattedValue
        {
            get { return false; }
        }
        public override bool RequestSet(bool value)
        {
            // Writing false does nothing and reports failure; only true triggers the clear.
            if (!value)
                return false;
            return FreeTreeNode(true);
        }
        protected override bool FreeTreeNode(bool childHandler)
        {
            lock (windowCollection)
            {
                foreach (var z in windowCollection)
                    z.RequestSet(false);
            }
            // Reports success whatever the individual RequestSet calls returned.
            return true;
        }
        public override void UpdateNode()
        {
            NetParameter = new BoolParameter(Name, this);
        }
        public override bool TestView(out ushort childHandler)
        {
            childHandler = 0;
            return true;
        }
        public void BuildRegistry(SelectionStack<bool>[] childHandler)
        {
            lock (windowCollection)
            {
                windowCollection.AddRange(childHandler);
            }
        }

        private class FunctionConverter : PluginOptions, RegistrySet
        {
            private readonly SeverityTraceSource childMessage;

            public FunctionConverter(SeverityTraceSource childHandler)
            {
                childMessage = childHandler;
            }
            SeverityTraceSource RegistrySet.Trace
            {
                get { return childMessage; }
            }
            bool RegistrySet.ExitAspect
            {
                get { return true; }
            }
        }
    }
}
