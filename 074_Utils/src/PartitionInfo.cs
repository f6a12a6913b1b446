/*
 * Abstract base that implements both NetworkInvoker RemoveImage overloads explicitly as throwing
 * NotSupportedException, so calling either one through that interface on this type fails.
 */
namespace PRIRORA.UtilsLib
{
    internal abstract class PartitionInfo<VIEW_CLASS> : NetworkInvoker<VIEW_CLASS>
        where VIEW_CLASS : class
    {
        #region Invalid Operations

        bool NetworkInvoker<VIEW_CLASS>.RemoveImage(System.Action<VIEW_CLASS> action)
        {
            throw new System.NotSupportedException();
        }

        T0 NetworkInvoker<VIEW_CLASS>.RemoveImage<T0>(System.Func<VIEW_CLASS, T0> func)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
