/*
 * Abstract base for resolvers that report readiness through IsReady and IsReadyChanged, while its
 * explicit domain-schema build method always throws NotSupportedException.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice.Construction;

    internal abstract class DeviceDriverAndDeviceOwnerResolver : IBuildsDeviceDriversFromDomainSchema
    {
        #region IBuildsDeviceDriversFromDomainSchema Members

        bool IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(PRIRORA.SolraLor.Domains.Host hostDomain)
        {
            throw new System.NotSupportedException();
        }

        public abstract bool IsReady { get; }

        public abstract event System.EventHandler IsReadyChanged;

        #endregion
    }
}
