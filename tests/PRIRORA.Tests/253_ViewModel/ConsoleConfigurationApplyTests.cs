using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The console configuration screen: a format set on a path of its edited copy marks pending
    /// changes, and Apply sends it to that path's "Format" function through the stored configuration.
    /// </summary>
    public class ConsoleConfigurationApplyTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theSettingsViewer = typeof(SystemSettingsViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The audio server's format of a path: shows the format it is set to.</summary>
        private sealed class FormatFunction : AssignerFunction
        {
            public readonly List<FormatId> Inputs = new List<FormatId>();
            public readonly AssignerRegularity PathRegularity;
            public readonly int PathRegular;

            public FormatFunction(AssignerRegularity regularity, int regular)
                : base("Format", regularity, regular, 0, DisplayAs.DisplayAsFormat, FormatIdValueEventArgs.NoFormatId, InputValidity.InputValid, OutputValidity.OutputValid)
            {
                PathRegularity = regularity;
                PathRegular = regular;
            }

            protected override void Input(ValueEventArgs e)
            {
                var setFormat = (SetFormatValueEventArgs)e;
                Inputs.Add(setFormat.FormatIdValue);
                SendToDisplays(new FormatIdValueEventArgs(setFormat.FormatIdValue));
            }
        }

        /// <summary>The audio server's display numbering of a regularity's paths.</summary>
        private sealed class NumMapFunction : AssignerFunction
        {
            public NumMapFunction(AssignerRegularity regularity, List<int> map)
                : base(regularity + "PathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(map), InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                SendToDisplays(e);
            }
        }

        static ConsoleConfigurationApplyTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void AnEditedPathFormatIsAppliedToThePathsFormatFunction()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object settingsViewerBefore = s_theSettingsViewer.GetValue(null);
            try
            {
                // A fresh assigner and settings viewer, both put back after.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                s_theSettingsViewer.SetValue(null, null);
                // This build's options have no channel name option setting: the named paths follow none.
                new SystemSettingsViewer();
                var map = Enumerable.Repeat(-1, AssignerRegularity.PerDryChan.Max() + 1).ToList();
                map[1] = 1;
                new NumMapFunction(AssignerRegularity.PerDryChan, map);
                // The audio server shows every formatted path's format: unused paths show none.
                var formats = ConsoleConfigurationUtils.PathTypeRegularityByName.Values.Distinct()
                    .Where(regularity => regularity.IsFormattedPath())
                    .SelectMany(regularity => regularity.AllRegulars().Select(regular => new FormatFunction(regularity, regular)))
                    .ToList();
                var format = formats.Single(function => function.PathRegularity == AssignerRegularity.PerDryChan && function.PathRegular == 1);
                var screen = new ConsoleConfigurationViewModel();
                var dryChannels = screen.PathCollectionsBlocks.SelectMany(block => block.PathTypesCollection)
                    .Single(collection => collection.PathsType.TypeName == PathTypeName.DryChannel);
                var path = dryChannels.PathsList[0];
                FormatId stereo = FormatUtilities.GetFormatId(FormatName.Stereo);
                Assert.Equal(1, path.DisplayNumber);

                path.SetLocalFormat(stereo);
                Assert.True(screen.HasPendingChanges);
                screen.Apply();

                Assert.Equal(new[] { stereo }, format.Inputs);
                Assert.Single(formats, function => function.Inputs.Count > 0);
                Assert.False(screen.HasPendingChanges);
                Assert.False(path.HasPendingChanges);
                Assert.False(screen.ApplySyncProgress.NeedToNotifyReply());
            }
            finally
            {
                s_theSettingsViewer.SetValue(null, settingsViewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
