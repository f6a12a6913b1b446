/*
 * Fluent helpers on Container that build a component or a remote-service connection and register
 * it, returning the container so that registrations chain. The callback overload reads its
 * callback object from the container, so that object must be registered earlier in the chain.
 */
using System;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkUIClient
{
	public static class ContainerExtensions
	{
		#region COMPONENTS

		/// <summary>
		/// The builder receives the container itself, so it can Get anything registered before this
		/// call.
		/// </summary>
		public static Container RegisterComponent<TComponent>(this Container components, Func<Container, TComponent> componentBuilder) where TComponent : class
		{
			return components.Register(componentBuilder(components));
		}

		#endregion



		#region SERVICES

		public static Container ConnectToService<TService>(this Container components) where TService : class, IKeepAlive
		{
			return components.Register<IAccessesService<TService>>(ServiceConnector.ConfigureConnectionToRemoteService<TService>());
		}

		public static Container ConnectToService<TService, TCallback, TCallbackImplementation>(this Container components) where TService : class, ISubscribesServiceCallbacks, IKeepAlive where TCallback : class where TCallbackImplementation : ServiceCallback<TService>, TCallback
		{
			return components.Register<IAccessesService<TService>>(ServiceConnector.ConfigureConnectionToRemoteService<TService, TCallback, TCallbackImplementation>(components.Get<TCallbackImplementation>()));
		}

		#endregion
	}
}
