using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.RouterCard;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;
using RackConfiguration = PRIRORA.RouterCard.Configuration;

namespace PRIRORA.Tests.LocalIOGenericControl
{
    /// <summary>
    /// The internal I/O bootstrap component composed as the program's server bootstrap composes it (MEF, the
    /// part's assembly with 142's internal I/O driver exported). The driver and its router card host are not
    /// constructed: their constructors reach the audio engine's DSP card; they hold a router card in its rack's
    /// memory (177's test rack host) and its connector's DSP I/O bound to it, as the driver binds them.
    /// </summary>
    [Collection("Routing engine")]
    public class InternalIOBootstrapTests
    {
        private const int CardIndex = 38;

        private static T Uninitialised<T>(params object[] fields)
        {
            var value = (T)FormatterServices.GetUninitializedObject(typeof(T));
            for (int i = 0; i < fields.Length; i += 2)
                typeof(T).GetField((string)fields[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(value, fields[i + 1]);
            return value;
        }

        internal static readonly FieldInfo ViewerField = typeof(SystemSettingsViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The program registers the showfile storage items with its project client and makes its settings
        /// viewer (on the assigner) at start; returns the viewer before, which the caller puts back.
        /// </summary>
        internal static object ProgramSettings()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null) new TestAssignerForBootstrap();
            }
            if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
            }
            object viewerBefore = ViewerField.GetValue(null);
            if (viewerBefore == null) ViewerField.SetValue(null, Viewer.Value);
            return viewerBefore;
        }

