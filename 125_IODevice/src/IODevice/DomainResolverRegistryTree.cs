/*
 * Abstract base for boolean parameters held in a ushort host word. Writing maps true to 1 and
 * false to 0, and reading maps any non-zero word to true. Both conversions always succeed,
 * equality is plain boolean comparison, and BuildNetParameter wraps the item in a BoolParameter
 * under its name.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using System.Linq.Expressions;

namespace PRIRORA.IODevice {
    public abstract class DomainResolverRegistryTree : FileContextRegistryTree<bool> {
        internal DomainResolverRegistryTree(QueueServiceRegistryTree bitField, ushort index, string name)
            : base(bitField, index, name) {
        }

        protected override bool AreConsideredEqual(bool first, bool second) {
            return first == second;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue) {
            nativeValue = (ushort)(formattedValue ? 1 : 0);

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue) {
            // Any non-zero word reads as true, so a word of 2 becomes true and is written back
            // later as 1, not 2.
            formattedValue = nativeValue != (ushort)0;

            return true;
        }

        public override void BuildNetParameter() {
            ListResourceAndTestStream = new BoolParameter(Name, this);
        }

        public override string AcceptedValues {
            get {
                return VectorTreeRegistryTree.urlList;
            }
        }
    }

}
