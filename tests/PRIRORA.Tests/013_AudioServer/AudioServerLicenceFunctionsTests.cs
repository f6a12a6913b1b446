using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "DeleteLicences" function: a licence details list sent to it asks the licence manager to delete the
    /// licences chosen; no licence is held, so the manager publishes the details list again, empty.
    /// </summary>
    public class AudioServerLicenceFunctionsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void DeletingChosenLicencesPublishesTheEmptyDetailsList()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            LicenceManager manager = Singleton<LicenceManager>.Instance;
            var published = new List<LicenceDetailsListValueEventArgs>();
            EventHandler onQuery = (sender, e) => published.Add(e as LicenceDetailsListValueEventArgs);
            manager.query += onQuery;
            try
            {
                // A fresh assigner, so the function registered here does not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var type = typeof(LicenceManager).Assembly.GetType("PRIRORA.AudioServer.DeleteLicencesFunction");
                var function = Activator.CreateInstance(type, true);
                var chosen = new LicenceDetailsListValueEventArgs(new List<LicenceDetailDisplayValues>(), "console");
                type.GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(function, new object[] { chosen });

                Assert.Single(published);
                Assert.Empty(published[0].LicenceDetailList);
            }
            finally
            {
                manager.query -= onQuery;
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
