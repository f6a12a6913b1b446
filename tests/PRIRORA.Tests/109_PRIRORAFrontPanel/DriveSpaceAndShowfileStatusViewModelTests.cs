using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.Data
{
    /// <summary>
    /// The data root's status displays: the console's drive space, handed on to the file managers,
    /// and the showfile's save status, each shown from the function assigned to its control.
    /// </summary>
    public class DriveSpaceAndShowfileStatusViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class StatusFunction : AssignerFunction
        {
            public StatusFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputInvalid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static StatusFunction BuildAndAssign(AssignerControlViewModel viewModel, string name)
        {
            var assigner = s_assigner.Value;
            var prefix = name + ".109." + Guid.NewGuid() + ".";
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix }, name);
            var function = new StatusFunction(prefix + "Function");
            assigner.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void TheDriveSpaceItsFunctionShowsReachesTheFileManagersAndNothingElseDoes()
        {
            var driveSpace = SystemDriveSpaceViewModel.Instance;
            var handed = new List<DriveSpaceInfoValueEventArgs>();
            EventHandler<DriveSpaceInfoValueEventArgs> handler = (sender, e) => handed.Add(e);
            driveSpace.DriveSpacedChanged += handler;
            try
            {
                var function = BuildAndAssign(driveSpace, "DrivespaceControl");
                var space = new DriveSpaceInfoValueEventArgs(new List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo>
                    { new DriveSpaceInfoValueEventArgs.DriveSpaceInfo { DriveName = "D:\\", DriveCapacity = 1000, DriveAvailableSpace = 250 } });

                function.SendToDisplays(space);
                function.SendToDisplays(new TextValueEventArgs("not a drive space"));

                var shown = Assert.Single(handed);
                Assert.Equal(250, shown.DriveSpaceInfos[0].DriveAvailableSpace);
            }
            finally
            {
                driveSpace.DriveSpacedChanged -= handler;
                driveSpace.DestroyAssignerControl();
            }
        }

        [Fact]
        public void TheShowfileStatusShowsTheSaveStatusItsFunctionSends()
        {
            var status = new ShowfileStatusViewModel();
            var function = BuildAndAssign(status, "ShowfileStatus");

            function.SendToDisplays(new ProjectSaveStatusEventArgs(SaveStatus.Unsaved));
            Assert.Equal(SaveStatus.Unsaved, status.SaveStatus);
            function.SendToDisplays(new ProjectSaveStatusEventArgs(SaveStatus.SavedToBackgroundFile));
            Assert.Equal(SaveStatus.SavedToBackgroundFile, status.SaveStatus);
            status.DestroyAssignerControl();
        }
    }
}
