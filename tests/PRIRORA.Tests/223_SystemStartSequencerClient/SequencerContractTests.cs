using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.SystemStartSequencerService;
using Xunit;

namespace PRIRORA.Tests.SystemStartSequencerClientLib
{
    /// <summary>
    /// A supervisor that answers a ping with the progress of its applications, over the duplex
    /// contract, and keeps the launch arguments it is asked to start an app with.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class FakeSequencer : ISystemStartSequencer
    {
        public volatile List<CommandLineArgAndActionPair> LaunchArgs;

        public void Ping(string appId, bool is64BitProcess)
        {
            OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>().DetailedProgress(
                new DetailedProgressEventArgs(new Dictionary<string, Progress> { { appId, new Progress(ProgressStatus.Finished, 100) } }));
        }

        public void StartApp(string requestingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs) { LaunchArgs = launchArgs; }
        public void PingGui(string appId) { }
        public void StartProgress(string appId, bool is64BitProcess, int percent) { }
        public void CloseProgress(string appId, bool is64BitProcess, int percent) { }
        public void FlagError(string appId, string ex) { }
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint) { }
        public void RequestLocalEndpoints(string appId) { }
        public void AddConnectedRemoteClient(string ipAddress, int slot) { }
        public void RemoveConnectedRemoteClient(string ipAddress) { }
        public void RequestCompleteStackDump() { }
        public void RequestRestart(string appId, string reason) { }
        public void RequestGcDump(string appId) { }
        public void RequestFullMemoryDump(string appId) { }
        public void ResetWindowAttributes(string requestingAppId, string targetedAppId) { }
        public void StopApp(string requestingAppId, string appIdToStop) { }
        public void BringAppToFront(string requestingAppId, string appIdToBringToFront) { }
        public void ModifyAppCommandLineArg(string requestingAppId, string appId, string commandLineArg, CommandLineArgAction commandLineArgAction) { }
        public void InformStackDumping(string appId, bool isStackDumping) { }
        public void RequestExit(bool isRemote) { }
        public void RequestExitAndShutdown(bool isRemote) { }
    }

    [Collection("HostNetwork")]
    public class SequencerContractTests
    {
        [Fact]
        public void TheSequencersProgressAndTheAppsRequestsCrossTheDuplexContract()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri($"net.tcp://127.0.0.1:{port}/SSS");
            var sequencer = new FakeSequencer();
            var host = new ServiceHost(sequencer);
            host.AddServiceEndpoint(typeof(ISystemStartSequencer), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            var factory = new DuplexChannelFactory<ISystemStartSequencer>(new InstanceContext(Sss.Callback), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
            DetailedProgressEventArgs received = null;
            EventHandler<DetailedProgressEventArgs> handler = (s, e) => received = e;
            Sss.Client.DetailedProgressReceived += handler;
            try
            {
                // Mono's net.tcp listener now and then misses a new connection: a channel whose calls
                // don't arrive is given up and another one made.
                for (int attempt = 0; attempt < 3 && received == null; attempt++)
                {
                    ISystemStartSequencer channel = factory.CreateChannel();
                    channel.StartApp("Test.SssClient", "CLive.Recorder",
                        new List<CommandLineArgAndActionPair> { new CommandLineArgAndActionPair { Arg = "-ssss", Action = CommandLineArgAction.Remove } });
                    channel.Ping("Test.SssClient", true);
                    Sss.WaitFor(() => received != null);
                }

                Assert.NotNull(received);
                Assert.Equal(ProgressStatus.Finished, received.Progresses["Test.SssClient"].Status);
                Assert.Equal(100, received.Progresses["Test.SssClient"].Percent);
                Assert.True(Sss.WaitFor(() => sequencer.LaunchArgs != null));
                Assert.Equal("-ssss", sequencer.LaunchArgs[0].Arg);
                Assert.Equal(CommandLineArgAction.Remove, sequencer.LaunchArgs[0].Action);
            }
            finally
            {
                Sss.Client.DetailedProgressReceived -= handler;
                factory.Abort();
                host.Abort();
            }
        }
    }
}
