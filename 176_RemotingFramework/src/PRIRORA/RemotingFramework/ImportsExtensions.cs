using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Extension methods for imports implementations.
    /// </summary>
    public static class ImportsExtensions
    {
        /// <summary>
        /// Registers a usage delegate for a component imported with the given
        /// imports implementation. Ensures that whenever the import dependency
        /// will be satisfied, the usage delegate will be called before the
        /// dependency is released.
        /// </summary>
        /// <typeparam name="TComponent">The imported type of component</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="componentUsageDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static void UseComponent<TComponent>(this Imports imports, Action<TComponent> componentUsageDelegate)
            where TComponent : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(componentUsageDelegate != null, "componentUsageDelegate is null");

            // Call does not queue, so the delegate is dropped if imports have not been stored yet.
            imports.Call(importedComponents => componentUsageDelegate(importedComponents.Get<TComponent>()));
        }


        /// <summary>
        /// Registers a usage delegate for a component imported with the given
        /// imports implementation. Ensures that whenever the import dependency
        /// will be satisfied, the usage delegate will be called before the
        /// dependency is released. If the usage delegate has returned a value,
        /// the value will be marshalled back to the calling thread. If an
        /// exception occurs in the usage delegate, it will be rethrown from the
        /// calling thread.
        /// </summary>
        /// <typeparam name="TComponent">The imported type of component</typeparam>
        /// <typeparam name="TResult">The return type of the usage delegate</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="componentUsageDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static TResult UseComponent<TComponent, TResult>(this Imports imports, Func<TComponent, TResult> componentUsageDelegate)
            where TComponent : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(componentUsageDelegate != null, "componentUsageDelegate is null");

            var result = default(TResult);

            // The lambda writes result on this thread because Call invokes it synchronously; a
            // false return means the delegate never ran.
            if (!imports.Call(importedComponents => result = componentUsageDelegate(importedComponents.Get<TComponent>())))
            {
                // Callers cannot tell "not ready" from a delegate that returned default(TResult).
                return default(TResult);
            }

            return result;
        }

        /// <summary>
        /// Asynchronously registers a usage delegate for a component imported with the given
        /// imports implementation. Ensures that whenever the import dependency
        /// will be satisfied, the usage delegate will be called before the
        /// dependency is released. If an exception occurs in the usage delegate, it will cause the
        /// process to terminate.
        /// </summary>
        /// <typeparam name="TComponent">The imported type of component</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="componentUsageDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static Task UseComponentAsync<TComponent>(this Imports imports, Action<TComponent> componentUsageDelegate)
            where TComponent : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(componentUsageDelegate != null, "componentUsageDelegate is null");

            // CallWhenReady returns at once when imports are missing, so the delegate may run
            // later on the StoreComponents thread rather than on this pool thread.
            return Task.Run(() =>
            {
                try
                {
                    // The debug name is set here and cleared in finally, so the pool thread is not
                    // left carrying it.
                    ThreadManager.AddAndSetDebugName("PRIRORA.RemotingFramework.ImportsExtensions.UseComponentAsync<TComponent>");

                    imports.CallWhenReady(importedComponents => componentUsageDelegate(importedComponents.Get<TComponent>()));
                }
                catch (Exception)
                {
                    // This is only used for services exposed remotely. On release they need to run in production mode
                    // and terminate if any exceptions are not handled.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Rethrowing faults the returned Task; when the flag is off the exception
                        // is swallowed and the Task completes normally.
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// Registers an access delegate for a component providing a service accessor. Ensures that whenever
        /// the import dependency will be satisfied, the service will be accessible during the invocation of the
        /// access delegate.
        /// </summary>
        /// <typeparam name="TService">The imported type of service</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="serviceAccessDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static void AccessService<TService>(this Imports imports, Action<TService> serviceAccessDelegate)
            where TService : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(serviceAccessDelegate != null, "serviceAccessDelegate is null");

            // Like UseComponent, this goes through Call, so nothing happens if imports are not
            // ready yet.
            imports.Call(importedComponents => importedComponents.Get<IAccessesService<TService>>().AccessService(serviceAccessDelegate));
        }


        /// <summary>
        /// Registers a service access delegate for a component providing a service accessor. Ensures that
        /// whenever the import dependency will be satisfied, the service will be accessible during the
        /// invocation of the access delegate. If the usage delegate has returned a value,
        /// the value will be marshalled back to the calling thread. If an exception occurs in the access delegate,
        /// it will be rethrown from the calling thread.
        /// </summary>
        /// <typeparam name="TService">The imported type of service</typeparam>
        /// <typeparam name="TResult">The return type of the usage delegate</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="serviceAccessDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static TResult AccessService<TService, TResult>(this Imports imports, Func<TService, TResult> serviceAccessDelegate)
            where TService : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(serviceAccessDelegate != null, "serviceAccessDelegate is null");

            var result = default(TResult);

            // Both AccessService and the delegate must run synchronously for result to be set
            // before it is read below.
            if (!imports.Call(importedComponents => importedComponents.Get<IAccessesService<TService>>().AccessService(service => result = serviceAccessDelegate(service))))
            {
                return default(TResult);
            }

            return result;
        }

        /// <summary>
        /// Asynchronously registers a service access delegate for a component providing a service accessor. Ensures that
        /// whenever the import dependency will be satisfied, the service will be accessible during the
        /// invocation of the access delegate. If an exception occurs in the usage delegate, it will cause the
        /// process to terminate.
        /// </summary>
        /// <typeparam name="TService">The imported type of service</typeparam>
        /// <param name="imports">The imports implementation</param>
        /// <param name="serviceAccessDelegate"></param>
        [DebuggerNonUserCode]
        [SuppressMessage("NxPJLint", "NXR008:MissingDocumentationSummaryVerificationRule", Justification = "Inherits documentation")]
        public static Task AccessServiceAsync<TService>(this Imports imports, Action<TService> serviceAccessDelegate)
            where TService : class
        {
            PriroraAssert.Assert(imports != null, "imports is null");
            PriroraAssert.Assert(serviceAccessDelegate != null, "serviceAccessDelegate is null");

            return Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("PRIRORA.RemotingFramework.ImportsExtensions.AccessServiceAsync<TService>");

                    // Only exceptions raised while this call runs are caught here; a queued
                    // delegate that throws later does so inside StoreComponents.
                    imports.CallWhenReady(importedComponents => importedComponents.Get<IAccessesService<TService>>().AccessService(serviceAccessDelegate));
                }
                catch (Exception)
                {
                    // This is only used for services exposed remotely. On release they need to run in production mode
                    // and terminate if any exceptions are not handled.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }
}
