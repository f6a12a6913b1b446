/*
 * Carries a map from feature to licensed state as mutable event arguments, and IsFeatureLicensed
 * reads a missing feature as false.
 */
#region using

using System.Collections.Generic;
using Options;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.NetworkTypes.LicenceManagerArgs
{
    [System.Runtime.Serialization.DataContract]
    [ProtoBuf.ProtoContract]
    public class LicensedFeaturesValueEventArgs : ValueEventArgs
    {
        #region Fields

        /// <summary>
        /// Reports false because the wrapped dictionary can still be changed.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        [System.Runtime.Serialization.DataMember]
        [ProtoBuf.ProtoMember(1)]
        private Dictionary<LicenceFeatures.LicensedFeature, bool> m_licensedFeatures = null;

        #endregion

        public LicensedFeaturesValueEventArgs(Dictionary<LicenceFeatures.LicensedFeature, bool> licensedFeatures)
        {
            // The caller's dictionary is kept by reference, so later changes to it show through
            // IsFeatureLicensed.
            m_licensedFeatures = licensedFeatures;
        }

        public LicensedFeaturesValueEventArgs()
        {
            m_licensedFeatures = new Dictionary<LicenceFeatures.LicensedFeature, bool>();
        }

        public bool IsFeatureLicensed(LicenceFeatures.LicensedFeature feature)
        {
            return m_licensedFeatures.TryGetValueOrDefault(feature, false);
        }
    }
}
