using System;
using System.Diagnostics;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    /// <summary>
    /// Provides a mechanism to access a service in a way forecing us to get the lock and check the service is up.
    /// It guarantees these two things, as long as the managed client does the locking discipline and always does relase on exception.
    /// </summary>
    /// <typeparam name="TService">The service type.</typeparam>
    public sealed class ManagedClientServiceAccessor<TService> : ManagedClientServiceAccessor, IAccessesService<TService> where TService : class, IKeepAlive
    {
        #region Fields and Properties

        /// <summary>
        /// The client we are serving to.
        /// </summary>
        private readonly ConnectedSimplexManagedClient<TService> m_managedClient;
        #endregion

        #region Ctor

        /// <summary>
        /// Maps the accesser to the client.
        /// </summary>
        /// <param name="managedClient">The client to access.</param>
        public ManagedClientServiceAccessor(ConnectedSimplexManagedClient<TService> managedClient)
        {
            m_managedClient = managedClient;
        }

        #endregion

        #region IAccessesService implementation

        /// <summary>
        /// For executing an action on the service.
        /// </summary>
        /// <param name="action">The action to perform with the service.</param>
        /// <returns>False if the operation as not performed.</returns>
        bool IAccessesService<TService>.AccessService(Action<TService> action)
        {
            // Takes the client object's lock, then the client lock, always in that order.
            lock (m_managedClient)
            {
                // Check if we are connected and abort if not.
                if (!m_managedClient.Connected())
                {
                    // Not connected: the action never runs and the caller gets false.
                    return false;
                }

                lock (m_managedClient.ClientLock)
                {
                    try
                    {
                        action(m_managedClient.Client);
                    }
                    catch (Exception e)
                    {
                        // Exception - drop out of the try and lock and run in-lock return
                        HandleExceptionAccessingService(e, action);
                        // Any exception from the action is logged and turned into false, never
                        // rethrown.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For executing a function on the service.
        /// </summary>
        /// <typeparam name="TResult">The result type of the function to execute.</typeparam>
        /// <param name="func">The function to perform with the service.</param>
        /// <returns>Default of TResult if the operation wasn't performed.</returns>
        TResult IAccessesService<TService>.AccessService<TResult>(Func<TService, TResult> func)
        {
            lock (m_managedClient)
            {
                // Check if we are connected and abort if not.
                if (!m_managedClient.Connected())
                {
                    // Not connected gives default(TResult), which the caller cannot tell apart
                    // from a real default result.
                    return default(TResult);
                }

                lock (m_managedClient.ClientLock)
                {
                    try
                    {
                        return func(m_managedClient.Client);
                    }
                    catch (Exception e)
                    {
                        // Exception - drop out of the try and lock and run in-lock return
                        HandleExceptionAccessingService(e, func);
                        return default(TResult);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Provides a mechanism to access a service in a way forcing us to get the lock and check the service is up.
    /// It guarantees these two things, as long as the managed client does the locking discipline and always does release on exception.
    /// </summary>
    /// <typeparam name="TService">The service type.</typeparam>
    /// <typeparam name="TServiceCallback">The service callback type.</typeparam>
    public sealed class ManagedClientServiceAccessor<TService, TServiceCallback> : ManagedClientServiceAccessor, IAccessesService<TService> where TService : class, IKeepAlive where TServiceCallback : class
    {
        #region Fields and Properties

        /// <summary>
        /// The client we are serving to.
        /// </summary>
        private readonly ConnectedDuplexManagedClient<TService, TServiceCallback> m_managedClient;
        #endregion

        #region Ctor

        /// <summary>
        /// Maps the accesser to the client.
        /// </summary>
        /// <param name="managedClient">The client to access.</param>
        public ManagedClientServiceAccessor(ConnectedDuplexManagedClient<TService, TServiceCallback> managedClient)
        {
            m_managedClient = managedClient;
        }
        #endregion

        #region IAccessesService implementation

        /// <summary>
        /// For executing an action on the service.
        /// </summary>
        /// <param name="action">The action to perform with the service.</param>
        /// <returns>False if the operation as not performed.</returns>
        bool IAccessesService<TService>.AccessService(Action<TService> action)
        {
            // Takes the client object's lock, then the client lock, always in that order.
            lock (m_managedClient)
            {
                // Check if we are connected and abort if not.
                if (!m_managedClient.Connected())
                {
                    return false;
                }

                // The connected check and the call happen under the same outer lock, so the client
                // cannot be swapped in between.
                lock (m_managedClient.ClientLock)
                {
                    try
                    {
                        action(m_managedClient.Client);
                    }
                    catch (Exception e)
                    {
                        // Exception - drop out of the try and lock and run in-lock return
                        HandleExceptionAccessingService(e, action);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For executing a function on the service.
        /// </summary>
        /// <typeparam name="TResult">The result type of the function to execute.</typeparam>
        /// <param name="func">The function to perform with the service.</param>
        /// <returns>Default of TResult if the operation wasn't performed.</returns>
        TResult IAccessesService<TService>.AccessService<TResult>(Func<TService, TResult> func)
        {
            lock (m_managedClient)
            {
                // Check if we are connected and abort if not.
                if (!m_managedClient.Connected())
                {
                    // Not connected gives default(TResult), which the caller cannot tell apart
                    // from a real default result.
                    return default(TResult);
                }

                lock (m_managedClient.ClientLock)
                {
                    try
                    {
                        return func(m_managedClient.Client);
                    }
                    catch (Exception e)
                    {
                        // Exception - drop out of the try and lock and run in-lock return
                        HandleExceptionAccessingService(e, func);
                        return default(TResult);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Shared base so both accessor types log failures the same way.
    /// </summary>
    public abstract class ManagedClientServiceAccessor
    {
        public static readonly TraceSource TraceSource = new SeverityTraceSource("NetworkConnectedClientManagerLib.ManagedClientServiceAccessor");

        /// <summary>
        /// Timeouts are logged as warnings with the message only; anything else is an error with
        /// the full exception. The context is the delegate that failed.
        /// </summary>
        protected void HandleExceptionAccessingService(Exception exception, object context)
        {
            var timeoutException = exception as TimeoutException;
            if (timeoutException != null)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Timed out on {0}: {1}.", context ?? "[no context]", timeoutException.Message);
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Error, 0, "Exception on {0}: {1}", context ?? "[no context]", exception);
        }
    }
}
