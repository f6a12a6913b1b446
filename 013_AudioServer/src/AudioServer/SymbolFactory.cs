/*
 * Base store of meter source loaders: it builds one fallback CommandLoader, and its default lookup
 * asserts and returns that fallback for any regularity.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class SymbolFactory
    {
        #region Public functions

        public SymbolFactory()
        {
            nameInstance = new CommandLoader();
        }

        public virtual CommandLoader ExitPackage(AssignerRegularity nameToken)
        {
            PriroraAssert.Assert(false);
            return nameInstance;
        }

        #endregion

        protected readonly CommandLoader nameInstance;
    }
}
