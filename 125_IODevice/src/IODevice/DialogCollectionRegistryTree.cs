/*
 * Fixes a parameter's formatted type to bool while leaving the native type open. It seals
 * equality, parsing and the accepted-values text, so subclasses supply only the native side.
 */
using PRIRORA.SolraLor.Domains;
using System;

namespace PRIRORA.IODevice
{
    /* SolraLorParameter that uses Boolean for the formatted
     * parameter type. */
    public abstract class DialogCollectionRegistryTree<TNative> : MemoryEditorRegistryTree<TNative, bool>
    {
        protected DialogCollectionRegistryTree(DialogTokenRegistryTree w)
            : base(w)
        {
        }

        protected sealed override bool AreConsideredEqual(bool first, bool second)
        {
            return first == second;
        }

        protected internal sealed override bool SetValue(string paramValue)
        {
            bool formattedValue;
            // bool.TryParse ignores case and surrounding whitespace, so " true " sets true. Any
            // other text returns false without reaching RequestSet.
            return bool.TryParse(paramValue, out formattedValue) && RequestSet(formattedValue);
        }

        public sealed override string AcceptedValues
        {
            get { return VectorTreeRegistryTree.urlList; }
        }
    }
}
