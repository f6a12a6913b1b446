using System;
using System.Diagnostics;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using Routing.ViewModels;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    public class AssemblyServerLayoutTests
    {
        public interface IUnhostedService
        {
        }

        private sealed class ServiceLayout : AssemblyServerLayout
        {
            protected override TraceSource Trace
            {
                get { return new TraceSource("AssemblyServerLayoutTests"); }
            }

            public static TService Resolve<TService>() where TService : class
            {
                return SortContext<TService, object>(null);
            }
        }

        private sealed class LoopbackProvider : IHostNetworkInfoProvider
        {
            public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args) => "127.0.0.1";
        }

        [Fact]
        public void AServiceThatNoEndpointOffersIsNeverReturnedAsNull()
        {
            // Another test's provider, if one is in place, is left alone.
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(new LoopbackProvider());
            }

            Assert.Throws<InvalidOperationException>(() => ServiceLayout.Resolve<IUnhostedService>());
        }
    }
}
