using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.Events;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The fader start source's settings as the event manager builds them by class name.</summary>
    public class FaderStartSourceSettingsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Committer : ICommitsEventModuleSettings
        {
            public readonly List<EventModuleSettingsValueEventArgs> Commits = new List<EventModuleSettingsValueEventArgs>();

            public void CommitEventModuleSettings(EventModuleSettingsValueEventArgs moduleSettingsArgs) => Commits.Add(moduleSettingsArgs);
        }

        [Fact]
        public void TheSettingsFollowTheServersPathAndUnlinkingCommitsNoPath()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var settings = EventSourceSettings.BuildFromEventArgs(
                    new FaderStartEventSourceSettingsValueEventArgs(7, 9, false, AssignerRegularity.PerChan, 3, 2, true));
                var faderStart = Assert.IsType<FaderStartEventSourceSettings>(settings);
                Assert.Equal(AssignerRegularity.PerChan, faderStart.Regularity);
                Assert.Equal(3, faderStart.Regular);

                var committer = new Committer();
                faderStart.SetModuleSettingsCommitter(committer);
                faderStart.SendNewSettingsFromUnlinking();
                var sent = Assert.IsType<FaderStartEventSourceSettingsValueEventArgs>(Assert.Single(committer.Commits));
                Assert.Equal(AssignerRegularity.NotSet, sent.Regularity);
                Assert.Equal(0, sent.Regular);
                Assert.Equal(2, sent.FaderIndex);
                Assert.True(sent.IgnoreMute);
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }
    }
}
