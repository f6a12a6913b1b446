#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> An Offline Device settings collection. </summary>
    [DataContract]
    public sealed class OfflineDeviceSettingsCollection : IEnumerable<OfflineDeviceSettings>
    {
        #region Data

        /// <summary> The settings. </summary>
        [DataMember]
        private readonly OfflineDeviceSettings[] m_settings;

        #endregion Data

        #region Constructors

        /// <summary> Initializes a new instance of the OfflineDeviceSettingsCollection class. </summary>
        /// <param name="settings"> The settings. </param>
        public OfflineDeviceSettingsCollection(IEnumerable<OfflineDeviceSettings> settings)
        {
            // The input is copied once into an array, so later changes to the source sequence do
            // not show up here. A null argument throws at this point.
            m_settings = settings.ToArray();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary> Gets the settings.
        /// <para></para></summary>
        /// <value> The settings. </value>
        public OfflineDeviceSettings[] Settings
        {
            get
            {
                // m_settings can still be null after deserialization, because DataContract does
                // not run this constructor. In that case an empty array is returned.
                if (m_settings == null)
                {
                    return new OfflineDeviceSettings[0];
                }
                // A clone is returned so callers cannot replace elements of the stored array. The
                // elements themselves are shared, not copied.
                return (OfflineDeviceSettings[])m_settings.Clone();
            }
        }

        #endregion Public Properties

        #region IEnumerable<OfflineDeviceSettings> Members

        /// <summary> Gets the enumerator.
        /// <para></para></summary>
        /// <returns> The enumerator. </returns>
        public IEnumerator<OfflineDeviceSettings> GetEnumerator()
        {
            if (m_settings == null)
            {
                // Enumeration has the same null guard as Settings, so a deserialized empty
                // collection enumerates as zero items.
                return Enumerable.Empty<OfflineDeviceSettings>().GetEnumerator();
            }
            return m_settings.AsEnumerable().GetEnumerator();
        }

        /// <summary> Gets the enumerator.
        /// <para></para></summary>
        /// <returns> The enumerator. </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable<OfflineDeviceSettings> Members
    }
}
