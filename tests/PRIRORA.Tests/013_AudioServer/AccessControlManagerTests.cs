using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AccessControl;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The access control manager starts with its level functions on a fresh assigner, loads (or
    /// makes and saves) its configuration, and keeps the level a local surface is set to.
    /// </summary>
    public class AccessControlManagerTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_local_surface_keeps_the_access_level_it_is_set_to()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                AccessControlManager manager = AccessControlManager.Instance;
                manager.Initialise();

                manager.SetAccessLevelOfFpp(1, AccessControlFeatures.AdminId);

                Assert.Equal("Admin", manager.AccessControlConfiguration.LocalCurrentMappedAccessLevels[1].Name);
                Assert.Contains("FPP 1: Admin", manager.DumpFppAccessLevelMappings());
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
