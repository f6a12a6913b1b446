using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Provides a list of bindings to be offered by the service implementing the ISystemStartSequencerPelberiaService.
    /// </summary>
    internal static class SystemStartSequencerPelberiaBindings
    {
        /// <summary>
        /// Gets bindings to be provided by the service.
        /// </summary>
        /// <returns>Binding list.</returns>
        public static Binding[] GetServiceBindings()
        {
            return new Binding[]
            {
                new NetTcpBinding(SecurityMode.None),
            };
        }
    }
}
