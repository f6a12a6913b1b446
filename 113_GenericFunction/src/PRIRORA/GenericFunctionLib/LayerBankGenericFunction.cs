using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Base of the functions that hold a layer and bank selection (a LayerBankEventArgs value).
    /// </summary>
    public abstract class LayerBankGenericFunction : GenericFunction
    {
        protected LayerBankGenericFunction(LayerBankEventArgs initValue)
            : base(initValue, false)
        {
        }
    }
}
