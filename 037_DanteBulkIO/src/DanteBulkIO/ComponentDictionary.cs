/*
 * Abstract base for component dictionaries that meets the virtual tie-lines address contract only
 * nominally: reading the address through the interface throws NotSupportedException.
 */
using PRIRORA.DanteBulkIO;

namespace DanteBulkIO
{
    internal abstract class ComponentDictionary : IProvidesDanteVirtualTieLinesAddress
    {
        #region Construction

        protected ComponentDictionary()
        {
        }

        #endregion

        #region IProvidesDanteVirtualTieLinesAddress Members

        /// <summary>
        /// Explicit implementation, so this is reachable only through an interface reference, and
        /// every read throws.
        /// </summary>
        PRIRORA.SolraLor.Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
