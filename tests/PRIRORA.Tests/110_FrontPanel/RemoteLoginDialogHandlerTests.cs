using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;
using Dialogs = PRIRORA.ModalDialogLib.ModalDialog;

namespace PRIRORA.Tests.FrontPanel.Shared.Helper
{
    /// <summary>
    /// The remote login dialog: a remote server of the connectivity page's server list
    /// that awaits a password opens the REMOTE LOGIN dialog, and the password entered goes to the
    /// connectivity command function with SetRemotePassword.
    /// </summary>
    public class RemoteLoginDialogHandlerTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo s_dialogManager = typeof(Dialogs).GetField("m_modalDialogMgr", BindingFlags.NonPublic | BindingFlags.Instance);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays what the test gives it and keeps what it is sent.</summary>
        private sealed class TestFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Received = new List<ValueEventArgs>();

            public TestFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Received.Add(e);
            }
        }

        /// <summary>A dialog display that answers like a user.</summary>
        private sealed class TestDisplay : IModalDialogDisplay
        {
            public readonly List<DisplayData> Shown = new List<DisplayData>();
            public event DialogStatusChangeEventHandler DialogStatusChange;
            public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

            public void Display(DisplayData displayData) { Shown.Add(displayData); }
            public void Hide(Guid id) { }

            public void Answer(Guid id, string text) =>
                ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(new DialogResponseData(id, ResponseType.Ok, text)));
        }

        private static RemoteMachineListValueEventArgs ServerList(bool awaitingPassword) =>
            new RemoteMachineListValueEventArgs(new List<RemoteMachineData>
            {
                new RemoteServerData("Model", false, awaitingPassword, "Stage", "stage-server", "AudioServer", "", "", new List<RemoteMachineCommandData>())
            });

        [Fact]
        public void AServerAwaitingAPasswordOpensTheLoginDialogAndThePasswordGoesOutWithSetRemotePassword()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object dialogsBefore = s_dialogManager.GetValue(Singleton<Dialogs>.Instance);
            try
            {
                TheAssigner assigner;
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var display = new TestDisplay();
                s_dialogManager.SetValue(Singleton<Dialogs>.Instance, new StandAloneModalDialogManager(new IModalDialogDisplay[] { display }));

                var remoteConnections = new RemoteConnectionsViewModel();
                new RemoteLoginDialogHandler(remoteConnections);
                var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "Test.110." + Guid.NewGuid() + "." };
                remoteConnections.LoadInScope(scope);
                var serverList = new TestFunction("Test.110.FrontPanelServerList");
                var command = new TestFunction("Test.110.FrontPanelConnectivityCommand");
                assigner.AssignById(scope.GetControlId("RemoteConnections"), serverList.Id);
                assigner.AssignById(scope.GetControlId("ConnectionCommandInput"), command.Id);

                serverList.SendToDisplays(ServerList(true));
                DisplayData dialog = display.Shown[display.Shown.Count - 1];
                display.Answer(dialog.DataId, "secret");

                Assert.Equal(DialogType.PasswordPrompt, dialog.Type);
                Assert.Equal("Enter password for Stage stage-server", dialog.BodyText);
                var sent = (RemoteServerCommandData)Assert.IsType<RemoteMachineCommandValueEventArgs>(Assert.Single(command.Received)).CommandData;
                Assert.Equal(ServerConnectivityCommand.SetRemotePassword, sent.ConnectionCommand);
                Assert.Equal("secret", sent.ConnectionPassword);
                Assert.Equal("stage-server", sent.MachineIpAddr);
            }
            finally
            {
                s_dialogManager.SetValue(Singleton<Dialogs>.Instance, dialogsBefore);
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
