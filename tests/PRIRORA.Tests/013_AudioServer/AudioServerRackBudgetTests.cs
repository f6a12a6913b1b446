using System;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.LocalIOGenericControl;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack's DSP budget (MemoryToken): a cost is given as a percentage of the current model's total
    /// effects resource at the current sample rate, which the DSP contracts file gives (L500 at 48 kHz: 20).
    /// </summary>
    [Collection("Console")]
    public class AudioServerRackBudgetTests
    {
        [Fact]
        public void A_cost_is_a_percentage_of_the_current_models_effects_budget()
        {
            _ = ConsoleModelViewer.Made;
            var systemModel = Singleton<SystemModel>.Instance;
            Model original = systemModel.CurrentModel;
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                systemModel.SetModel(Model.L500);
                // The capabilities viewer takes the model through the assigner; wait until it shows the one set.
                var capabilities = PRIRORA.RalneRen.Platform.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer;
                for (int i = 0; i < 100 && capabilities.CurrentModel.GetValue() != Model.L500; i++)
                    System.Threading.Thread.Sleep(20);

                Type memoryToken = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.MemoryToken", true);
                Assert.Equal(25.0, (double)memoryToken.GetMethod("CheckComponent").Invoke(null, new object[] { 5.0 }));
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
                systemModel.SetModel(original);
            }
        }
    }
}
