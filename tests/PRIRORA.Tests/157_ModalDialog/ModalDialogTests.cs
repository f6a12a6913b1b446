using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ModalDialog
{
    using PRIRORA.ModalDialogLib;
    using Dialogs = PRIRORA.ModalDialogLib.ModalDialog;

    /// <summary>A display that records what the manager asks of it and can answer like a user.</summary>
    internal class RecordingDisplay : IModalDialogDisplay
    {
        public readonly List<DisplayData> Shown = new List<DisplayData>();
        public readonly List<Guid> Hidden = new List<Guid>();
        public event DialogStatusChangeEventHandler DialogStatusChange;
        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;

        public bool Fail;

        public void Display(DisplayData displayData) { if (Fail) throw new InvalidOperationException("display gone"); Shown.Add(displayData); }
        public void Hide(Guid id) { Hidden.Add(id); }
        public DisplayData Last => Shown.LastOrDefault();

        public void Answer(Guid id, ResponseType type) =>
            ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(new DialogResponseData(id, type)));

        public void Clear() { Shown.Clear(); Hidden.Clear(); }
    }

    /// <summary>
    /// The ModalDialog singleton carries one manager for the process, and its MODAL console
    /// commands are registered once, so every test that goes through it runs in this one class.
    /// </summary>
    [Collection("Console")]
    public class ModalDialogTests
    {
        static readonly RecordingDisplay Display = new RecordingDisplay();
        static ModalDialogManager Manager => Singleton<Dialogs>.Instance.DialogManager;

        static ModalDialogTests()
        {
            Singleton<Dialogs>.Instance.InitStandAloneClient(Display);
        }

        public ModalDialogTests() { Display.Clear(); }

        static string Type(params string[] lines)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void ShownDialogGoesToTheDisplayAndHidingItTakesItDown()
        {
            var id = Manager.ShowDialog(new RequestData(DialogType.Progress, "Saving", "Please wait"));

            Assert.Equal(id, Display.Last.DataId);
            Assert.Equal("Saving", Display.Last.TitleText);
            Manager.HideDialog(id);
            Assert.Equal(new[] { id }, Display.Hidden);
        }

        [Fact]
        public void HighestTypeIsShownFirstAndTheNextComesBackWhenItGoes()
        {
            var progress = Manager.ShowDialog(new RequestData(DialogType.Progress, "p", "p"));
            var locked = Manager.ShowDialog(new RequestData(DialogType.SurfaceLock, "l", "l"));
            var newerProgress = Manager.ShowDialog(new RequestData(DialogType.Progress, "p2", "p2"));
            Assert.Equal(locked, Display.Last.DataId);

            Manager.HideDialog(locked);
            Assert.Equal(newerProgress, Display.Last.DataId);
            Manager.HideDialog(newerProgress);
            Assert.Equal(progress, Display.Last.DataId);
            Manager.HideDialog(progress);
            Assert.Equal(progress, Display.Hidden.Last());
        }

        [Fact]
        public void ADialogThatCouldNotBeShownDoesNotStayAheadOfLaterOnes()
        {
            var display = new RecordingDisplay { Fail = true };
            var manager = new StandAloneModalDialogManager(new IModalDialogDisplay[] { display });
            Assert.Equal(Guid.Empty, manager.ShowDialog(new RequestData(DialogType.SurfaceLock, "Locked", "l")));

            display.Fail = false;
            var progress = manager.ShowDialog(new RequestData(DialogType.Progress, "Saving", "p"));

            Assert.Equal(progress, display.Last.DataId);
        }

        [Fact]
        public void ProgressUpdatesAreClampedAndRedisplayed()
        {
            var id = Manager.ShowDialog(new RequestData(DialogType.Progress, "Copy", "start"));
            Manager.UpdateDialog(id, 1.3f, "almost");
            Assert.Equal(1.0f, Display.Last.Progress);
            Assert.Equal("almost", Display.Last.BodyText);

            Manager.UpdateDialog(id, -0.2f, "back");
            Assert.Equal(0.0f, Display.Last.Progress);

            var shown = Display.Shown.Count;
            Manager.UpdateDialog(Guid.NewGuid(), 0.5f, "nobody");
            Assert.Equal(shown, Display.Shown.Count);
            Manager.HideDialog(id);
        }

        [Fact]
        public void UserAnswerReachesTheRequestAndClosesTheDialog()
        {
            var seen = new List<ResponseType>();
            var request = new RequestData(DialogType.UserPrompt, "Delete?", "Really") { ButtonType = UserPromptButtonType.YesNo };
            request.OnResponseReceived += r => seen.Add(r.Type);
            var id = Manager.ShowDialog(request);
            Assert.Equal(UserPromptButtonType.YesNo, Display.Last.ButtonType);

            Display.Answer(Guid.NewGuid(), ResponseType.No);   // an answer to no known dialog is dropped
            Assert.False(request.WaitForResponseData(0));

            Display.Answer(id, ResponseType.Yes);
            Assert.True(request.WaitForResponseData(1000));
            Assert.Equal(ResponseType.Yes, request.Response.Type);
            Assert.Equal(ResponseType.Yes, seen.Single());
            Assert.Equal(id, Display.Hidden.Single());
        }

        [Fact]
        public void BlockingLauncherShowsOneDialogUntilClosed()
        {
            var launcher = new BlockingDialogLauncher();
            launcher.TryOpenBlockingDialog("Loading show");
            launcher.TryOpenBlockingDialog("Loading show");

            Assert.Single(Display.Shown);
            Assert.Equal(DialogType.BlockingOperation, Display.Last.Type);
            launcher.CloseAnyBlockingDialog();
            launcher.CloseAnyBlockingDialog();
            Assert.Equal(Display.Last.DataId, Display.Hidden.Single());
        }

        [Fact]
        public void FileCommandsThatMoveFilesBlockUntilTheCommandEnds()
        {
            var launcher = new FileCommandBlockingDialogLauncher();
            launcher.SetCommandInProgress(FileCommand.ChangeDir);
            Assert.Empty(Display.Shown);

            launcher.SetCommandInProgress(FileCommand.Copy);
            Assert.Equal("File Copy operation in progress", Display.Last.TitleText);
            launcher.SetCommandInProgress(null);
            Assert.Equal(Display.Last.DataId, Display.Hidden.Single());
        }

        [Fact]
        public void ConsoleCommandsShowListAndHideDialogs()
        {
            var id = Manager.ShowDialog(new RequestData(DialogType.Progress, "Backup", "b"));

            var output = Type("MODAL.SHOWMDM", "MODAL.HIDE not-a-guid");
            Assert.Contains("1 Local dialogs:", output);
            Assert.Contains("Bad GUID string.", output);
            Assert.Empty(Display.Hidden);

            Type("MODAL.HIDE " + id);
            Assert.Equal(id, Display.Hidden.Single());
        }

        [Fact]
        public void ConsoleCommandOpensAPromptThatWaitsForTheAnswer()
        {
            Type("MODAL.NEWOK Question YesNo");
            var shown = Display.Last;
            Assert.Equal(DialogType.UserPrompt, shown.Type);
            Assert.Equal(UserPromptButtonType.YesNo, shown.ButtonType);

            var oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Display.Answer(shown.DataId, ResponseType.Yes);   // releases the command's waiting task
                for (int i = 0; i < 100 && !output.ToString().Contains("Received response"); i++)
                    System.Threading.Thread.Sleep(50);
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            Assert.Contains("Received response of Type=Yes", output.ToString());
            Assert.Equal(shown.DataId, Display.Hidden.Single());
        }
    }

    public class DialogDataTests
    {
        [Fact]
        public void DialogListCrossesTheWireWithItsDialogs()
        {
            var request = new RequestData(DialogType.SurfaceLock, "Locked", "Surface locked",
                NetworkDisplayScope.SystemWide, RequestData.SetupMenuAppComponents()) { DialogId = Guid.NewGuid() };
            var client = new ClientIdentification(ComponentType.AudioServer, "group1");
            var list = new DialogListData(client.ClientGuid, 7, new List<DialogData> { new DialogData(request, client, DateTime.Now) });

            var serializer = new DataContractSerializer(typeof(DialogListData));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, list);
            stream.Position = 0;
            var back = (DialogListData)serializer.ReadObject(stream);

            var dialog = back.Dialogs.Single();
            Assert.Equal(7, back.SeqNo);
            Assert.Equal(DialogType.SurfaceLock, dialog.DialogType);
            Assert.Equal(NetworkDisplayScope.SystemWide, dialog.DialogDisplayScope);
            Assert.Equal("group1", dialog.CreationNetworkGroupName);
        }

        [Fact]
        public void DialogsWithoutTargetsReachEveryAppAndTargetedOnesOnlyTheirs()
        {
            var client = new ClientIdentification(ComponentType.AudioServer, "g");
            var all = new DialogData(new RequestData(DialogType.Progress, "a", "b", NetworkDisplayScope.LocalMachine, RequestData.AllAppComponents()), client, DateTime.Now);
            var setup = new DialogData(new RequestData(DialogType.Progress, "a", "b", NetworkDisplayScope.LocalMachine, RequestData.SetupMenuAppComponents()), client, DateTime.Now);

            Assert.True(all.IsTargetedToComponent(ComponentType.OverviewScreen));
            Assert.True(setup.IsTargetedToComponent(ComponentType.FrontPanel));
            Assert.False(setup.IsTargetedToComponent(ComponentType.OverviewScreen));
        }
    }
}
