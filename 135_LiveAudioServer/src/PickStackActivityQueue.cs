/*
 * Holds the audio server's entry point, its client start-up hooks and the naming of MADI port
 * route points. Main hands its arguments to a BitmapServiceActivityQueue, called through the
 * TempestConsoleApp type. ServerClientInit supplies the named load order. After start-up it
 * creates the server's assigner functions, follows command-mode changes and starts the background
 * checker. MadiPortsController takes each primary MADI port driver and registers a names server.
 * In that server every routable input and output gets a 1-based number, scoped by the port's host
 * and position.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer {
    internal class Program { private static readonly BitmapServiceActivityQueue App = 
    new BitmapServiceActivityQueue();

    private static void Main(String[] args) { ((TempestConsoleApp)Program.App).Main(args); }
    }
    internal class ServerClientInit : ClientInit {

        public ServerClientInit(ComponentType componentType)
            : base(componentType, ClientLocation.WithinServerApp) { }

        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list does not
        /// alter what later reads return.
        /// </summary>
        public override List<String> LoadOrderList { get {
            return new[] {
                    "LegacyBeforeLoad",

                    "InteropDisables",
                    "Misc",
                    "Monitoring",
                    "DawControl",
                    "PathProcessing",
                    "Matrices",
                    "MuteGroup",
                    "Fader",
                    "ProductionAutomation",
                    "AfvControl",
                    "DynamicAutomation",
                    "Meter",
                    "Project Snapshot",
                    "Changes Snapshot",
                    "Cue#",
                    "Cue List",
                    "Event List",
                    "IO Configuration",
                    "Routes",
                    "Solo",
                    "PanningSetup",
                    "OSC Devices Settings",
                    "Recorder Routing",
                    "LegacyLoadOnly"
                }.ToList();
        }}

        public override void DoLateInitTasks(Client client) {

            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();

            client.CommandModeChanged += OnCommandModeChanged;

            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        /// <summary>
        /// Entering BusyLoadingOrClearing turns the assigner's input timeout off. Only a move from
        /// that mode straight to Idle turns it back on, after a delay, so going from
        /// BusyLoadingOrClearing to any other mode leaves it off. Both branches assume
        /// Assigner.TheAssigner is a ConnectedAssigner, since the cast throws otherwise.
        /// </summary>
        private static void OnCommandModeChanged(Object sender, CommandModeChangedEventArgs e) {
            if(e.NewMode == CommandMode.BusyLoadingOrClearing) {
                ((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
            } else if(e.OldMode == CommandMode.BusyLoadingOrClearing && e.NewMode == CommandMode.Idle) {
                ((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
            }
        }
    }
    /// <summary>
    /// RegisterPortRoutes is private, and within this class it is called only through the nested
    /// MadiPortsController.
    /// </summary>
    internal static class MadiPortRouteNaming { private static void RegisterPortRoutes(MainDspCorePrimaryMadiPortDriver portDriver) {

        PriroraAssert.Assert(portDriver != null, "targetPortDriver is null");

        var context = new MadiPortDomainContext(portDriver);
        var madiConnector = portDriver.MadiPortNetDomains.MadiConnector;
        var inputs = madiConnector.AllRoutableInputs;
        var outputs = madiConnector.AllRoutableOutputs;

        // Both sequences number route points from 1 by position, so the third input becomes point
        // 3, matching the numbers registered in the loops below.
        var namesServer = new RoutedDomainNamesServer(context , inputs.Select((input , index) => NamedRoutePoint.BuildFromRoutable(input , index + 1)) , outputs.Select((output , index) => NamedRoutePoint.BuildFromRoutable(output , index + 1)) , null);

        var inputIndex = 1;
        foreach (var input in inputs) {
            namesServer.RegisterRoutingSource(input, inputIndex++);
        }

        // The counter is reset and reused, so outputs are numbered from 1 regardless of the
        // inputs; with 64 inputs, the first output is still 1.
        inputIndex = 1;
        foreach (var output in outputs) {
            namesServer.RegisterRoutingDest(output, inputIndex++);
        }
    }

        public sealed class MadiPortsController : IControlsMadiPorts {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver) {

                // A nested class may call the enclosing class's private static method, which is
                // how ports reach RegisterPortRoutes.
                RegisterPortRoutes(portDriver);
            }
        }

        private class MadiPortDomainContext : RoutedDomainNamesServer.IContext {

            private readonly AssignerRegularity regularity;
            private readonly Int32 hostNumber;
            private readonly Int32 portNumber;

            public MadiPortDomainContext(MadiPortDriver madiPortDriver) {

                PriroraAssert.Assert(madiPortDriver != null, "madiPortDriver is null");

                regularity = madiPortDriver.Host.Regularity;
                // Zero-based indexes become 1-based numbers: Host.Index 0 and IndexOnHost 2 give
                // host 1, port 3.
                hostNumber = madiPortDriver.Host.Index + 1;
                portNumber = madiPortDriver.IndexOnHost + 1;
            }

            /// <summary>
            /// Yields an empty sequence, so a port's names server has no subordinate servers.
            /// </summary>
            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves { get { yield break; } }

            /// <summary>
            /// Name "Out" with number 5 gives the id "Out 5" under the driver's regularity, host
            /// number and port number.
            /// </summary>
            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(String name, Int32 number) => new FunctionId(name + " " + number.ToString(), regularity, hostNumber, portNumber);
        }
    }
}
