using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.LiveDanteExpansion.ViewModels;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The Dante I/O setup (193's DanteIoSetupViewModel): its edit selection and edit mode, and the
    /// Live Dante Expansion handler it registers. Building the setup registers every device handler in the
    /// process-wide container, hooks the connectivity singleton and takes the device monitor's control; all are put back
    /// afterwards.
    /// </summary>
    [Collection("Console")]
    public class DanteIoSetupTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        public DanteIoSetupTests()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
        }

        [Fact]
        public void TheSetupTracksTheEditedConfigurationsAndRaisesEditModeOnlyOnAChange()
        {
            var handlers = (IDictionary)typeof(ClassificationHandlerContainer).GetField("handlers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ClassificationHandlerContainer.Instance);
            var registered = handlers.Keys.Cast<object>().ToList();
            var connectionChanged = typeof(Connectivity).GetField("_activeConnectionChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            var connectionHandlers = connectionChanged.GetValue(Singleton<Connectivity>.Instance);
            // The setup's device monitor takes the one "PerRemoteIODevice" control; another test's monitor is set aside.
            var controls = (Dictionary<ulong, AssignerControl>)typeof(Assigner).GetField("_localControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Assigner.TheAssigner);
            var earlier = controls.Where(control => control.Value.Id.Name == "PerRemoteIODevice").ToList();
            foreach (var control in earlier)
                controls.Remove(control.Key);
            DanteIoSetupViewModel setup = null;
            try
            {
                setup = new DanteIoSetupViewModel();
                var changed = new List<string>();
                setup.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                setup.AddEditingOfflineDevice(4);
                setup.AddEditingOfflineDevice(6);
                setup.RemoveEditingOfflineDevice(4);
                setup.IsEditMode = true;
                setup.IsEditMode = true;

                Assert.Equal(new ushort[] { 6 }, setup.EditingOfflineDevices);
                Assert.Contains("AnyBrowsedEditingOfflineDevices", changed);
                Assert.Single(changed, name => name == "IsEditMode");
                Assert.Contains(handlers.Keys.Cast<Classification>(), classification => classification.Name == "Live Dante Expansion");
            }
            finally
            {
                if (setup != null)
                {
                    var monitor = typeof(DanteIoSetupViewModel).GetField("m_classificationMonitor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(setup);
                    ((AssignerControl)typeof(IndexedDeviceClassificationsMonitor).GetField("allocatedIndicesControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor)).PrepareForDestroy();
                }
                foreach (var control in earlier)
                    controls[control.Key] = control.Value;
                foreach (var key in handlers.Keys.Cast<object>().Except(registered).ToList())
                    handlers.Remove(key);
                connectionChanged.SetValue(Singleton<Connectivity>.Instance, connectionHandlers);
            }
        }

        /// <summary>
        /// An expansion the server reports is built as the expansion's own view model, which carries the
        /// expansion's classification (so it matches the console's expansion entries), and is listed until cleared.
        /// </summary>
        [Fact]
        public void AReportedExpansionIsListedUnderItsOwnClassificationUntilCleared()
        {
            var registry = DanteDevicesRegistryViewModel.Instance;

            Assert.True(new LiveDanteExpansionClassificationHandler().HandleClassificationAtIndex(new Classification("Live Dante Expansion"), 11));
            var device = Assert.IsType<LiveDanteExpansionViewModel>(Assert.Single(registry.GetDeviceViewModelsCopy(), listed => listed.Index == 11));

            Assert.Equal("Live Dante Expansion", device.Classification.Name);
            new LiveDanteExpansionClassificationHandler().ClearDeviceAtIndex(11);
            Assert.DoesNotContain(registry.GetDeviceViewModelsCopy(), listed => listed.Index == 11);
        }
    }
}
