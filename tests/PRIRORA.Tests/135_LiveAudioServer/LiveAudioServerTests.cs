using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using LiveAudioServer;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    public class LiveAudioServerTests
    {
        /// <summary>
        /// Route names are shortened flag by flag: dots to spaces, "(Compensated)" to "(Comp)", and a
        /// trailing " M" dropped; a flag that is not set leaves its part of the name alone.
        /// </summary>
        [Fact]
        public void RouteNamesAreShortenedByTheNameOptionsGiven()
        {
            var all = NameOptions.HideDotsInNames | NameOptions.HideLatencyCompensationInfo | NameOptions.HideDanteDeviceMarker;
            Assert.Equal("Ch 1 (Comp)", "Ch.1 (Compensated) M".ApplyNameOptions(all));
            Assert.Equal("Ch.1 (Comp) M", "Ch.1 (Compensated) M".ApplyNameOptions(NameOptions.HideLatencyCompensationInfo));
        }

        /// <summary>
        /// A Live Recorder's settings become Generic MADI settings; applying them hands the recorder
        /// number and rehearse state to the legacy applier, and only when both values are present.
        /// </summary>
        [Fact]
        public void LiveRecorderSettingsConvertToGenericMadiAndApplyOnlyWhenComplete()
        {
            var applied = new List<string>();
            IConvertsDeviceSettings converter = new ActivityTokenActivityQueue((number, rehearse, regularity, regular, index) =>
                applied.Add(number + " " + rehearse + " " + regular + " " + index));

            var converted = converter.ConvertDeviceSettings(new LiveRecorderSettings { RecorderNumber = 3, RehearseModeEngaged = true });
            Assert.IsType<GenericMadiDeviceSettings>(converted);
            Assert.Equal("Generic MADI", converted.Classification.Name);

            converter.ApplyDeviceSettings(new LiveRecorderSettings { RecorderNumber = 3 }, default(AssignerRegularity), 1, 2);
            Assert.Empty(applied);
            converter.ApplyDeviceSettings(new LiveRecorderSettings { RecorderNumber = 3, RehearseModeEngaged = true }, default(AssignerRegularity), 1, 2);
            Assert.Equal(new[] { "3 True 1 2" }, applied);
        }

        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        /// <summary>
        /// The part exported for the Dante virtual tie lines gives the registered local host's id
        /// with port 22 (the engine's control port). When no local host is registered the test
        /// registers one and takes it away again.
        /// </summary>
        [Fact]
        public void TheDanteVirtualTieLinesAddressIsTheLocalHostAtTheEngineControlPort()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var registered = manager.LocalHostProvider;
            if (registered == null)
                manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = new Host(new HostID(0x135), "Here") });
            try
            {
                var provider = typeof(NameOptions).Assembly.GetType("LiveAudioServer.DanteVirtualTieLinesAddressProvider");
                using (var container = new CompositionContainer(new TypeCatalog(provider)))
                {
                    var address = container.GetExportedValue<IProvidesDanteVirtualTieLinesAddress>().DanteVirtualTieLinesAddress;

                    Assert.Equal(manager.LocalHostProvider.LocalHost.Address.HostID, address.HostID);
                    Assert.Equal(22, address.SubHost);
                }
            }
            finally
            {
                if (registered == null)
                    typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, null);
            }
        }

        /// <summary>
        /// A legacy LDE group's rehearse mode state LED that is On is kept as rehearse engaged, waiting for the
        /// recorder number; Off, the default state, is ignored.
        /// </summary>
        [Fact]
        public void ALegacyRehearseModeStateLedOnIsKeptAsEngagedAndOffIsIgnored()
        {
            var handler = typeof(NameOptions).Assembly.GetType("LiveAudioServer.FormDictionaryActivityQueue", true);
            var valuesField = handler.GetField("s_legacyLdeGroupRehearseModeValues", BindingFlags.NonPublic | BindingFlags.Static);
            var onStateChanged = handler.GetMethod("OnRehearseModeStateChanged", BindingFlags.NonPublic | BindingFlags.Static);
            var state = valuesField.FieldType.GetProperty("RehearseModeState");
            object valuesBefore = valuesField.GetValue(null);
            try
            {
                object values = Activator.CreateInstance(valuesField.FieldType, true);
                valuesField.SetValue(null, values);

                onStateChanged.Invoke(null, new object[] { null, LedValueEventArgs.Off });
                Assert.Null(state.GetValue(values));
                onStateChanged.Invoke(null, new object[] { null, LedValueEventArgs.On });
                Assert.Equal(true, state.GetValue(values));
            }
            finally
            {
                valuesField.SetValue(null, valuesBefore);
            }
        }

    }
}
