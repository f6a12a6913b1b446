/*
 * Declares Invoke over delegates taking T; out makes it covariant.
 */
namespace PRIRORA.UtilsLib
{
    public interface IInvoker<out T> where T : class
    {
        bool Invoke(System.Action<T> action);
        TResult Invoke<TResult>(System.Func<T, TResult> function);
    }
}
