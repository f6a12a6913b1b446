/*
 * Abstract Client base whose rehearsal path specifier, regularity lookup and both assigner
 * location members all throw NotSupportedException, so a derived type that does not override them
 * fails on any such call.
 */
namespace RehearseMode
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    abstract class NodeTypeActivityService : Client
    {
        /// <summary>
        /// Protected, so only derived types can construct it.
        /// </summary>
        protected NodeTypeActivityService()
        {
        }

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            throw new NotSupportedException();
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { throw new NotSupportedException(); }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { throw new NotSupportedException(); }
        }
    }
}
