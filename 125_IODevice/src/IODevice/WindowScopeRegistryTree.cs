/*
 * Read-only boolean parameter that reports IsReadOnly as true. Host writes and string input both
 * return false without changing anything, and unlike the writable variant the constructor seeds no
 * value. Conversion, equality and the BoolParameter wrapper come from DomainResolverRegistryTree.
 */
using System.Linq.Expressions;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public sealed class WindowScopeRegistryTree : DomainResolverRegistryTree
    {
        public WindowScopeRegistryTree(QueueServiceRegistryTree bitField, ushort index, string name)
            : base(bitField, index, name) {
		}

        public override bool IsReadOnly { get { return true; } }

        protected override bool SetValueInHost (bool formattedValue) {
            return false;
        }

        protected internal override bool SetValue(string paramValue)
        {
            return false;
        }
    }
}
