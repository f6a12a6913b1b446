using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The console configuration's path instance: a format it asks for goes to the path's "Format"
    /// function, and the apply's progress completes when the function shows the format back.
    /// </summary>
    public class PathInstanceApplyTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The audio server's format of a path: shows the format it is set to.</summary>
        private sealed class FormatFunction : AssignerFunction
        {
            public readonly List<SetFormatValueEventArgs> Inputs = new List<SetFormatValueEventArgs>();

            public FormatFunction(AssignerRegularity regularity, int regular)
                : base("Format", regularity, regular, 0, DisplayAs.DisplayAsFormat, FormatIdValueEventArgs.NoFormatId, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                var setFormat = (SetFormatValueEventArgs)e;
                Inputs.Add(setFormat);
                SendToDisplays(new FormatIdValueEventArgs(setFormat.FormatIdValue));
            }
        }

        static PathInstanceApplyTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void AFormatRequestReachesThePathsFormatFunctionAndTheApplyCompletesOnItsAnswer()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                // A fresh assigner, so the path's controls do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var function = new FormatFunction(AssignerRegularity.PerDryChan, 3);
                var progress = new ApplyProgress();
                var reports = new List<bool>();
                progress.MeasureProgress += (sender, e) => reports.Add(e.Complete);
                var path = new PathInstanceViewModel(new PathTypeDetailsViewModel(PathTypeName.DryChannel), 3, progress);
                FormatId stereo = FormatUtilities.GetFormatId(FormatName.Stereo);

                path.RequestUpdateFormat(stereo, false);

                Assert.Equal(new[] { stereo }, function.Inputs.ConvertAll(input => input.FormatIdValue));
                Assert.True(function.Inputs[0].AttemptToAllocateDsp);
                Assert.Equal(stereo, path.StorageFormat.StoredValue);
                Assert.Equal(new List<bool> { false, true }, reports);
                Assert.False(progress.NeedToNotifyReply());
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
