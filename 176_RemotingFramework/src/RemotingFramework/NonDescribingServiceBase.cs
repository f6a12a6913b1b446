/*
 * Provides an IDescribesService implementation whose ServiceType and ServiceContractType getters
 * both throw NotSupportedException, so derived classes satisfy the interface without supplying any
 * type information.
 */
using System;
using PRIRORA.RemotingFramework;

namespace PRIRORA.RemotingFramework
{
    internal abstract class NonDescribingServiceBase : IDescribesService
    {
        protected NonDescribingServiceBase() { }

        public Type ServiceType
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Type ServiceContractType
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
