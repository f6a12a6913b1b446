using PRIRORA.FrontPanel.Controls.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.CueAutomation;
using Xunit;
using InputActionType = PRIRORA.IOActionManagement.InputActionManager.InputActionType;

namespace PRIRORA.Tests.FrontPanel.Controls
{
    /// <summary>The cue details' labels of action types and fire points.</summary>
    public class InOutActionTypeNamesTests
    {
        [Fact]
        public void ActionTypesAndFirePointsGetTheirOperatorLabels()
        {
            // the GP types of both directions read the same; a type without a label shows its name
            Assert.Equal("GP I/O", InputActionType.GpiInputAction.FullDisplayName());
            Assert.Equal("GP I/O", OutputActionType.Gpo.FullDisplayName());
            Assert.Equal("NONE", InputActionType.None.FullDisplayName());
            Assert.Equal("MIDI", OutputActionType.Midi.FullDisplayName());
            Assert.Equal("EventInputAction", InputActionType.EventInputAction.FullDisplayName());
            Assert.Equal("Start", CueOutputActionFirePoint.BeforeSceneRecall.FullDisplayName());
            Assert.Equal("End", CueOutputActionFirePoint.SceneEnd.FullDisplayName());
            Assert.Equal("AfterSceneRecall", CueOutputActionFirePoint.AfterSceneRecall.FullDisplayName());
        }
    }
}
