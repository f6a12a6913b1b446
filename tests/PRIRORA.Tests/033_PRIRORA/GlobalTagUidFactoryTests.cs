using System;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The global tag id factory the audio server's start hands to the tag registry: the registry's tags take
    /// their ids from it, the first at random (or after the stored one), the next one up.
    /// </summary>
    public class GlobalTagUidFactoryTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The factory's function registers with the process's one assigner as it is made.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TagsRegisteredAfterInitialiseTakeTheFactorysIdsCountingUp()
        {
            _ = s_assigner.Value;
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var registry = new GlobalTagsRegistry();
            registry.Initialise(new GlobalTagUidFactoryGenericFunction());

            GlobalTag first = registry.RegisterTag("Drums", true);
            GlobalTag second = registry.RegisterTag("Vocals", false);

            Assert.Equal(unchecked(first.Uid + 1), second.Uid);
            Assert.Same(second, registry.GetByUid(second.Uid));
        }
    }
}
