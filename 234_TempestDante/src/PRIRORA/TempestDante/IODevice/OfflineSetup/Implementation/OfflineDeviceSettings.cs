#region Using Directives

using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.IODevice;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> An Offline Device settings. </summary>
    [KnownType(typeof(DanteDeviceSettings))]
    [DataContract]
    public class OfflineDeviceSettings
    {
        #region Constructors

        /// <summary> Initializes a new instance of the OfflineDeviceSettings class. </summary>
        /// <param name="linkedDeviceSettings">                      The linked device settings. </param>
        /// <param name="hasLinkedDeviceEverBeenBrowsed"> true if has ever networked, false if not.</param>
        public OfflineDeviceSettings(DeviceSettings linkedDeviceSettings, bool hasLinkedDeviceEverBeenBrowsed)
        {
            LinkedDeviceSettings = linkedDeviceSettings;
            HasLinkedDeviceEverBeenBrowsed = hasLinkedDeviceEverBeenBrowsed;
        }

        #endregion Constructors

        #region Properties

        /// <summary> Gets the linked device settings.
        /// <para></para></summary>
        /// <value> The linked device settings. </value>
        [DataMember]
        public DeviceSettings LinkedDeviceSettings { get; private set; }

        /// <summary> Gets a value indicating whether the linked device has ever been networked.
        /// <para></para></summary>
        /// <value> true if has ever networked, false if not. </value>
        public bool HasLinkedDeviceEverBeenBrowsed
        {
            // A missing value means the data came from a file that did not store this member, and
            // it is treated as true. Only an explicitly stored false reads as false.
            get => m_linkedDeviceHasEverBeenBrowsed ?? true;
            private set => m_linkedDeviceHasEverBeenBrowsed = value;
        }

        /// <summary>
        /// Gets the value of <see cref="HasLinkedDeviceEverBeenBrowsed"/> stored by DataContractSerializer.  Null
        /// values are used to represent cases where the attribute was not serialized at all, which will happen when
        /// the offline settings are deserialized from an older project file.  In these cases, the value of <see
        /// cref="HasLinkedDeviceEverBeenBrowsed"/> returns true because the data was previously unreliable.
        /// </summary>
        /// <value>The has ever networked.</value>
        [DataMember(IsRequired = false, Name = @"HasLinkedDeviceEverBeenBrowsed")]
        private bool? m_linkedDeviceHasEverBeenBrowsed { get; set; }

        #endregion Properties
    }
}
