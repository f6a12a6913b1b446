/*
 * Abstract base for nodes that implement the Dante virtual tie lines address interface but throw
 * NotSupportedException whenever that address is read.
 */
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;

namespace DanteBulkIO
{
    internal abstract class
        TreeNode
        :
        IProvidesDanteVirtualTieLinesAddress
    {
        protected
            TreeNode()
        { }

        /// <summary>
        /// Because the implementation is explicit, the throw happens only through a reference typed
        /// as the interface.
        /// </summary>
        Address
            IProvidesDanteVirtualTieLinesAddress
            .DanteVirtualTieLinesAddress
            =>
                throw
                    new
                        System
                        .NotSupportedException();
    }
}
