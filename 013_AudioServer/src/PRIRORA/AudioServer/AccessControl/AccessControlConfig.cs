/*
 * Holds the audio server's access control settings: an fpp-to-access-level Guid array, the
 * collection of access level descriptors, and a remote fpp default access level Guid. Replacing
 * either public property through its setter posts a status bar message.
 * SetRemoteFppDefaultAccessLevel must run before GetRemoteFppDefaultAccessLevelGuid returns a
 * descriptor's Id. EnsureAdminHasAllFeaturesEnabled gives the descriptor named "Admin" every
 * AccessControlledFeature value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.AccessControl
{
    /// <summary>
    /// Access control configuration
    /// </summary>
    public class AccessControlConfig : FileSerializableObject<AccessControlConfig>, IXmlDeserializationCallback
    {
        private Guid[] m_fppToAccessLevelMapping;
        private ObservableCollection<AccessLevelDescriptor> m_accessLevelDescriptors;
        private Guid m_remoteFppDefaultAccessLevelGuid;

        /// <summary>
        /// A constructor that creates a new object and fills it in with the given arguments
        /// </summary>
        /// <param name="fppToAccessLevelMapping"></param>
        /// <param name="accessLevelDescriptors"></param>
        public AccessControlConfig(Guid[] fppToAccessLevelMapping,
                                   ObservableCollection<AccessLevelDescriptor> accessLevelDescriptors)
        {
            // Assigning through the properties rather than the fields means constructing this way
            // posts two status messages.
            FppToAccessLevelMapping = fppToAccessLevelMapping;
            AccessLevelDescriptors = accessLevelDescriptors;
        }

        public AccessControlConfig()
        {
        }

        /// <summary>
        /// Only replacing the whole array posts the status message; changing elements in place does
        /// not.
        /// </summary>
        public Guid[] FppToAccessLevelMapping
        {
            get { return m_fppToAccessLevelMapping; }
            set
            {
                m_fppToAccessLevelMapping = value;
                FppToAccessLevelMappingUpdatedMessage();
            }
        }

        /// <summary>
        /// Adding or removing items in the collection bypasses this setter, so no status message is
        /// posted for those changes.
        /// </summary>
        public ObservableCollection<AccessLevelDescriptor> AccessLevelDescriptors
        {
            get { return m_accessLevelDescriptors; }
            set
            {
                m_accessLevelDescriptors = value;
                AccessLevelDescriptorsUpdatedMessage();
            }
        }

        /// <summary>
        /// Uses a case-sensitive match on "Default"; if several descriptors match, the last one
        /// wins, and if none match, the stored Guid is left unchanged. A null Name or a null
        /// collection throws.
        /// </summary>
        public void SetRemoteFppDefaultAccessLevel()
        {
            foreach (var levelDescriptor in AccessLevelDescriptors)
            {
                if (levelDescriptor.Name.Equals("Default"))
                {
                    m_remoteFppDefaultAccessLevelGuid = levelDescriptor.Id;
                }
            }
        }

        public Guid GetRemoteFppDefaultAccessLevelGuid()
        {
            return m_remoteFppDefaultAccessLevelGuid;
        }

        private void FppToAccessLevelMappingUpdatedMessage()
        {
            StatusBar.SendMessage(new StatusMsgEventArgs("Audio Server: current access level changed OK"));
        }

        private void AccessLevelDescriptorsUpdatedMessage()
        {
            StatusBar.SendMessage(new StatusMsgEventArgs("Audio Server: access level details changed OK"));
        }

        /// <summary>
        /// This will ensure that the admin column has all features enabled.
        /// 
        /// If the admin access level descriptor is null it returns false.
        /// </summary>
        /// <returns>true if the method made any changes back to the admin column, false otherwise.</returns>
        public bool EnsureAdminHasAllFeaturesEnabled()
        {
            bool result = false;
            AccessLevelDescriptor adminAccessLevelDescriptor = null;
            // The loop keeps the last descriptor named "Admin", so with duplicates only that one
            // is updated.
            foreach (var d in AccessLevelDescriptors.Where(d => d.Name == "Admin"))
            {
                adminAccessLevelDescriptor = d;
            }
            if (adminAccessLevelDescriptor == null)
            {
                return false;
            }
            // For example, with three enum values and one already enabled, two are appended and
            // result becomes true.
            foreach (var feature in Enum.GetValues(typeof (AccessControlledFeature)).Cast<AccessControlledFeature>().Where(feature => !adminAccessLevelDescriptor.EnabledAccessControlledFeatures.Contains(feature)))
            {
                adminAccessLevelDescriptor.EnabledAccessControlledFeatures.Add(feature);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Does no post-load work, so the remote default access level is not recomputed here.
        /// </summary>
        public void OnXmlDeserialization(object serializer)
        {
        }
    }
}
