/*
 * Extension methods run a caller's delegate against a component taken from a
 * WindowCollectionRegistryTree's component set, either the TImplementation itself or a
 * DomainAttributeStubLoader wrapping it. The synchronous forms go through InsertPane, so they act
 * only if the components are already set and otherwise drop the delegate. The Task forms call
 * LoadControl inside Task.Factory.StartNew, so a delegate given before the components exist is
 * queued and runs when UnregisterEditor sets them. Return-value forms capture the result in a
 * closure and fall back to default(TReturn).
 */
namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using PRIRORA.UtilsLib;

    using Utils;

    // ReSharper disable once InconsistentNaming
    public static class ImageServiceRegistryTree
    {
        #region UseComponent

        [DebuggerNonUserCode]
        public static void ConnectWindow<TImplementation>(this WindowCollectionRegistryTree imports, Action<TImplementation> action)
            where TImplementation : class
        {
            // If the components are not set yet, InsertPane returns false and this action is never
            // run; nothing is queued for later.
            imports.InsertPane(
                importedComponents =>
                {
                    TImplementation implementation = importedComponents.LoadControl<TImplementation>();
                    action(implementation);
                });
        }

        [DebuggerNonUserCode]
        public static TReturn ConnectWindow<TImplementation, TReturn>(
            this WindowCollectionRegistryTree imports,
            Func<TImplementation, TReturn> func)
        where TImplementation : class
        {
            // Captured by the lambda below; InsertPane invokes the lambda before it returns, so on
            // success result already holds the value from func.
            TReturn result = default(TReturn);

            if (!imports.InsertPane(importedComponents =>
            {
                TImplementation implementation = importedComponents.LoadControl<TImplementation>();
                result = func(implementation);
            }))
            {
                // The components were not set, so func never ran; the caller gets
                // default(TReturn), such as null or 0.
                return default(TReturn);
            }

            return result;
        }

        [DebuggerNonUserCode]
        public static Task TestStream<TImplementation>(this WindowCollectionRegistryTree imports, Action<TImplementation> action) where TImplementation : class
        {
            // The task completes once the action has run or been queued; when the components are
            // not set, LoadControl only adds it to the pending actions, so a finished task does
            // not mean the action has run.
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        StoreEventArgsStubLoader.SplitStore("PRIRORA.RemotingFramework.ImportsExtensions.UseComponentAsync<TComponent>");
                        imports.LoadControl(
                            importedComponents =>
                            {
                                TImplementation implementation = importedComponents.LoadControl<TImplementation>();
                                action(implementation);
                            });
                    }
#pragma warning disable 168
                    catch (Exception e)
#pragma warning restore 168
                    {
                        // Exceptions from resolving or running the action are swallowed unless
                        // this process flag is set, in which case the rethrow faults the returned
                        // task.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Paired with the SplitStore call above, so it runs after success, after a
                        // swallowed exception and after a rethrow.
                        StoreEventArgsStubLoader.DisconnectDialog();
                    }
                });
        }

        #endregion

        #region AccessService

        [DebuggerNonUserCode]
        public static void DetachBookmark<TImplementation>(this WindowCollectionRegistryTree imports, Action<TImplementation> action)
            where TImplementation : class
        {
            imports.InsertPane(
                importedComponents =>
                {
                    // Unlike the UseComponent forms, the service is reached through its accessor,
                    // and the accessor's ConnectWindow decides how action receives the
                    // TImplementation.
                    DomainAttributeStubLoader<TImplementation> accessor = importedComponents.LoadControl<DomainAttributeStubLoader<TImplementation>>();
                    accessor.ConnectWindow(action);
                });
        }

        [DebuggerNonUserCode]
        public static TReturn DetachBookmark<TImplementation, TReturn>(
            this WindowCollectionRegistryTree imports,
            Func<TImplementation, TReturn> func)
            where TImplementation : class
        {
            TReturn result = default(TReturn);
            if (!imports.InsertPane(
                    importedComponents =>
                    {
                        DomainAttributeStubLoader<TImplementation> accessor = importedComponents.LoadControl<DomainAttributeStubLoader<TImplementation>>();
                        // result holds whatever this lambda has assigned by the time ConnectWindow
                        // returns; if the accessor never invokes it, default(TReturn) is returned
                        // even though InsertPane succeeded.
                        accessor.ConnectWindow<TReturn>(implementation => result = func(implementation));
                    }))
            {
                return default(TReturn);
            }

            return result;
        }

        [DebuggerNonUserCode]
        public static Task JoinAspect<TImplementation>(this WindowCollectionRegistryTree imports, Action<TImplementation> action) where TImplementation : class
        {
            // Follows the same task, exception and bracketing pattern as TestStream, but resolves
            // the accessor instead of the implementation.
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        StoreEventArgsStubLoader.SplitStore("PRIRORA.RemotingFramework.ImportsExtensions.AccessServiceAsync<TService>");
                        imports.LoadControl(
                            importedComponents =>
                            {
                                DomainAttributeStubLoader<TImplementation> accessor = importedComponents.LoadControl<DomainAttributeStubLoader<TImplementation>>();
                                accessor.ConnectWindow(action);
                            });
                    }
#pragma warning disable 168
                    catch (Exception e)
#pragma warning restore 168
                    {
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        StoreEventArgsStubLoader.DisconnectDialog();
                    }
                });
        }

        #endregion
    }
}
