/*
 * Implements DialogTokenRegistryTree for a given family set. It takes its trace source from the
 * owner at construction and returns the families through an explicit interface member, while
 * ListAssembly always reports false.
 */
#region Using Directives

using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice
{
    public sealed class SymbolLayoutRegistryTree : DialogTokenRegistryTree
    {
        #region Attributes
        private readonly Families families;
        private SeverityTraceSource trace;
        #endregion
 
        #region Constructor
        public SymbolLayoutRegistryTree(EmulatorServiceRegistryTree owner, Families families)
        {
			// owner must be non-null. Its Trace value is taken once, so anything owner.Trace
			// returns later is not seen here.
			Trace = owner.Trace;

            this.families = families;
        }
        #endregion

        #region Properties
        public SeverityTraceSource Trace { get { return trace; } private set { trace = value; } }
        public bool ListAssembly { get { return (false); } }
        Families DialogTokenRegistryTree.EditEmulator { get { return (families); } }
        #endregion
    }
}
