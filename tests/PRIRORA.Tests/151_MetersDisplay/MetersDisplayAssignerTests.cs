using System;
using MetersDisplay;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MetersDisplay
{
    /// <summary>
    /// The meters display's own assigner, in a domain of its own (a process has one assigner).
    /// </summary>
    public sealed class MetersDisplayAssignerScenarios : MarshalByRefObject
    {
        private sealed class LoopbackProvider : IHostNetworkInfoProvider
        {
            public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args) => "127.0.0.1";
        }

        private static readonly Lazy<MetersDisplayAssignerScenarios> s_remote = new Lazy<MetersDisplayAssignerScenarios>(() =>
        {
            var domain = AppDomain.CreateDomain("151 meters display assigner", null, AppDomain.CurrentDomain.SetupInformation);
            return (MetersDisplayAssignerScenarios)domain.CreateInstanceAndUnwrap(typeof(MetersDisplayAssignerScenarios).Assembly.FullName, typeof(MetersDisplayAssignerScenarios).FullName);
        });

        public static MetersDisplayAssignerScenarios Remote => s_remote.Value;

        public MetersDisplayAssignerScenarios()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(new LoopbackProvider());
            }
            GC.KeepAlive(new MetersDisplayAssigner());
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Assigns a new local control to a function at the location; says whether it got assigned.
        /// </summary>
        public bool AssignLocalControlToFunctionAt(AssignerFunctionLocation location)
        {
            var control = new EventAssignerControl("Button.151", AssignerRegularity.PerConsole, 0, (int)location);
            Assigner.TheAssigner.AssignById(control, new NetworkFunctionId("Remote.151", AssignerRegularity.PerConsole, 0, 0, location));
            return control.FunctionAssigned;
        }
    }

    [Collection("HostNetwork")]
    public class MetersDisplayAssignerTests
    {
        [Fact]
        public void TheSurfacesFunctionsAreReachedThroughItsClient()
        {
            Assert.True(MetersDisplayAssignerScenarios.Remote.AssignLocalControlToFunctionAt(AssignerFunctionLocation.ControlSurface));
        }
    }
}
