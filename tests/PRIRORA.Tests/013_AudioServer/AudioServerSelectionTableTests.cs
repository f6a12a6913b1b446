using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.DbSoundscape;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.OscControl.Assigner.Spacemap;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The OSC control path's table (013's SelectionTable): when a device type is set on the path's
    /// device, a DAW takes the master tracker's value into the path's send level once.
    /// </summary>
    public class AudioServerSelectionTableTests
    {
        private static readonly Assembly s_audioServer = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_items = typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The handler fields of the events the table subscribes to (their targets in the test).</summary>
        private static readonly FieldInfo[] s_eventFields =
        {
            typeof(OscDevices).GetField("OscDeviceRegistered", BindingFlags.NonPublic | BindingFlags.Instance),
            typeof(OscDeviceSettingsManager).GetField("DeviceTypeChanged", BindingFlags.NonPublic | BindingFlags.Instance),
            typeof(LisaInstanceManager).GetField("LisaDeviceAdded", BindingFlags.NonPublic | BindingFlags.Instance),
            typeof(SpacemapInstanceManager).GetField("SpacemapDeviceAdded", BindingFlags.NonPublic | BindingFlags.Instance),
            typeof(DbSoundscapeInstanceManager).GetField("DbSoundscapeDeviceAdded", BindingFlags.NonPublic | BindingFlags.Instance),
            s_audioServer.GetType("AudioServer.GenericDeviceParameterSettingsTracker", true)
                .GetField("DeviceSettingsChanged", BindingFlags.NonPublic | BindingFlags.Static),
        };

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_daw_newly_set_on_the_path_takes_the_master_tracker_and_a_device_replacing_a_daw_does_not()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            Assert.True(global::PRIRORA.Tests.OscControl.OscControlTests.s_initialised.Value);
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);
            // The start's availability functions, made on the process's assigner.
            _ = Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance;
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            object itemsBefore = s_items.GetValue(null);
            var eventTargets = new object[]
            {
                OscDevices.Instance, OscDeviceSettingsManager.Instance, Singleton<LisaInstanceManager>.Instance,
                Singleton<SpacemapInstanceManager>.Instance, Singleton<DbSoundscapeInstanceManager>.Instance, null,
            };
            var handlersBefore = new object[s_eventFields.Length];
            for (int i = 0; i < s_eventFields.Length; i++)
                handlersBefore[i] = s_eventFields[i].GetValue(eventTargets[i]);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                // The table's functions are stored in the showfile's path processing item.
                var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.PathProcessing.ToString() });
                new GenericStorageProjectItemDictionary(client);

                Type tableType = s_audioServer.GetType("AudioServer.SelectionTable", true);
                object table = Activator.CreateInstance(tableType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { AssignerRegularity.PerOscControlPath, 1 }, null);
                var tracker = new ReadonlyRealAssignerFunction("LisaMasterTracker", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsPercent, 42, 0, 100);
                var sendLevel = (RealGenericFunction)((Array)tableType.GetProperty("RealOscFunctions", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(table)).GetValue(0);
                MethodInfo typeSet = tableType.GetMethod("BuildDatabase", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo deviceType = tableType.BaseType.GetField("oscDeviceType", BindingFlags.Instance | BindingFlags.NonPublic);
                double before = sendLevel.CurrentRealValue.RealValue;

                // No device before; an L-ISA (the DAW) is set on the path's device (index 0).
                typeSet.Invoke(table, new object[] { null, new OscDeviceTypeEventArgs(0, OscDeviceType.Lisa) });
                Assert.Equal(42.0, sendLevel.CurrentRealValue.RealValue);

                // An L-ISA before; a generic device is set in its place.
                tracker.SendValue(10);
                deviceType.SetValue(table, OscDeviceType.Lisa);
                typeSet.Invoke(table, new object[] { null, new OscDeviceTypeEventArgs(0, OscDeviceType.Generic) });
                Assert.Equal(42.0, sendLevel.CurrentRealValue.RealValue);
                Assert.NotEqual(42.0, before);
            }
            finally
            {
                // The table's handlers go, so later device changes reach no table of this test.
                for (int i = 0; i < s_eventFields.Length; i++)
                    s_eventFields[i].SetValue(eventTargets[i], handlersBefore[i]);
                s_theViewer.SetValue(null, viewerBefore);
                s_items.SetValue(null, itemsBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
