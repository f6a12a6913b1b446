/*
 * Abstract base whose explicit implementations of both DomainAttributeStubLoader<T>.ConnectWindow
 * overloads always throw NotSupportedException, so calls through that interface never succeed.
 */
using System;

namespace PRIRORA.UtilsLib
{
    abstract class DirectoryTokenStubLoader<T> : DomainAttributeStubLoader<T> where T : class
    {
        protected DirectoryTokenStubLoader() { }

        bool DomainAttributeStubLoader<T>.ConnectWindow(Action<T> action)
        {
            throw new NotSupportedException();
        }

        TResult DomainAttributeStubLoader<T>.ConnectWindow<TResult>(Func<T, TResult> func)
        {
            throw new NotSupportedException();
        }
    }
}
