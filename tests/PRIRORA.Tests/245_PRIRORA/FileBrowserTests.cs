using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using Xunit;
using BrowserPaneType = PRIRORA.NetworkTypes.BrowserPaneType;
using Pane = PRIRORA.UIFramework.FileBrowser.BrowserPaneType;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.FileBrowser
{
    /// <summary>
    /// The file browser's disk list and new folder name, joined as the dual-pane browser joins them
    /// (its panes derive from WPF's ValidationRule and hold a SelectionMode, which Mono does not
    /// hold, so they do not run here): a pane's disk browser shows the disks of the function's
    /// listing and reports a chosen disk to the file browser control, which sends it to its
    /// function through the assigner.
    /// </summary>
    public class FileBrowserTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });
        private static int s_next;

        private sealed class FileFunction : AssignerFunction
        {
            public readonly List<FileCmdAssignerArgs> Commands = new List<FileCmdAssignerArgs>();

            public FileFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Commands.Add((FileCmdAssignerArgs)e);
            }
        }

        private sealed class Browser : FileBrowserAssignerViewModel
        {
            protected override void SendAssignerCommand(ValueEventArgs arg)
            {
                EventAssignerControl.Send(arg);
            }
        }

        [Fact]
        public void APaneShowsTheListedDisksAndSendsTheChosenOneWhileItTakesInput()
        {
            var assigner = s_assigner.Value;
            var n = System.Threading.Interlocked.Increment(ref s_next);
            var browser = new Browser();
            browser.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "FileBrowser.245." + n + "." }, "Browser");
            var function = new FileFunction("Files.245." + n);
            assigner.AssignById(browser.ControlId, function.Id);
            var disks = new DiskBrowserViewModel(Pane.RightPane) { InputEnabled = true };
            disks.SelectedDiskHandler += (pane, disk) => browser.SelectDisk(pane, disk.SystemPath);
            var temp = new DirItem(new DirectoryInfo(Path.GetTempPath()));
            var drives = new List<DriveItem> { new DriveItem { SystemName = "USB" }, new DriveItem { SystemName = temp.ItemRoot } };

            disks.Update(DisplayConversion.GetSelectableDisks(drives, temp));
            disks.UpdateDiskSpace(new DriveSpaceInfoValueEventArgs(new List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo>
                { new DriveSpaceInfoValueEventArgs.DriveSpaceInfo { DriveName = "usb", DriveCapacity = 1000, DriveAvailableSpace = 400 } }));
            Assert.Equal(new[] { false, true }, disks.Disks.Select(disk => disk.Selected).ToArray());
            Assert.Equal(400, disks.Disks[0].AvailableSpace);
            disks.Disks[0].SelectDriveCommand.Execute(null);
            disks.Update(DisplayConversion.GetSelectableDisks(drives, temp));
            disks.InputEnabled = false;
            disks.Disks[0].SelectDriveCommand.Execute(null);

            var select = function.Commands.Single();
            Assert.Equal(FileCommand.ChangeDisk, select.FileCmd);
            Assert.Equal(BrowserPaneType.RightPane, select.PaneType);
            Assert.Equal("USB", select.FirstArgument.Single());
            Assert.Equal(1000, disks.Disks[0].Capacity);
            browser.DestroyAssignerControl();
        }

        [Fact]
        public void TheNewFolderNameIsTheFirstThatNoItemOfTheFolderHas()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FileBrowserTests." + Guid.NewGuid().ToString("N")));
            try
            {
                root.CreateSubdirectory("new folder");
                File.WriteAllText(Path.Combine(root.FullName, "New Folder 1"), "");
                var nodes = new FsNodeViewModelCreator().MakeFsNodeVms(root.GetFileSystemInfos()
                    .Select(info => info is FileInfo file ? new DirItem(file) : new DirItem((DirectoryInfo)info)));

                Assert.Equal("New Folder 2", DisplayConversion.GetNextUniqueFolderName(nodes));
                Assert.Equal("New Folder", DisplayConversion.GetNextUniqueFolderName(new List<FileSystemNodeViewModel>()));
            }
            finally
            {
                root.Delete(true);
            }
        }

        [Fact]
        public void ThePresetFilterKeepsFoldersAndThePresetsOfItsSection()
        {
            DirItem Item(string name, FileAttributes attributes, FileMetadata metadata) =>
                new DirItem { ItemName = name, ItemFullPath = Path.Combine("P", name), Attributes = attributes, ItemMetaData = metadata };
            var nodes = new FsNodeViewModelCreator().MakeFsNodeVms(new[]
            {
                Item("Shows", FileAttributes.Directory, new FileMetadata()),
                Item("Comp", FileAttributes.Normal, new PathPresetFileMetadata { SavedPresetUISection = PresetUISection.Compressor }),
                Item("Gate", FileAttributes.Normal, new PathPresetFileMetadata { SavedPresetUISection = PresetUISection.Gate }),
                Item("Notes", FileAttributes.Normal, new FileMetadata())
            });
            var filter = new PRIRORA.UIFramework.PresetsBrowser.SectionAndRegularityFilter();
            var changes = 0;
            filter.FilterParametersChanged += (sender, e) => changes++;

            filter.SetSectionFilter(PresetUISection.Compressor);

            Assert.Equal(new[] { "Shows", "Comp" }, filter.GetFilteredNodes(nodes).Select(node => node.Name).ToArray());
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ThePanesSorterPutsFoldersFirstInNaturalOrderAndTheSameChoiceAgainReversesIt()
        {
            DirItem Item(string name, FileAttributes attributes) =>
                new DirItem { ItemName = name, UIName = name, ItemFullPath = Path.Combine("P", name), Attributes = attributes, ItemMetaData = new FileMetadata() };
            var nodes = new FsNodeViewModelCreator().MakeFsNodeVms(new[]
            {
                Item("Show 10", FileAttributes.Normal), Item("Show 9", FileAttributes.Normal), Item("Old", FileAttributes.Directory)
            });
            // The sorter's settings file lives in the platform's per-user folder.
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            var sorter = new PRIRORA.UIFramework.Sorter.FileBrowser.FileSorter();
            string[] Sorted() => sorter.GetSortedNodes(nodes).Select(node => node.Name).ToArray();

            Assert.Equal(new[] { "Old", "Show 9", "Show 10" }, Sorted());
            sorter.ApplySorting(PRIRORA.UIFramework.Sorter.FileBrowser.FileBrowserSortParameters.Alphanumeric);
            Assert.Equal(new[] { "Old", "Show 10", "Show 9" }, Sorted());
            Assert.True(sorter.IsReverseSort);
        }
    }
}
