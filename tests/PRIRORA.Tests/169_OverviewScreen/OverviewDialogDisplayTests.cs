using System;
using System.Collections.Generic;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.OverviewScreen
{
    /// <summary>
    /// The overview screen's modal dialog display (internal, reached by its name) tells its
    /// listener which dialog to show, and null when the dialog is hidden.
    /// </summary>
    public class OverviewDialogDisplayTests
    {
        private static IModalDialogDisplay CreateDisplay()
        {
            Type type = typeof(global::OverviewScreen.ProjectTableSymbolSite).Assembly
                .GetType("OverviewScreen.OverviewDialogDisplay", true);
            return (IModalDialogDisplay)Activator.CreateInstance(type, true);
        }

        private static DisplayData CreateData()
        {
            var request = new RequestData(DialogType.SurfaceLock, "Title", "Body");
            var dialog = new DialogData(request, new ClientIdentification(ComponentType.AudioServer, "g"), DateTime.Now);
            return new DisplayData(dialog);
        }

        [Fact]
        public void Display_hands_the_listener_a_copy_of_the_dialog_and_hide_hands_it_null()
        {
            IModalDialogDisplay display = CreateDisplay();
            var received = new List<DisplayData>();
            display.DialogStatusChange += data => received.Add(data);
            DisplayData shown = CreateData();

            display.Display(shown);
            display.Hide(shown.DataId);

            Assert.Equal(2, received.Count);
            Assert.NotSame(shown, received[0]);
            Assert.Equal(shown.DataId, received[0].DataId);
            Assert.Equal("Title", received[0].TitleText);
            Assert.Equal("Body", received[0].BodyText);
            Assert.Null(received[1]);
        }
    }
}
