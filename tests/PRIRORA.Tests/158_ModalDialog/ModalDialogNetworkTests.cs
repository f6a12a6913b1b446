using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Tests.NetworkServiceManager;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ModalDialogNetwork
{
    internal class RecordingDisplay : IModalDialogDisplay
    {
        public readonly List<DisplayData> Shown = new List<DisplayData>();
        public readonly List<Guid> Hidden = new List<Guid>();
        public event DialogStatusChangeEventHandler DialogStatusChange;
        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

        public void Display(DisplayData displayData) { Shown.Add(displayData); }
        public void Hide(Guid id) { Hidden.Add(id); }
        public DisplayData Last => Shown.LastOrDefault();

        public void Answer(Guid id, ResponseType type) =>
            ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(new DialogResponseData(id, type)));
    }

    /// <summary>
    /// The network dialog manager of a client, fed by the relay's callbacks. No relay is chosen
    /// for its audio server here, so it stays unconnected.
    /// </summary>
    [Collection("HostNetwork")]
    public class NetworkModalDialogManagerTests
    {
        private readonly RecordingDisplay m_display = new RecordingDisplay();
        private readonly NetworkModalDialogManager m_manager;
        private readonly ClientIdentification m_remote;

        public NetworkModalDialogManagerTests()
        {
            m_manager = new NetworkModalDialogManager(new IModalDialogDisplay[] { m_display }, ComponentType.FrontPanel);
            m_remote = new ClientIdentification(ComponentType.AudioServer, NetworkDatabaseLib.NetworkGroupManager.Instance.GetNetworkGroup());
            m_remote.UpdateIpAddr("192.0.2.10");
        }

        private void FromRelay(params DialogData[] dialogs) =>
            ((IModalDialogServiceCallback)m_manager).ReturnDialogs(new DialogListData(m_remote.ClientGuid, 1, dialogs.ToList()));

        [Fact]
        public void ARemoteDialogOfOurGroupIsShownWithoutButtonsUntilALocalOneComesAndIsAnswered()
        {
            var remote = new DialogData(new RequestData(DialogType.Progress, "Remote", "body"), m_remote, DateTime.Now);
            FromRelay(remote);
            Assert.Equal(remote.DialogId, m_display.Last.DataId);
            Assert.True(m_display.Last.HideButtons);

            var request = new RequestData(DialogType.Progress, "Local", "body");
            var local = m_manager.ShowDialog(request);
            Assert.Equal(local, m_display.Last.DataId);
            Assert.False(m_display.Last.HideButtons);

            m_display.Answer(local, ResponseType.Ok);
            Assert.True(request.WaitForResponseData(0));
            Assert.Equal(ResponseType.Ok, request.Response.Type);
            Assert.Equal(remote.DialogId, m_display.Last.DataId);
        }

        [Fact]
        public void RemoteDialogsMeantForOtherMachinesGroupsOrAppsAreNotShown()
        {
            var otherGroup = new ClientIdentification(ComponentType.AudioServer, "another-group");
            otherGroup.UpdateIpAddr("192.0.2.11");
            var forGroup = new DialogData(new RequestData(DialogType.Progress, "other group", "b") { DialogId = Guid.NewGuid() }, otherGroup, DateTime.Now);
            var forMachine = new DialogData(new RequestData(DialogType.Progress, "machine", "b", NetworkDisplayScope.LocalMachine, null) { DialogId = Guid.NewGuid() }, m_remote, DateTime.Now);
            var forList = new DialogData(new RequestData(DialogType.Progress, "list", "b", new List<string> { "192.0.2.12" }) { DialogId = Guid.NewGuid() }, m_remote, DateTime.Now);
            var forApp = new DialogData(new RequestData(DialogType.Progress, "app", "b", new List<ComponentType> { ComponentType.AudioServer }) { DialogId = Guid.NewGuid() }, m_remote, DateTime.Now);

            FromRelay(forGroup, forMachine, forList, forApp);
            Assert.Empty(m_display.Shown);

            var forUs = new DialogData(new RequestData(DialogType.Progress, "us", "b", new List<string> { "127.0.0.1" }) { DialogId = Guid.NewGuid() }, m_remote, DateTime.Now);
            FromRelay(forGroup, forUs);
            Assert.Equal(forUs.DialogId, m_display.Shown.Single().DataId);
            Assert.False(m_display.Last.HideButtons);
        }
    }
}