        /// <summary>
        /// The settings viewer with the settings the functions read, the operating level (the DAC gain) and
        /// the sample rate (the MADI ports' sample rate), made once: their controls stay with the assigner
        /// (the whole viewer would also make the licence viewer, which 209's test makes).
        /// </summary>
        internal static readonly Lazy<SystemSettingsViewer> Viewer = new Lazy<SystemSettingsViewer>(() =>
        {
            var viewer = (SystemSettingsViewer)FormatterServices.GetUninitializedObject(typeof(SystemSettingsViewer));
            typeof(SystemSettingsViewer).GetField("m_OperatingLevelSettingViewer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer,
                new RealSettingViewer(new NetworkFunctionId("OperatingLevel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null));
            typeof(SystemSettingsViewer).GetField("m_DanteSampleRateSettingViewer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer,
                new SampleRateSettingViewer(new NetworkFunctionId("SampleRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)));
            return viewer;
        });

        private static DeviceIOCollection Collection(string typeName, ushort subHost) =>
            (DeviceIOCollection)Activator.CreateInstance(typeof(Constants).Assembly.GetType("PRIRORA.LocalIO." + typeName),
                new SubHost(new Host(new HostID(0x143038), "Console"), subHost, typeName));

        private static AssignableFunction Function(string name, int index = 0) =>
            ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(new FunctionId(name, AssignerRegularity.PerInternalIO, CardIndex + 1, index));

        [Fact]
        public void Composing_the_bootstrap_makes_each_router_cards_functions_and_route_names_under_its_card_number()
        {
            object viewerBefore = ProgramSettings();

            // The device environment holds the DSP signal router, which the route names follow.
            RoutingFixture.Router.RouteStreamer.ToString();
            FieldInfo environmentField = typeof(DeviceEnvironment).GetField("theInstance", BindingFlags.NonPublic | BindingFlags.Static);
            object environmentBefore = environmentField.GetValue(null);
            var environment = (DeviceEnvironment)FormatterServices.GetUninitializedObject(typeof(DeviceEnvironment));
            var services = new Container();
            services.Register<DspSignalRouter>(DspSignalRouter.Instance);
            services.Register<DspIoRegistry>(DspIoRegistry.Instance);
            typeof(DeviceEnvironment).GetField("services", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(environment, services);
            environmentField.SetValue(null, environment);
            var handlers = (List<IHandlesDspRouteNameChanges>)typeof(DspRouteNamesChangeNotifier)
                .GetField("s_dspRouteNameChangesHandlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<IHandlesDspRouteNameChanges> handlersBefore = handlers.ToList();

            var rate = new TestSampleRateStatus();
            rate.Set(SampleRate.Rate48000);
            var dspCard = new TestDspCard();
            MadiConnector connector = MadiConnector.CreateRange(new[] { 60 }, new[] { 0 }, new[] { 0 }, rate, dspCard, dspCard)[0];
            var range = new ConnectorDspIORange(environment, connector);
            using (var host = new TestRackHost())
            {
                // The internal router card's configuration: one card of 16 ADCs and DACs and 8 RENSAVIA inputs and outputs.
                Card041 card = host.Build(new RackConfiguration(new PRIRORA.IOCard.Configuration(PRIRORA.IOCard.Variant.V023)
                {
                    NumAdcs = 16,
                    NumRensaviaInputs = 8,
                    NumDacs = 16,
                    NumRensaviaOutputs = 8
                }));
                // The card's I/O on the driver's collections, as the driver builds it.
                using (var analogue = new IoEnumerators(Collection("MonoCardIOCollection", 1)))
                    card.BuildAnalogueIO(analogue.Inputs, analogue.Outputs);
                using (var rensavia = new IoEnumerators(Collection("RensaviaCardIOCollection", 2)))
                    card.BuildRensaviaIO(rensavia.Inputs, rensavia.Outputs);
                range.BindToIOCards(card);
                try
                {
                    var routerCardHost = Uninitialised<RouterCardHost>("m_routerCardIndex", CardIndex, "m_routerCard", card, "m_dspPortSet", range);
                    var driver = Uninitialised<InternalIODriver>("m_routerCardHosts", new[] { routerCardHost });

                    var container = new CompositionContainer(new AssemblyCatalog(Assembly.Load("LocalIO.GenericControl")));
                    container.ComposeExportedValue(driver);
                    var importer = new InitComponentImporter<IServerBootstrapComponent>();
                    container.ComposeParts(importer);

                    Assert.Equal("InternalIOBootstrapComponent", Assert.Single(importer.Components).GetType().Name);
                    foreach (string name in new[] { "IsFitted", "Firmware", "IOSettings", "IOSettingsChange", "DacGain", "AdcGain1", "AdcGain16" })
                        Assert.NotNull(Function(name));
                    // Off a console the card is shown fitted.
                    Assert.Equal(LedValueEventArgs.On.LedStatus, ((LedValueEventArgs)Function("IsFitted").LastDisplayedValue).LedStatus);

                    // A route names function for each bound DSP source and destination, numbered from 1.
                    IDspSource[] sources = range.InputComponentDomainsByDspSource.Keys.ToArray();
                    IDspDest[] dests = range.OutputComponentDomainsByDspDest.Keys.ToArray();
                    Assert.NotEmpty(sources);
                    Assert.NotNull(Function(sources[0].RouteName + RoutedDomainNamesServer.FunctionNameSuffix, 1));
                    Assert.NotNull(Function(sources.Last().RouteName + RoutedDomainNamesServer.FunctionNameSuffix, sources.Length));
                    Assert.NotNull(Function(dests.Last().RouteName + RoutedDomainNamesServer.FunctionNameSuffix, dests.Length));
                }
                finally
                {
                    foreach (var source in range.InputComponentDomainsByDspSource.Keys)
                        DspIoRegistry.Instance.Sources.Deregister(source);
                    foreach (var dest in range.OutputComponentDomainsByDspDest.Keys)
                        DspIoRegistry.Instance.Dests.Deregister(dest);
                    lock (handlers)
                    {
                        handlers.RemoveAll(handler => !handlersBefore.Contains(handler));
                    }
                    environmentField.SetValue(null, environmentBefore);
                    ViewerField.SetValue(null, viewerBefore);
                }
            }
        }

        private sealed class TestAssignerForBootstrap : LocalAssigner
        {
            public TestAssignerForBootstrap() : base(100, 100) { }
        }
    }
}
