/*
 * Holds a source and destination Address pair and gives it value equality, so two instances with
 * matching endpoints compare and hash alike.
 */
using PRIRORA.SolraLor;
using System;

namespace RehearseMode
{
    /// <summary>
    /// 送り元と送り先のアドレスの組を表します。
    /// </summary>
    sealed class ConnectionCollectionActivityService : IEquatable<ConnectionCollectionActivityService>
    {

        public ConnectionCollectionActivityService()
        {

        }

        private Address categoryHeader;

        /// <summary>
        /// 送り元
        /// </summary>
        public Address Input
        {
            get { return this.categoryHeader; }
            set { this.categoryHeader = value; }
        }

        private Address containerInstance;

        /// <summary>
        /// 送り先
        /// </summary>
        public Address Output
        {
            get { return this.containerInstance; }
            set { this.containerInstance = value; }
        }

        public bool Equals(ConnectionCollectionActivityService other)
        {
            if (other == null)
                return false;

            // Both endpoints must match in position, using Address's == operator, so a pair with
            // Input and Output swapped is not equal.
            return (this.Input == other.Input) && (this.Output == other.Output);
        }

        public override bool Equals(object obj)
        {
            // An object of any other type casts to null, so it compares false.
            return this.Equals(obj as ConnectionCollectionActivityService);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so Input's hash is scaled by 397 before Output's is
            // mixed in, which keeps swapped pairs apart as Equals does.
            return (this.Input.GetHashCode()) * 397 ^ (this.Output.GetHashCode());
        }
    }
}
