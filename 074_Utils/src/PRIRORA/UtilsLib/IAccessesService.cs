using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Gives access to a service that may not be available: the action or function runs only when it
    /// is.
    /// </summary>
    public interface IAccessesService<TService> where TService : class
    {
        /// <summary>Runs the action on the service; false when the service is not available.</summary>
        bool AccessService(Action<TService> action);

        /// <summary>The function's result on the service; the default value when it is not available.</summary>
        TResult AccessService<TResult>(Func<TService, TResult> func);
    }
}
