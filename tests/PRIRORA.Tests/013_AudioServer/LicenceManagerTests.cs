using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerLicence
{
    /// <summary>
    /// The licence manager (013), as the start's "Init Licence Manager" step runs it: no licence is held, so every
    /// feature is refused, and an import grants none.
    /// </summary>
    public class LicenceManagerTests
    {
        [Fact]
        public void EveryFeatureIsRefusedAtStartAndAfterAnImport()
        {
            var manager = Singleton<LicenceManager>.Instance;
            var published = new List<LicensedFeaturesValueEventArgs>();
            var details = new List<LicenceDetailsListValueEventArgs>();
            EventHandler features = (s, e) => published.Add((LicensedFeaturesValueEventArgs)e);
            EventHandler listed = (s, e) => details.Add((LicenceDetailsListValueEventArgs)e);
            manager.handlerEnabled += features;
            manager.query += listed;
            try
            {
                manager.Initialise();
                manager.ImportLicenceDetailsData();
            }
            finally
            {
                manager.handlerEnabled -= features;
                manager.query -= listed;
            }

            Assert.Equal(2, published.Count);
            foreach (LicenceFeatures.LicensedFeature feature in Enum.GetValues(typeof(LicenceFeatures.LicensedFeature)))
            {
                Assert.False(published[0].IsFeatureLicensed(feature));
                Assert.False(published[1].IsFeatureLicensed(feature));
            }
            Assert.Empty(details[1].LicenceDetailList);
        }
    }
}
