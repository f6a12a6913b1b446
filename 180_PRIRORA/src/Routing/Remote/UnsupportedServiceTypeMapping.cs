/*
 * Serves as a mapping base whose two type properties throw NotSupportedException on every read,
 * naming no types.
 */
using System;

namespace PRIRORA.Routing.Remote
{
    internal abstract class UnsupportedServiceTypeMapping : IServiceTypeMapping
    {
        protected UnsupportedServiceTypeMapping()
        {
        }

        public Type ImplementationType { get { throw new NotSupportedException(); } }
        public Type ContractType       { get { throw new NotSupportedException(); } }
    }
}
