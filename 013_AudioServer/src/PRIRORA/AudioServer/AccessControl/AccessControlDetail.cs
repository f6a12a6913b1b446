/*
 * Holds one access level: an id, a name, an optional password, a password-required flag and a map
 * of controlled features to on/off flags. Public setters let the XML serializer fill it from file.
 * The three-argument constructor seeds the feature map from the full set of level features. The
 * four-argument constructor runs that step first and then replaces the map with one built from the
 * caller's dictionary. AccessControlValues builds a fresh values object from the current fields on
 * each read. The two feature setters add or overwrite entries under a private lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.AccessControlArgs;

namespace PRIRORA.AudioServer.AccessControl
{
    public class AccessControlDetail
    {
        #region Public Methods
        /// <summary>
        /// Parameterless constructor for XmlSerializer; Features stays null until the serializer or
        /// a caller assigns it.
        /// </summary>
        public AccessControlDetail()
        {
        }

        public AccessControlDetail(Guid id, string name, string pwd)
        {
            Id = id;
            Name = name;
            Password = pwd ?? string.Empty;
            // The flag is computed from the argument, not from the stored Password. A null, empty
            // or whitespace-only pwd gives false; for example, pwd "  " stores "  " but
            // RequiresPassword is false.
            RequiresPassword = !string.IsNullOrWhiteSpace(pwd);

            // establish allowed features from the full set of access level features
            Features = new SerializableDictionary<AccessControlledFeature, bool>(
                AccessControlFeatures.AllAccessLevelFeatures);
        }

        /// <summary>
        /// The chained constructor first builds Features from all level features. This body then
        /// discards that map for one built from the supplied dictionary, so any feature missing
        /// from the argument is missing here too.
        /// </summary>
        public AccessControlDetail(Guid id, string name, string pwd, IDictionary<AccessControlledFeature, bool> features) : this(id, name, pwd)
        {
            Features = new SerializableDictionary<AccessControlledFeature, bool>(
                features);
        }
        #endregion
	
        #region Public Properties
        // file xml serialised
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool RequiresPassword { get; set; }

        public SerializableDictionary<AccessControlledFeature, bool> Features { get; set; }

        /// <summary>
        /// Excluded from XML; it is rebuilt from the serialized fields on every read rather than
        /// stored.
        /// </summary>
        [XmlIgnore]
        public AccessControlLevelValues AccessControlValues
        {
            get
            {
                return new AccessControlLevelValues(
                    Id,
                    Name,
                    Password,
                    RequiresPassword,
                    Features);
            }
        }
        #endregion

        /// <summary>
        /// Makes SetFeatureEnabled and UpdateFeature mutually exclusive; the property getters and
        /// setters do not take it.
        /// </summary>
        private readonly object thisLock = new object();

        /// <summary>
        /// Behaves like UpdateFeature(feature, true). An existing entry is overwritten and a
        /// missing one is added, so calling it twice leaves one true entry. Features must already
        /// be non-null.
        /// </summary>
        public void SetFeatureEnabled(AccessControlledFeature feature)
        {
            lock (thisLock)
            {
                if (Features.ContainsKey(feature))
                {
                    Features[feature] = true;
                }
                else
                {
                    Features.Add(feature,true);
                }
            }
        }

        /// <summary>
        /// Insert-or-overwrite, so the same feature can be set repeatedly without a duplicate-key
        /// error from Add.
        /// </summary>
        public void UpdateFeature(AccessControlledFeature feature, bool enabled)
        {
            lock (thisLock)
            {
                if (Features.ContainsKey(feature))
                {
                    Features[feature] = enabled;
                }
                else
                {
                    Features.Add(feature, enabled);
                }
            }
        }
    }   
}
