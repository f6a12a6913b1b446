namespace PRIRORA.SolraLor.Remote
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using Utils;

    /// <summary>
    /// Defines a set of extension methods which allow consumers to use <see cref="Imports"/> components
    /// without needing to manipulate the components which may not exist at the time
    /// this code is executed.
    /// </summary>
    public static class ImportsExtensions
    {
        /// <summary>
        /// Uses an imported component of type <typeparamref name="TComponent"/>.
        /// </summary>
        /// <typeparam name="TComponent">
        /// The type of component to use.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="componentUsageDelegate">
        /// A <see cref="Action{TComponentType}"/> delegate capable of using the component; if the components
        /// are not available at the time this method is invoked, the delegate is not invoked.
        /// </param>
        [DebuggerNonUserCode]
        public static void UseComponent<TComponent>(this Imports imports, Action<TComponent> componentUsageDelegate)
            where TComponent : class
        {
            imports.Call(
                components =>
                    {
                        componentUsageDelegate(components.DisconnectAspect<TComponent>());
                    });
        }

        /// <summary>
        /// Uses an imported component of type <typeparamref name="TComponent"/>.
        /// </summary>
        /// <typeparam name="TComponent">
        /// The type of component to use.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// The type of result produced after the component is used.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="componentUsageDelegate">
        /// A <see cref="Func{TComponent, TResult}"/> delegate capable of using the component and returning a value.
        /// </param>
        /// <returns>
        /// The result returned by <paramref name="componentUsageDelegate"/> if the component exists; otherwise,
        /// the default value for the type <typeparamref name="TResult"/>.
        /// </returns>
        /// <remarks>
        /// Only an already-imported component can be used here; the usage delegate cannot be invoked at some
        /// later time because doing so would result in this method needing to return different result values
        /// at different times. If the component hasn't been imported yet, this method will return the default
        /// value for type <typeparamref name="TResult"/>, without invoking the usage delegate at a later time.
        /// </remarks>
        [DebuggerNonUserCode]
        public static TResult UseComponent<TComponent, TResult>(
            this Imports imports, Func<TComponent, TResult> componentUsageDelegate)
            where TComponent : class
        {
            TResult result = default(TResult);

            if (imports.Call(components => result = componentUsageDelegate(components.DisconnectAspect<TComponent>())))
            {
                return result;
            }

            return default(TResult);
        }

        /// <summary>
        /// Asynchronously uses an imported component of type <typeparamref name="TComponent"/>.
        /// </summary>
        /// <typeparam name="TComponent">
        /// The type of component to use.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="componentUsageDelegate">
        /// A <see cref="Action{TComponentType}"/> delegate capable of using the component; if the component
        /// is not available at the time this method is invoked, the component will be passed to
        /// <paramref name="componentUsageDelegate"/> when it is available.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> providing the operational status of the operation executed asynchronously.
        /// </returns>
        [DebuggerNonUserCode]
        public static Task UseComponentAsync<TComponent>(this Imports imports, Action<TComponent> componentUsageDelegate)
            where TComponent : class
        {
            return Task.Factory.StartNew(
                () =>
                    {
                        return imports.CallWhenReady(
                            components =>
                                {
                                    componentUsageDelegate(components.DisconnectAspect<TComponent>());
                                });
                    });
        }

        /// <summary>
        /// Access a remote service with an object of type <see cref="PaneSetServerLayout{TService}"/>.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of the service to access.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="serviceAccessDelegate">
        /// A <see cref="Action{T}"/> delegate capable of using the service; if the components
        /// are not available at the time this method is invoked, the delegate is not invoked.
        /// </param>
        [DebuggerNonUserCode]
        public static void AccessService<TService>(this Imports imports, Action<TService> serviceAccessDelegate)
            where TService : class
        {
            imports.Call(
                components =>
                    {
                        components.DisconnectAspect<PaneSetServerLayout<TService>>().EnablePane(
                            serviceAccessDelegate);
                    });
        }

        /// <summary>
        /// Access a remote service with an object of type <see cref="PaneSetServerLayout{TService}"/>.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of the service to access.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// The type of the value returned by the service accessed.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="serviceAccessDelegate">
        /// A <see cref="Func{TService, TResult}"/> delegate capable of using the service and returning
        /// a value derived from the service.
        /// </param>
        /// <returns>
        /// The value returned by <paramref name="serviceAccessDelegate"/> if the service is available; otherwise,
        /// the default value for type <typeparamref name="TResult"/>.
        /// </returns>
        [DebuggerNonUserCode]
        public static TResult AccessService<TService, TResult>(this Imports imports,
            Func<TService, TResult> serviceAccessDelegate) where TService : class
        {
            TResult result = default(TResult);

            if (
                !imports.Call(
                    components =>
                    {
                        components.DisconnectAspect<PaneSetServerLayout<TService>>()
                            .EnablePane<TResult>(service => result = serviceAccessDelegate(service));
                    }))
            {
                return default(TResult);
            }

            return result;
        }

        /// <summary>
        /// Asynchronously accesses a remote service.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of the service to access.
        /// </typeparam>
        /// <param name="imports">
        /// The <see cref="Imports"/> object through which this request may be performed.
        /// </param>
        /// <param name="serviceAccessDelegate">
        /// A <see cref="Action{T}"/> delegate capable of using the service; if the service
        /// is not available at the time this method is invoked, the service will be passed to
        /// <paramref name="serviceAccessDelegate"/> when it is available.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> providing the operational status of the operation executed asynchronously.
        /// </returns>
        [DebuggerNonUserCode]
        public static Task AccessServiceAsync<TService>(this Imports imports, Action<TService> serviceAccessDelegate)
            where TService : class
        {
            return Task.Factory.StartNew(
                () =>
                    {
                        return imports.CallWhenReady(
                            components =>
                                {
                                    components.DisconnectAspect<PaneSetServerLayout<TService>>().EnablePane(
                                        serviceAccessDelegate);
                                });
                    });
        }
    }
}
