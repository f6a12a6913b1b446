using System;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Base for offline device configuration providers. Subclasses supply lookup by uid, deassign,
    /// delete and the events. Everything else either throws NotSupportedException or does nothing,
    /// so callers must not rely on the remaining interface members.
    /// </summary>
    internal abstract class OfflineDeviceConfiguratorBase : IConfiguresOfflineDevices
    {
        /// <summary> Gets all configurations variable     </summary>
        /// <value>The configurations variable          </value>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        { get { throw new NotSupportedException(); } }

        /// <summary> Gets the offline device configuration</summary>
        /// <param name="configUid">The configuration uid variable      </param>
        /// <returns> The configuration record                            </returns>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        /// <summary> Gets the offline device configuration</summary>
        /// <param name="danteDeviceDriver">The Dante device variable      </param>
        /// <returns>The configuration record                        </returns>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(
       DanteDeviceDriver danteDeviceDriver) { throw new NotSupportedException(); }

        /// <summary> Determines whether the configuration can be 
        /// removed given the provided unique ID          </summary>
        /// <param name="configUid">The configuration uid variable</param>
        /// <returns>
        ///   <c>true</c> if assignment can be removed; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool DeassignConfiguration(ushort configUid);

        /// <summary> Deletes all configurations            </summary>
        public abstract void DeleteAllConfigurations();

        /// <summary>Determines whether the configuration can
        /// be deleted given the provided unique ID      </summary>
        /// <param name="configUid">The configuration uid variable</param>
        /// <returns>
        ///   <c>true</c> if the configuration was deleted; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool DeleteConfiguration(ushort configUid);

        /// <summary>
        /// Abstract events leave the add/remove accessors and raising to each subclass; this class
        /// never raises any of them.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs>
       ConfigurationAdded;

        public abstract event EventHandler<ConfigurationEventArgs>
       ConfigurationDeleted;

        public abstract event EventHandler<ConfigurationChangeEventArgs>
       ConfigurationUpdated;

        /// <summary>
        /// Takes the same argument type as ConfigurationAdded, so a handler cannot distinguish a
        /// property change by argument type alone.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs>
       ConfigurationPropertiesChanged;

        /// <summary>
        /// Carries no payload. Handlers must re-read the configuration set themselves, but
        /// AllOfflineDeviceConfigurations always throws here.
        /// </summary>
        public abstract event EventHandler ConfigurationCollectionChanged;

        /// <summary>Adds the Dante device                 </summary>
        /// <returns>The specifies offline Dante device variable</returns>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(
       DanteDeviceDriver template, bool? option) { return null; }

        /// <summary>Removes the Dante device              </summary>
        /// <param name="template">The template variable</param>
        /// <returns>
        ///   <c>true</c> if [remove dante device] [the specified template]; otherwise, <c>false</c>.
        /// </returns>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(
       DanteDeviceDriver template) { return false; }

        /// <summary>Creates the configuration            </summary>
        /// <param name="classification">The classification variable</param>
        /// <returns>The specifies offline Dante device variable</returns>
        /// <exception cref="System.NotSupportedException"/>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(
       DanteDeviceClassification classification, PRIRORA.NetworkTypes.IODevice.Capabilities capabilities)
        { throw new NotSupportedException(); }

        /// <exception cref="NotSupportedException"/>
        bool IConfiguresOfflineDevices.ReassignConfiguration(
       ushort configUid, DanteDeviceDriver driver)
        { throw new NotSupportedException(); }

        /// <exception cref="NotSupportedException"/>
        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid,
       PRIRORA.NetworkTypes.IODevice.Capabilities capabilities)
        { throw new NotSupportedException(); }
    }
}
