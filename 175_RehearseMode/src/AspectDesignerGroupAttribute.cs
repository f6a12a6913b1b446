using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Abstract base class for rehearse mode clients that do not support the assigner members.
    /// </summary>
    internal abstract class AspectDesignerGroupAttribute : Client
    {
        protected AspectDesignerGroupAttribute()
        {
        }

        /// <summary>
        /// These members throw NotSupportedException, so callers must not use them on clients
        /// derived from this class.
        /// </summary>
        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier => throw new System.NotSupportedException();

        public override AssignerRegularity GetRegularityFromAddress(Address address) =>
            throw new System.NotSupportedException();

        public override AssignerControlLocation AssignerControlLocation => throw new System.NotSupportedException();

        public override AssignerFunctionLocation AssignerFunctionLocation => throw new System.NotSupportedException();
    }
}
