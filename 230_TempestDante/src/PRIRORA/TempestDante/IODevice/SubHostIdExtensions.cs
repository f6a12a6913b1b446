using PRIRORA.SolraLor.AllowedDevices;

namespace PRIRORA.TempestDante.IODevice
{
    public static class SubHostIdExtensions
    {
        /// <summary>
        /// Only Audio, Rensavia and Gpi have a restricted channel type; every other sub-host maps to
        /// Unknown.
        /// </summary>
        public static RestrictedChannelType ToRestrictedChannelType(
            this SubHostId subHostId)
        {
            switch (subHostId)
            {
                case SubHostId.Audio:
                    return RestrictedChannelType.Audio;

                case SubHostId.Rensavia:
                    return RestrictedChannelType.Rensavia;

                case SubHostId.Gpi:
                    return RestrictedChannelType.Gpi;

                default:
                    return RestrictedChannelType.Unknown;
            }
        }
    }
}
