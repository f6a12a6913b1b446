using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.ScreenTopology;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.ScreenConfigurationLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The front panel's start makes the screen topology manager: it follows the console's physical model, and only
    /// the model whose screens are cloned asks for duplication.
    /// </summary>
    public class ScreenTopologyManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void OnlyTheDuplicateModelAsksForItsScreensToBeCloned()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            // The manager, the model viewer and the screen configuration are the process's own: each is put back after.
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            const BindingFlags fields = BindingFlags.NonPublic | BindingFlags.Instance;
            var managerField = typeof(ScreenTopologyManager).GetField("theManager", statics);
            var settingsField = typeof(PhysicalModelSettingViewer).GetField("sm_TheSettingsViewer", statics);
            var screensProperty = typeof(ScreenConfiguration).GetProperty("Instance");
            var managerBefore = managerField.GetValue(null);
            var settingsBefore = (PhysicalModelSettingViewer)settingsField.GetValue(null);
            var screensBefore = screensProperty.GetValue(null);
            var settings = settingsBefore ?? new PhysicalModelSettingViewer();
            var model = settings.CurrentPhysicalModelViewer;
            var viewerFields = new[]
            {
                typeof(PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl).GetField("m_lastValue", fields),
                typeof(PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl).GetField("m_ioValidity", fields),
                typeof(PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl).GetField("m_valueChanged", fields),
            };
            var viewerBefore = System.Array.ConvertAll(viewerFields, field => field.GetValue(model));
            try
            {
                new ScreenConfiguration();
                var manager = new ScreenTopologyManager();
                // What the console's physical model function shows the viewer.
                model.Prepare(new PrepareEventArgs { OutputValid = OutputValidity.OutputValid });
                model.Display(EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.DUPLICATE));

                Assert.True(manager.IsDuplicationRequired());

                model.Display(EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.L300));

                Assert.False(manager.IsDuplicationRequired());
            }
            finally
            {
                for (int i = 0; i < viewerFields.Length; i++)
                {
                    viewerFields[i].SetValue(model, viewerBefore[i]);
                }
                if (settingsBefore == null)
                {
                    model.PrepareForDestroy();
                }
                settingsField.SetValue(null, settingsBefore);
                screensProperty.GetSetMethod(true).Invoke(null, new[] { screensBefore });
                managerField.SetValue(null, managerBefore);
            }
        }
    }
}
